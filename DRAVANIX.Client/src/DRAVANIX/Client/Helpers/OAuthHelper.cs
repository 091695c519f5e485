using System;
using System.Configuration;
using DRAVANIX.Client.Services.Implementation;
using DRAVANIX.Core;

namespace DRAVANIX.Client.Helpers
{
    /// <summary>
    /// Addresses of the cloud account sign-in the login view shows in its browser: the sign-in
    /// page, the redirect that carries the tokens back in its fragment, and the token and account
    /// lookups. appSettings LoginEndpoint(CN) and CloudEndpoint(CN) name the hosts of each region.
    /// </summary>
    public static class OAuthHelper
    {
        /// <summary>
        /// The sign-in page redirects here; the login view stops that navigation and reads it.
        /// </summary>
        public static readonly string RedirectURI = ConfigurationManager.AppSettings["OAuthRedirectUri"] ?? "https://dravanix.localhost/oauth/callback";

        private static string LoginBaseUri
        {
            get
            {
                string uri = DRAVANIXUserSettings.Default.SelectedRegion == 0
                    ? ConfigurationManager.AppSettings["LoginEndpoint"] ?? "https://account.nascloud.example/"
                    : ConfigurationManager.AppSettings["LoginEndpointCN"] ?? "https://account.nascloud-cn.example/";
                return uri.TrimEnd('/');
            }
        }

        public static Uri GetAuthenticationUri()
        {
            return new Uri(string.Format("{0}/oauth/authorize?response_type=token&client_id={1}&redirect_uri={2}",
                LoginBaseUri, Uri.EscapeDataString(ConfigurationManager.AppSettings["ClientId"] ?? string.Empty), Uri.EscapeDataString(RedirectURI)));
        }

        public static Uri GetTokenInfoUri(string token)
        {
            return new Uri(string.Format("{0}/oauth/tokeninfo?access_token={1}", LoginBaseUri, Uri.EscapeDataString(token)));
        }

        public static Uri GetAccountInfoUri(string token)
        {
            return new Uri(string.Format("{0}/v1.1/user/me?access_token={1}", ZENRATECCloudManager.CloudBaseUri.TrimEnd('/'), Uri.EscapeDataString(token)));
        }

        /// <summary>
        /// The access_token of a redirect fragment such as "access_token=a&amp;refresh_token=b".
        /// </summary>
        public static string GetTokenFromRedirectUri(string fragment)
        {
            return GetFragmentValue(fragment, "access_token");
        }

        public static string GetRefreshTokenFromRedirectUri(string fragment)
        {
            return GetFragmentValue(fragment, "refresh_token");
        }

        private static string GetFragmentValue(string fragment, string name)
        {
            foreach (string pair in (fragment ?? string.Empty).Split('&'))
            {
                int separator = pair.IndexOf('=');
                if (separator > 0 && pair.Substring(0, separator) == name)
                {
                    return Uri.UnescapeDataString(pair.Substring(separator + 1));
                }
            }

            return null;
        }
    }
}
