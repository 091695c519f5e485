namespace DRAVANIX.Client.Services.Helpers
{
    using RestSharp;
    using System.Web;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Helper Class of URL
    /// </summary>
    public static class URIHelper
    {
        /// <summary>
        /// Gets the integer param (to string).
        /// </summary>
        /// <param name="param">The parameter.</param>
        /// <returns></returns>
        public static string GetIntegerParam(int? param)
        {
            // A null input returns null, and EncodeRequestParameters skips null values, so an
            // unset option drops out of the query entirely.
            if (param == null) return null;

            return param.Value.ToString();
        }

        /// <summary>
        /// Gets the boolean param (as string: 0 or 1).
        /// </summary>
        /// <param name="param">The parameter.</param>
        /// <returns></returns>
        public static string GetBooleanParam(bool? param)
        {
            if (param == null) return null;

            // Flags go out as digits, for example true gives "1" and false gives "0".
            if (param == false) return "0";

            return "1";
        }

        /// <summary>
        /// Encode the Request Parameters.
        /// </summary>
        /// <param name="p">The p.</param>
        /// <returns></returns>
        public static string EncodeRequestParameters(ICollection<KeyValuePair<string, string>> p)
        {
            var sb = new StringBuilder();

            // Sorting by key makes the output the same whatever order the pairs were added in. For
            // example, {b:"x y", a:"1"} gives "a=1&b=x%20y".
            foreach (var item in p.OrderBy(x => x.Key))
            {
                // Null or empty values leave out the whole key=value pair, not just the value.
                if (!string.IsNullOrEmpty(item.Value))
                {
                    // Path encoding leaves "&", "=", "+" and "#" as they are, so they are escaped here to
                    // keep the value whole. A "%" stays, because some values come already encoded.
                    sb.AppendFormat("{0}={1}&", item.Key, UrlEncode(item.Value).Replace("&", "%26").Replace("=", "%3D").Replace("+", "%2B").Replace("#", "%23"));
                }
            }

            // This removes the trailing separator from the last pair. An empty collection, or one
            // with only empty values, gives an empty string.
            return sb.ToString().TrimEnd(' ').TrimEnd('&');
        }

        /// <summary>
        /// Encode Parameter for Url.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static string UrlEncode(string value)
        {
            // This uses path encoding, so a space becomes %20 rather than +.
            return HttpUtility.UrlPathEncode(value);
        }

        /// <summary>
        /// Dual Encode Parameter for Url.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static string UrlDualEncode(string value)
        {
            // Encoding twice lets the value survive one decode step along the way. For example, "a
            // b" becomes "a+b" and then "a%2bb".
            return HttpUtility.UrlEncode(HttpUtility.UrlEncode(value));
        }

        /// <summary>
        /// Decode Parameter for Url.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static string UrlDecode(string value)
        {
            return HttpUtility.UrlDecode(value);
        }

        /// <summary>
        /// Dual Decode Parameter for Url.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        public static string UrlDualDecode(string value)
        {
            // This reverses UrlDualEncode. Decoding only once would leave "a+b" instead of "a b".
            return HttpUtility.UrlDecode(HttpUtility.UrlDecode(value));
        }
    }
}
