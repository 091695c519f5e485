/*
 * Formats log lines: exception summaries with the first source-mapped stack frame, and request and
 * response lines for GET and POST calls. Request lines end with " >" and, for POST, the body.
 * Response builders reuse the request line, trim that marker, and append " < " with the numeric
 * status and the body. GetLogStringFromMessage and GetFunctionalityData prefix a local timestamp
 * and a level.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Text;
using System.Threading.Tasks;
using DRAVANIX.Core.Common;

namespace DRAVANIX.Core
{
    public static class LogFormatGenerator
    {

        private static string postText = "[POST]";

        private static string getText = "[GET]";

        /// <summary>
        /// Takes the first frame that carries a source file name, which needs debug symbols; when
        /// no frame has one, only the timestamp and the ERROR level are returned. Otherwise the
        /// line reads timestamp, level, Type.Method @ file : line - message, inner message, a
        /// newline and the full trace.
        /// </summary>
        public static string GetFunctionalityData(Exception exception)
        {
            var stackTrace = new StackTrace(exception, true);

            StackFrame stackFrame = null;
            string performedAction = string.Empty;
            string fileInfo = string.Empty;
            for (var i = 0; i < stackTrace.FrameCount; i++)
            {
                var sf = stackTrace.GetFrame(i);
                if (sf.GetFileName() != null)
                {
                    stackFrame = sf;
                    break;
                }
            }

            if (stackFrame != null)
            {
                var method = stackFrame.GetMethod();
                const string stackTraceFormat = "{0} {1} {2} {3}";
                var stackData = string.Format(stackTraceFormat, exception.Message ?? string.Empty, exception.InnerException == null ? string.Empty : exception.InnerException.Message ?? string.Empty, Environment.NewLine, stackTrace.ToString());
                fileInfo = string.Format("{0} @ {1} : {2} - {3}", $"{method.ReflectedType.FullName}.{method.Name}", stackFrame.GetFileName(), stackFrame.GetFileLineNumber(), stackData);
            }

            var debugMessage = String.Format("{0} - {1} {2}", GetCurrentDateTimeForDebugLogs(), Constants.DebugLogLevel.ERROR.GetDescription(), fileInfo);
            return debugMessage;
        }

        /// <summary>
        /// Builds the same line as the async overload from a body and status already in hand: base
        /// "&lt;base&gt;", request "items" and status 200 give "[GET] &lt;base&gt;/items &lt; 200 "
        /// followed by the content.
        /// </summary>
        public static string GetLogStringFromGetResponse(string contentString, int statusCode, string baseUri, string requestUrl)
        {
            string request = GetLogStringFromGetRequest(baseUri, requestUrl).TrimEnd(' ', '>');
            var finalString = string.Format("{0} < {1} {2}", request, statusCode, contentString);
            return finalString;
        }
        /// <summary>
        /// Method to get Log as string from GetResponseMessage.
        /// </summary>
        /// <param name="responseMessage">HttpResponseMessage</param>
        /// <param name="baseUri">String</param>
        /// <param name="requestUrl">String</param>
        /// <returns>String</returns>
        public static async Task<string> GetLogStringFromGetResponse(HttpResponseMessage responseMessage, string baseUri, string requestUrl)
        {
            // The body is copied into a memory stream and decoded as UTF-8 whatever charset the
            // response declares; the stream is rewound first so ReadToEnd starts at its beginning.
            StreamReader reader = null;
            Stream receiveStream = new MemoryStream();
            await responseMessage.Content.CopyToAsync(receiveStream);
            receiveStream.Seek(0, SeekOrigin.Begin);
            using (reader = new StreamReader(receiveStream, Encoding.UTF8))
            {
                string request = GetLogStringFromGetRequest(baseUri, requestUrl).TrimEnd(' ', '>');
                var content = reader.ReadToEnd();
                var finalString = String.Format("{0} < {1} {2}", request, (int)responseMessage.StatusCode, content);
                return finalString;
            }
        }

        /// <summary>
        /// Method to get Get Log String from base url and request url.
        /// </summary>
        /// <param name="baseUri">Base api url.</param>
        /// <param name="requestUrl">string</param>
        /// <returns>string</returns>
        public static string GetLogStringFromGetRequest(string baseUri, string requestUrl)
        {
            // Joins base and request with a slash; Uri throws UriFormatException when the result
            // is not an absolute URI, and AbsoluteUri escapes characters such as spaces as %20.
            var uri = new Uri($"{baseUri}/{requestUrl}");
            var finalString = string.Format("{0} {1} >", getText, uri.AbsoluteUri);
            return finalString;
        }

        /// <summary>
        /// Method to get Log as string from a form post request.
        /// </summary>
        /// <param name="baseUri">String</param>
        /// <param name="requestUrl">String</param>
        /// <param name="formContent">FormUrlEncodedContent</param>
        /// <returns>String</returns>
        public static string GetLogStringFromPostRequestForm(string baseUri, string requestUrl, FormUrlEncodedContent formContent)
        {
            StreamReader reader = null;
            Stream receiveStream = new MemoryStream();
            receiveStream.Seek(0, SeekOrigin.Begin);
            using (reader = new StreamReader(receiveStream, Encoding.UTF8))
            {
                var content = reader.ReadToEnd();
                return LogFormatGenerator.GetLogStringFromPostRequest(baseUri, requestUrl, content);
            }
        }

        /// <summary>
        /// Method to get Log as string from PostRequestMessage.
        /// </summary>
        /// <param name="baseUri">String</param>
        /// <param name="requestUrl">String</param>
        /// <param name="contentString">String</param>
        /// <returns>String</returns>
        public static string GetLogStringFromPostRequest(string baseUri, string requestUrl, string contentString = null)
        {
            var uri = new Uri($"{baseUri}/{requestUrl}");
            // A null content string is written as empty, leaving the line ending in "> ".
            var finalString = string.Format("{0} {1} > {2}", postText, uri.AbsoluteUri, contentString ?? string.Empty);
            return finalString;
        }

        /// <summary>
        /// Method to get Save Post Response Log from PostResponseMessage.
        /// </summary>
        /// <param name="responseMessage">HttpResponseMessage</param>
        /// <param name="baseUri">String</param>
        /// <param name="requestUrl">String</param>
        /// <returns>String</returns>
        public static async Task<string> GetLogStringFromPostResponse(HttpResponseMessage responseMessage, string baseUri, string requestUrl)
        {
            // TrimEnd removes the trailing space and '>' left by the empty body, so the line
            // becomes "[POST] <uri>" before the status is added.
            string logString = LogFormatGenerator.GetLogStringFromPostRequest(baseUri, requestUrl).TrimEnd(' ', '>');
            // ReadAsStringAsync decodes with the charset from the content headers when one is
            // given, unlike the GET overload's fixed UTF-8.
            string responseString = await responseMessage.Content.ReadAsStringAsync();
            var finalString = string.Format("{0} < {1} {2}", logString, (int)responseMessage.StatusCode, responseString);
            return finalString;
        }
        
        /// <summary>
        /// Method to get Full log string including datetime and debug level from debug message.
        /// </summary>
        /// <param name="messageToLog">string</param>
        /// <param name="debugLevel">string</param>
        /// <returns>string</returns>
        public static string GetLogStringFromMessage(string messageToLog, string debugLevel)
        {
            // Gives "<timestamp> - <level> <message>", the same shape that GetFunctionalityData
            // uses for errors.
            var debugMessage = string.Format("{0} - {1} {2}", GetCurrentDateTimeForDebugLogs(), debugLevel, messageToLog);
            return debugMessage;
        }

        /// <summary>
        /// Method To Return the Current Date and Time For The Debug Log.
        /// </summary>
        /// <returns>String</returns>
        public static string GetCurrentDateTimeForDebugLogs()
        {
            // Local time to ten-thousandths of a second, with a colon before the fraction, as in
            // "14:03:07:1234".
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:ffff");
        }
    }
}
