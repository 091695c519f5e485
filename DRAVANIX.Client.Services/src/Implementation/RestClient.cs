/*
 * Sends HTTP requests to service endpoints and turns each reply into a ResponseModel that carries
 * a ServiceOperationResult and typed Data. The public methods do one of five things: post a JSON
 * body, post form data, upload a file through RestSharp, download a file to disk, or issue a GET
 * or DELETE. Each one logs the request, sends it, logs the response and passes it to a
 * ProcessResponse overload, which picks a parser from the status code and content type. The logger
 * sits in a static field set by the constructor, so every instance uses the logger passed in last.
 * Apart from cancellation and some socket errors, exceptions are logged with their inner chain and
 * replaced by ServiceAccessException.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Newtonsoft.Json;
using DRAVANIX.Client.Services.Contracts;
using DRAVANIX.Core;
using DRAVANIX.Core.ExceptionHandling;
using DRAVANIX.Core.Logger;
using DRAVANIX.Core.ResponseModel;
using RestSharp;

namespace DRAVANIX.Client.Services.Implementation
{
    /// <summary>
    /// The contract is written with its full namespace because the RestSharp using also brings a
    /// type named IRestClient into scope.
    /// </summary>
    public class RestClient : DRAVANIX.Client.Services.Contracts.IRestClient
    {
        /// <summary>
        /// Windows socket error code for an unreachable host, compared with
        /// SocketException.ErrorCode in the GET/DELETE overload so that this case becomes a
        /// ServiceAccessException and is not rethrown.
        /// </summary>
        private const int ErrorCode_WSAEHOSTUNREACH = 10065;
        /// <summary>
        /// Static, so it is shared by all instances. Each constructor call replaces it, and the
        /// static logging helpers below read it.
        /// </summary>
        static ILogger loggerRestClient = null;

        public RestClient(ILogger logger)
        {
            loggerRestClient = logger;
        }


        /// <summary>
        /// Serializes requestObject to JSON with Newtonsoft and posts it. HTTP error statuses do
        /// not throw: they come back through ServiceOperationResult. Only exceptions (transport,
        /// timeout or parsing) end in ServiceAccessException.
        /// </summary>
        public async Task<ResponseModel<V>> Execute<T, V>(T requestObject, string baseUri, string requestUrl)
        {
            ResponseModel<V> responseObj = new ResponseModel<V>();
             
            // Log the api call
            LogAPIRequest(baseUri, requestUrl);

            try
            {
                // A new HttpClient is made for each call and disposed when the using block ends.
                using (HttpClient client = new HttpClient())
                {
                    // On timeout HttpClient throws TaskCanceledException, which the general catch
                    // here turns into ServiceAccessException.
                    client.Timeout = new TimeSpan(0, 0, 30);
                    client.BaseAddress = new Uri(baseUri);
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    HttpResponseMessage response = await client.PostAsync(
                      requestUrl, new StringContent(JsonConvert.SerializeObject(requestObject),
                                              Encoding.UTF8,
                                              "application/json"));

                    // log the API response
                    await LogAPIResponse(response, baseUri, requestUrl);

                    // The response is logged before ProcessResponse reads its content.
                    responseObj = await ProcessResponse(responseObj, response).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                // Logs the failing URL with message and stack trace, then one more entry for each
                // exception in the chain that has an inner exception. Callers get only a new
                // ServiceAccessException, without the original as its inner.
                loggerRestClient.LogError("Error in accessing {0}{1}: {2}\n\r{3} ", baseUri, requestUrl, ex.Message, ex.StackTrace);
                Exception currEx = ex;
                while (currEx.InnerException != null)
                {
                    loggerRestClient.LogError("Error in inner {2}\n\r{3} ", currEx.Message, currEx.StackTrace);
                    currEx = currEx.InnerException;
                }
                throw new ServiceAccessException();
            }

            return responseObj;
        }


        /// <summary>
        /// Uploads the file at filePath as a multipart POST under the form field name "ovpn" using
        /// RestSharp, then parses the string content with the RestSharp overload of
        /// ProcessResponse.
        /// </summary>
        public async Task<ResponseModel<V>> Execute<V>(string filePath, string baseUri, string requestUrl)
        {
            ResponseModel<V> responseObj = new ResponseModel<V>();
            try
            {
                // Log the api call
                LogAPIRequest(baseUri, requestUrl);


                var client = new RestSharp.RestClient(baseUri) ;
                var request = new RestRequest(requestUrl, Method.POST);
                request.AddFile("ovpn", filePath);
                client.RemoteCertificateValidationCallback = (sender, certificate, chain, errors) => { return true; };
                IRestResponse response = await client.ExecuteTaskAsync(request);

                // log response
                LogAPIResponse(response.Content, (int)response.StatusCode, baseUri, requestUrl);

                // This synchronous overload sets a result only for 400, 500 and 200. Any other
                // status code leaves ServiceOperationResult at its default and Data unset.
                responseObj = ProcessResponse(responseObj, response);
            }
            catch (Exception ex)
            {
                loggerRestClient.LogError("Error in accessing {0}{1}: {2}\n\r{3} ", baseUri, requestUrl, ex.Message, ex.StackTrace);
                Exception currEx = ex;
                while (currEx.InnerException != null)
                {
                    loggerRestClient.LogError("Error in inner {2}\n\r{3} ", currEx.Message, currEx.StackTrace);
                    currEx = currEx.InnerException;
                }
                throw new ServiceAccessException();
            }

            return responseObj;
        }


        /// <summary>
        /// Downloads requestUrl with a GET and writes the body to filePath. Data is true only after
        /// a 200 whose body has been copied to disk.
        /// </summary>
        public async Task<ResponseModel<bool>> DownloadFile(string filePath, string baseUri, string requestUrl)
        {
            ResponseModel<bool> responseObj = new ResponseModel<bool>();
            try
            {
                // Log the api call
                LogAPIRequest(baseUri, requestUrl);

                HttpResponseMessage response = null;
                using (HttpClient client = new HttpClient())
                {
                    client.Timeout = new TimeSpan(0, 0, 30);
                    client.BaseAddress = new Uri(baseUri);
                    FileStream fileStream = null;
                    // The continuation runs once GetAsync finishes. If the request faulted,
                    // requestTask.Result throws AggregateException, which the awaited continuation
                    // passes to the catch below.
                    await client.GetAsync(requestUrl).ContinueWith(
                             (requestTask) =>
                             {
                                 response = requestTask.Result;
                                 // The file is opened before the status is checked, so a 400, 404
                                 // or 500 reply still creates filePath or truncates it to zero
                                 // bytes.
                                 if (File.Exists(filePath))
                                 {
                                     fileStream = new FileStream(filePath, FileMode.Truncate, FileAccess.Write, FileShare.None);
                                 }
                                 else
                                 {
                                     fileStream = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None);
                                 }
                                 // 400 and 404 map to Failure, 500 to Error, and 200 to Success
                                 // with Data true. Any other status leaves Data false and
                                 // ServiceOperationResult at its default.
                                 switch (response.StatusCode)
                                 {
                                     case HttpStatusCode.BadRequest:
                                     case HttpStatusCode.NotFound:
                                         responseObj.ServiceOperationResult = ServiceOperationResult.Failure;
                                         responseObj.Data = false;
                                         break;

                                     case HttpStatusCode.InternalServerError:
                                         responseObj.ServiceOperationResult = ServiceOperationResult.Error;
                                         responseObj.Data = false;
                                         break;

                                     case HttpStatusCode.OK:
                                         response.Content.LoadIntoBufferAsync();
                                         // Wait blocks the continuation until the copy has
                                         // finished and the stream is closed, so the file is
                                         // complete when the method returns.
                                         response.Content.CopyToAsync(fileStream).ContinueWith((copyTask) =>
                                         {
                                             fileStream.Close();
                                             fileStream = null;
                                         }).Wait();

                                         responseObj.ServiceOperationResult = ServiceOperationResult.Success;
                                         responseObj.Data = true;
                                         break;
                                 }
                                 // Closes the stream for every outcome except 200. In that case
                                 // the copy continuation has already closed it and set it to null.
                                 if (!responseObj.Data)
                                 {
                                     fileStream.Close();
                                 }
                             }
                             );
                }
                // Logging happens only after the continuation has finished writing or closing the
                // file.
                if (response != null)
                {
                    // log the API response
                    await LogAPIResponse(response, baseUri, requestUrl);
                }
            }
            catch (Exception ex)
            {
                loggerRestClient.LogError("Error in accessing {0}{1}: {2}\n\r{3} ", baseUri, requestUrl, ex.Message, ex.StackTrace);
                Exception currEx = ex;
                while (currEx.InnerException != null)
                {
                    loggerRestClient.LogError("Error in inner {2}\n\r{3} ", currEx.Message, currEx.StackTrace);
                    currEx = currEx.InnerException;
                }
                throw new ServiceAccessException();
            }

            return responseObj;
        }

        /// <summary>
        /// Posts the form fields as given. The form content is logged before sending, and here the
        /// body is parsed before the response is logged, the reverse of the JSON overload.
        /// </summary>
        public async Task<ResponseModel<V>> Execute<V>(FormUrlEncodedContent formContent, string baseUri, string requestUrl)
        {
            ResponseModel<V> responseObj = new ResponseModel<V>();

            // Log the api call 
            LogAPIRequestForm(baseUri, requestUrl, formContent);

            try
            {
                using (HttpClient client = new HttpClient())
                {
                    client.Timeout = new TimeSpan(0, 0, 30);
                    client.BaseAddress = new Uri(baseUri);
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    HttpResponseMessage response = await client.PostAsync(
                      requestUrl, formContent);


                    responseObj = await ProcessResponse(responseObj, response).ConfigureAwait(false);

                    // log the API response
                    await LogAPIResponse(response, baseUri, requestUrl);
                }
            }
            catch (Exception ex)
            {
                loggerRestClient.LogError("Error in accessing {0}{1}: {2}\n\r{3} ", baseUri, requestUrl, ex.Message, ex.StackTrace);
                Exception currEx = ex;
                while (currEx.InnerException != null)
                {
                    loggerRestClient.LogError("Error in inner {2}\n\r{3} ", currEx.Message, currEx.StackTrace);
                    currEx = currEx.InnerException;
                }
                throw new ServiceAccessException();
            }
            return responseObj;
        }


        /// <summary>
        /// GET when httpAction is 1, DELETE when it is 2. Any other value leaves response null, so
        /// the later dereference throws and the general catch turns it into ServiceAccessException.
        /// </summary>
        public async Task<ResponseModel<V>> Execute<V>(string baseUri, string requestUrl, RemoteCertificateValidationCallback pCallback = null, bool bDisableAutoRedirect = false, int httpAction = 1, int? timeOutMinutes = null, CancellationToken token = default(CancellationToken))
        {
            // Checks for a cancellation request before any logging, handler setup or network work.
            token.ThrowIfCancellationRequested();

            ResponseModel<V> responseObj = new ResponseModel<V>();

            try
            {
                HttpResponseMessage response = null;
                LogAPIRequest(baseUri, requestUrl);

                // Passed to the HttpClient constructor, so it is disposed together with the
                // client.
                HttpClientHandler clientHandler = new HttpClientHandler();
                if (bDisableAutoRedirect)
                {
                    clientHandler.AllowAutoRedirect = false;
                }

                using (HttpClient client = new HttpClient(clientHandler))
                {
                    // ServicePointManager settings are static, so the callback set here, and the
                    // TLS setting below, stay in force for the whole process after this call
                    // returns.
                    if (pCallback != null)
                        ServicePointManager.ServerCertificateValidationCallback = pCallback;
                    else
                        ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => { return true; };

                    // DefaultThreadCurrentCulture is null unless something sets it. The exception
                    // that follows is swallowed, so the culture entry is skipped and only en-US
                    // and en are sent. With "de-DE" set, the header becomes "de-DE;q=0.9,
                    // en-US;q=0.8, en;q=0.7".
                    try
                    {
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                        var cultureLang = CultureInfo.DefaultThreadCurrentCulture.IetfLanguageTag;
                        client.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue(cultureLang, 0.9));
                    }
                    catch { }

                    client.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue("en-US", 0.8));
                    client.DefaultRequestHeaders.AcceptLanguage.Add(new StringWithQualityHeaderValue("en", 0.7));

                    // No value gives 30 seconds. A value of 5 gives new TimeSpan(0, 5, 0), which
                    // is five minutes.
                    client.Timeout = !timeOutMinutes.HasValue ? new TimeSpan(0, 0, 30) : new TimeSpan(0, timeOutMinutes.Value, 0);
                    client.BaseAddress = new Uri(baseUri);
                    client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

                    switch (httpAction)
                    {
                        case 1:
                            {
                                // Only the GET gets the cancellation token. The DELETE call
                                // ignores it.
                                response = await client.GetAsync(requestUrl, token).ConfigureAwait(false);
                            }
                            break;

                        case 2:
                            {
                                response = await client.DeleteAsync(requestUrl);
                            }
                            break;
                    }

                    // With auto-redirect off, a 302 returns early: ErrorCode is 302, ErrorMessage
                    // holds the Location header, logging and parsing are skipped, and
                    // ServiceOperationResult stays at its default.
                    if (bDisableAutoRedirect && response.StatusCode.Equals(HttpStatusCode.Found))
                    {
                        responseObj.ErrorCode = (int)response.StatusCode;
                        responseObj.ErrorMessage = response.Headers.Location.ToString();
                        return responseObj;
                    }

                    // log the API response
                    await LogAPIResponse(response, baseUri, requestUrl);

                    responseObj = await ProcessResponse(responseObj, response).ConfigureAwait(false);
                }
            }
            catch (TaskCanceledException)
            {
                // Rethrows unchanged, so cancellation and HttpClient timeouts reach the caller as
                // TaskCanceledException, not ServiceAccessException.
                throw;
            }
            catch (HttpRequestException httpException)
            {
                // Walks to the innermost exception, which is where a SocketException from the
                // connection attempt ends up.
                Exception socketException = httpException;
                while (socketException.InnerException != null) socketException = socketException.InnerException;

                // The exact type is compared, so subclasses of SocketException do not match and
                // fall through to the general HttpRequestException handling.
                if (socketException.GetType() == typeof(SocketException))
                {
                    // Host unreachable becomes ServiceAccessException. Every other socket error
                    // rethrows the innermost SocketException itself, without the
                    // HttpRequestException that wrapped it.
                    if (((SocketException)socketException).ErrorCode == ErrorCode_WSAEHOSTUNREACH)
                    {
                        loggerRestClient.LogError($"Error in accessing (host unreach): {baseUri}{requestUrl}", httpException.Message);
                        throw new ServiceAccessException();
                    }
                    else
                    {
                        loggerRestClient.LogError("Socket Error({0}): {1}" + baseUri + requestUrl, ((SocketException)socketException).ErrorCode.ToString(), httpException.Message);
                        throw socketException;
                    }
                }

                loggerRestClient.LogError("Error in accessing {0}{1}: {2}\n\r{3} ", baseUri, requestUrl, httpException.Message, httpException.StackTrace);
                Exception currEx = httpException;
                while (currEx.InnerException != null)
                {
                    loggerRestClient.LogError("Error in inner {2}\n\r{3} ", currEx.Message, currEx.StackTrace);
                    currEx = currEx.InnerException;
                }
                throw new ServiceAccessException();
            }
            catch (Exception ex)
            {
                loggerRestClient.LogError("Error in accessing {0}{1}: {2}\n\r{3} ", baseUri, requestUrl, ex.Message, ex.StackTrace);
                Exception currEx = ex;
                while (currEx.InnerException != null)
                {
                    loggerRestClient.LogError("Error in inner {2}\n\r{3} ", currEx.Message, currEx.StackTrace);
                    currEx = currEx.InnerException;
                }
                throw new ServiceAccessException();
            }

            return responseObj;
        }

        /// <summary>
        /// The RestSharp overload only reads the status: 400 gives Failure, 500 gives Error, and
        /// 200 gives Success with Content parsed as JSON. Other codes leave responseObj unchanged.
        /// </summary>
        private ResponseModel<T> ProcessResponse<T>(ResponseModel<T> responseObj, IRestResponse restResponse)
        {
            switch (restResponse.StatusCode)
            {
                case HttpStatusCode.BadRequest:
                    responseObj.ServiceOperationResult = ServiceOperationResult.Failure;
                    responseObj.Data = default(T);
                    break;

                case HttpStatusCode.InternalServerError:
                    responseObj.ServiceOperationResult = ServiceOperationResult.Error;
                    responseObj.Data = default(T);
                    break;

                case HttpStatusCode.OK:
                    responseObj.ServiceOperationResult = ServiceOperationResult.Success;
                    ParseAsJson(responseObj, restResponse);
                    break;
            }

            return responseObj;
        }

        /// <summary>
        /// Fills responseObj from an HttpClient response. Non-success codes other than 400, 500 and
        /// 401 (for example 403 or 404) leave ServiceOperationResult at its default and Data unset.
        /// </summary>
        private async Task<ResponseModel<T>> ProcessResponse<T>(ResponseModel<T> responseObj, HttpResponseMessage response)
        {
            if (!response.IsSuccessStatusCode)
            {
                // Handle failures
                switch (response.StatusCode)
                {
                    case HttpStatusCode.BadRequest:
                        responseObj.ServiceOperationResult = ServiceOperationResult.Failure;
                        try
                        {
                            // ContentType is read without a null check, so a 400 without a content
                            // type throws here, and the catch below sets Data to default.
                            if (response.Content.Headers.ContentType.MediaType == "application/json")
                            {
                                ResponseModel<T> errResponseObj = new ResponseModel<T>();
                                // A 400 with a JSON body is deserialized into Data as type T, the
                                // same as a successful reply.
                                await ParseAsJson(responseObj, response);
                                responseObj.ErrorMessage = errResponseObj.ErrorMessage;
                            }
                            else
                            {
                                responseObj.Data = default(T);
                            }
                        }
                        catch (Exception)
                        {
                            responseObj.Data = default(T);
                        }
                        break;

                    case HttpStatusCode.InternalServerError:
                        responseObj.ServiceOperationResult = ServiceOperationResult.Error;
                        responseObj.Data = default(T);
                        break;

                    case HttpStatusCode.Unauthorized:
                        // The cloud API rejects an expired or invalid access token with 401 and an error body.
                        responseObj.ServiceOperationResult = ServiceOperationResult.INVALID_ACCESS_TOKEN;
                        if (response.Content.Headers.ContentType?.MediaType == "application/json")
                        {
                            await ParseAsJson(responseObj, response);
                        }
                        break;
                }
            }
            else
            {
                // Handle Success
                responseObj.ServiceOperationResult = ServiceOperationResult.Success;
                // Media types are compared exactly. "text/xml" goes to XmlSerializer, "text/plain"
                // to a string, and anything else, including "application/xml" or no content type,
                // goes to the JSON parser.
                if (response.Content.Headers.ContentType?.MediaType == "text/xml")
                {
                    await ParseAsXML(responseObj, response);
                }
                else if (response.Content.Headers.ContentType?.MediaType == "text/plain")
                {
                    await ParseAsPlainText(responseObj, response);
                }
                else
                {
                    await ParseAsJson(responseObj, response);
                }
            }

            return responseObj;
        }

        /// <summary>
        /// Decodes as ASCII whatever charset is declared, so bytes above 0x7F become '?'. The cast
        /// through object works only when T is string, and other types throw InvalidCastException,
        /// which the public method turns into ServiceAccessException.
        /// </summary>
        async Task ParseAsPlainText<T>(ResponseModel<T> responseObj, HttpResponseMessage response)
        {
            Encoding enc = Encoding.ASCII;

            using (var reader = new StreamReader(await response.Content.ReadAsStreamAsync(), enc))
            {
                responseObj.Data = (T)(object)reader.ReadToEnd();
            }
        }


        /// <summary>
        /// A new XmlSerializer for T is built on each call. The StreamReader uses its default UTF-8
        /// decoding with byte-order-mark detection.
        /// </summary>
        async Task ParseAsXML<T>(ResponseModel<T> responseObj, HttpResponseMessage response)
        {
            using (StreamReader stream = new StreamReader(await response.Content.ReadAsStreamAsync()))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
                responseObj.Data = (T)xmlSerializer.Deserialize(stream);
            }
        }

        /// <summary>
        /// Deserializes straight from the content stream with a JsonTextReader, without first
        /// reading the body into a string.
        /// </summary>
        async Task ParseAsJson<T>(ResponseModel<T> responseObj, HttpResponseMessage response)
        {
            using (StreamReader stream = new StreamReader(await response.Content.ReadAsStreamAsync()))
            {
                using (JsonReader reader = new JsonTextReader(stream))
                {
                    JsonSerializer serializer = new JsonSerializer();
                    responseObj.Data = serializer.Deserialize<T>(reader);
                }
            }
        }

        /// <summary>
        /// RestSharp has already read the body into a string, so it is deserialized directly.
        /// </summary>
        private void ParseAsJson<T>(ResponseModel<T> responseObj, IRestResponse restResponse)
        {
            responseObj.Data = JsonConvert.DeserializeObject<T>(restResponse.Content);
        }


        #region Log REST API calls

        /// <summary>
        /// Each logging helper catches its own exceptions and logs them as errors, so a failure
        /// while formatting a log entry does not interrupt the request.
        /// </summary>
        private static void LogAPIRequestForm(string baseUri, string requestUrl, FormUrlEncodedContent formContent)
        {
            try
            {
                string stringToBeLogged = LogFormatGenerator.GetLogStringFromPostRequestForm(baseUri, requestUrl, formContent);
                loggerRestClient.LogDebug(stringToBeLogged);
            }
            catch (Exception ex)
            {
                loggerRestClient.LogError("LogAPIRequestForm Exception: {0}-{1}", ex.Message, ex.StackTrace);
            }
        }

        private static void LogAPIRequest(string baseUri, string requestUrl)
        {
            try
            {
                string stringToBeLogged = LogFormatGenerator.GetLogStringFromGetRequest(baseUri, requestUrl);
                loggerRestClient.LogDebug(stringToBeLogged);
            }
            catch (Exception ex)
            {
                loggerRestClient.LogError("LogAPIRequest Exception: {0}-{1}", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Only 200 is logged at debug level. Any other status, including 201 or 204, is written
        /// with LogError.
        /// </summary>
        private static async Task LogAPIResponse(HttpResponseMessage responseMessage, string baseUri, string requestUrl)
        {
            try
            {
                string stringToBeLogged = await LogFormatGenerator.GetLogStringFromGetResponse(responseMessage, baseUri, requestUrl);
                if (responseMessage.StatusCode == HttpStatusCode.OK)
                {
                    loggerRestClient.LogDebug(stringToBeLogged);
                }
                else
                {
                    loggerRestClient.LogError(stringToBeLogged);
                }
            }
            catch (Exception ex)
            {
                loggerRestClient.LogError("LogAPIResponse Exception: {0}-{1}", ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Same rule as the HttpResponseMessage version, applied to RestSharp's integer status: 200
        /// goes to debug, everything else to error.
        /// </summary>
        private static void LogAPIResponse(string responseMessage, int statusCode, string baseUri, string requestUrl)
        {
            try
            {
                string stringToBeLogged = LogFormatGenerator.GetLogStringFromGetResponse(responseMessage, statusCode, baseUri, requestUrl);
                if (statusCode == (int)HttpStatusCode.OK)
                {
                    loggerRestClient.LogDebug(stringToBeLogged);
                }
                else
                {
                    loggerRestClient.LogError(stringToBeLogged);
                }
            }
            catch (Exception ex)
            {
                loggerRestClient.LogError("LogAPIResponse Exception: {0}-{1}", ex.Message, ex.StackTrace);
            }
        }
        #endregion
    }
}
