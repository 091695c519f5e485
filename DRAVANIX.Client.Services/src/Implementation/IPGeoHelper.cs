/*
 * Resolves an IP address or host name to a country name, country code, latitude and longitude
 * through a geo web API, keeping an OAuth access token in static fields and in the current user's
 * registry. GetCountryForNASIPAddress normalizes the input by falling back to the cached public IP
 * and resolving host names through DNS, then hands it to QueryGeoInfoFromWebAPI. That method gets
 * a token through getAccessToken when none is cached. On an invalid-token error it requests a
 * fresh token with the client-credentials grant and retries once. All state is static and shared
 * by every caller, and failures yield empty strings and zero coordinates.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using DRAVANIX.Client.Services.Contracts;
using DRAVANIX.Client.Services.Entities;
using DRAVANIX.Core;
using DRAVANIX.Core.Logger;
using DRAVANIX.Core.ResponseModel;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

namespace DRAVANIX.Client.Services.Implementation
{
  public class IPGeoHelper
  {
    private const string xmlPathName = @"{0}\ipGeo.xml";
    static XmlDocument ipGeoXml = null;

    /// <summary>
    /// This machine's public IP as reported by the first successful lookup made with an empty
    /// address; it stays empty until then and serves as the query IP for empty or discovered-NAS
    /// requests.
    /// </summary>
    private static string CurrentIP = "";
    private static string clientIdParamName = "client_id";
    private static string clientSecretParamName = "client_secret";
    private static string accessTokenParamName = "access_token";
    private static string grantTypeParamName = "grant_type";
    private static string grantTypeClientCredentials = "client_credentials";
    private static string grantTypeRefreshToken = "refresh_token";
    private static string clientIdKey = "ClientId";
    private static string clientSecretKey = "ClientSecret";

    /// <summary>
    /// The tokens are cached here in plain text; the registry copies hold Base64 of their UTF-8
    /// bytes.
    /// </summary>
    private static string AccessToken = "";
    private static string RefreshToken = "";
    private  const string RegistryPathSW = @"SOFTWARE";
    private  const string RegistryPathZENRATEC = @"ZENRATEC";
    private  const string RegistryPathDRAVANIX = @"DRAVANIX";
    private  const string RegistryKeyAccessToken = @"GeoAPIAccessToken";
    private  const string RegistryKeyRefreshToken = @"GeoAPIRefreshToken";
    private  const string PublicIPParam = "public_ip";
    /// <summary>
    /// The geo API puts this code in the response code field when it rejects the access token; it
    /// is compared as its decimal string.
    /// </summary>
    private  const long errcode_invalid_access_token = 1013001;

    private static string DNSLookup(string hostNameOrAddress)
    {
      // Dns.GetHostEntry throws on a name it cannot resolve, and the caller's catch turns that
      // into the empty result.
      IPHostEntry hostInfo = Dns.GetHostEntry(hostNameOrAddress);
      // Returns the first address of any family, so a host listing IPv6 first yields an IPv6
      // string; an empty address list gives "".
      foreach (IPAddress address in hostInfo.AddressList)
      {
        return address.ToString();
      }
      return "";
    }
    /// <summary>
    /// A reversible Base64 transform of UTF-8 text: "ab" encodes to "YWI=" and decodes back. A null
    /// token, such as a missing registry value, becomes "".
    /// </summary>
    private static string EncodeToken(string token, bool bEncode)
    {
      if (token == null)
        return "";
      if (bEncode)
      {
        var plainTextBytes = Encoding.GetEncoding("utf-8").GetBytes(token);
        return Convert.ToBase64String(plainTextBytes);
      }
      else
      {
        // Throws FormatException if the stored value is not valid Base64.
        var plainTextBytes = Convert.FromBase64String(token);
        return Encoding.GetEncoding("utf-8").GetString(plainTextBytes);
      }
    }

    /// <summary>
    /// Loads RefreshToken from the registry only while no access token is cached, and creates the
    /// key if it is absent.
    /// </summary>
    private static void getRefreshToken()
    {
      if (AccessToken == "")
      {
        // get refresh_token in registry
        string registryPath = String.Format(@"{0}\{1}\{2}", RegistryPathSW, RegistryPathZENRATEC, RegistryPathDRAVANIX);
        RegistryKey currentUserKey = Registry.CurrentUser;
        RegistryKey dravanixKey = currentUserKey.OpenSubKey(registryPath);
        if (dravanixKey == null)
        {
          dravanixKey = currentUserKey.CreateSubKey(registryPath);
        }
        if (dravanixKey != null)
        {
          RefreshToken = EncodeToken((string)dravanixKey.GetValue(RegistryKeyRefreshToken), false);
        }
      }
    }

    private static void saveTokens()
    {
      string registryPath = String.Format(@"{0}\{1}\{2}", RegistryPathSW, RegistryPathZENRATEC, RegistryPathDRAVANIX);
      // The key is opened writable; if it is absent nothing is saved. The read branch of
      // getAccessToken creates the key when that branch runs.
      RegistryKey dravanixKey = Registry.CurrentUser.OpenSubKey(registryPath, true);
      if (dravanixKey != null)
      {
        string accessTokenBase64 = EncodeToken(AccessToken, true);
        dravanixKey.SetValue(RegistryKeyAccessToken, accessTokenBase64, RegistryValueKind.String);
        dravanixKey.SetValue(RegistryKeyRefreshToken, EncodeToken(RefreshToken, true), RegistryValueKind.String);
      }
    }

    /// <summary>
    /// Returns the cached token. Unless refresh is set, it first loads the token from the registry,
    /// and it requests a new one when refresh is true or nothing was found. A failed token request
    /// leaves the previous value in place, so the result may be stale or empty.
    /// </summary>
    public static async Task<string> getAccessToken(DRAVANIX.Client.Services.Contracts.IRestClient restClient, bool refresh)
    {
      // Initial
      if ((!refresh) && (AccessToken == ""))
      {
        // get access_token in registry
        string registryPath = String.Format(@"{0}\{1}\{2}", RegistryPathSW, RegistryPathZENRATEC, RegistryPathDRAVANIX);
        RegistryKey currentUserKey = Registry.CurrentUser;
        RegistryKey dravanixKey = currentUserKey.OpenSubKey(registryPath);
        if (dravanixKey == null)
        {
          dravanixKey = currentUserKey.CreateSubKey(registryPath);
        }
        if (dravanixKey != null)
        {
          AccessToken = EncodeToken((string)dravanixKey.GetValue(RegistryKeyAccessToken), false);
        }
      }

      if (refresh || (AccessToken == ""))
      {
        // A SelectedRegion of 0 picks the default login endpoint; any other value picks the CN
        // one.
        var baseUri = (DRAVANIXUserSettings.Default.SelectedRegion == 0) ? ConfigurationManager.AppSettings["LoginEndpoint"] : ConfigurationManager.AppSettings["LoginEndpointCN"];
        var requestUri = "oauth/token";
        var content = new FormUrlEncodedContent(new List<KeyValuePair<string, string>>() { new KeyValuePair<string, string>(grantTypeParamName, grantTypeClientCredentials), new KeyValuePair<string, string>(clientIdParamName, ConfigurationManager.AppSettings[clientIdKey]), new KeyValuePair<string, string>(clientSecretParamName, ConfigurationManager.AppSettings[clientSecretKey]) });
        var tokenResponse = await restClient.Execute<myQNAPcloudAuthTokenEntry>(content, baseUri, requestUri).ConfigureAwait(false);
        if ((tokenResponse.ServiceOperationResult == ServiceOperationResult.Success) && (tokenResponse.Data != null))
        {
          AccessToken = tokenResponse.Data.access_token;
          RefreshToken = tokenResponse.Data.refresh_token;
          // Persists both tokens so that a later run can reuse them without a token request.
          saveTokens();
        }
      }
      return AccessToken;
    }

    /// <summary>
    /// Returns (country name, country code, latitude, longitude). For a discovered NAS the
    /// public_ip parameter is omitted and the request carries only the access token.
    /// </summary>
    private static async Task<Tuple<string, string, double, double>> QueryGeoInfoFromWebAPI(DRAVANIX.Client.Services.Contracts.IRestClient restClient, ILogger logger, string ipAddress, bool isDiscoveredNAS = false)
    {
      try
      {
        var baseUri = (DRAVANIXUserSettings.Default.SelectedRegion == 0) ? ConfigurationManager.AppSettings["GeoEndpoint"] ?? @"https://core.api.geoservice.example/" : ConfigurationManager.AppSettings["GeoEndpointCN"] ?? @"https://core.api.geoservice-cn.example/";
        var requestUri = @"v1.1/utility/geo/search";
        var keyValues = new List<KeyValuePair<string, string>>();
        // Gets a token on first use; if that fails, AccessToken stays empty and the query is sent
        // with an empty token.
        if(AccessToken == "")
        {
          await getAccessToken(restClient, false);
        }
        keyValues.Add(new KeyValuePair<string, string>(accessTokenParamName, AccessToken));
        if (!isDiscoveredNAS)
        {
          keyValues.Add(new KeyValuePair<string, string>(PublicIPParam, ipAddress));
        }
        var content = new FormUrlEncodedContent(keyValues);
        var requestString = string.Format("{0}/{1}?{2}", baseUri, requestUri, content.ReadAsStringAsync().Result);
        var geoResponse = await restClient.Execute<myQNAPcloudIPToCountryResponseEntity>(requestString, null).ConfigureAwait(false);
        // Retries only when the call failed but a body was parsed whose code equals 1013001; other
        // failures fall through to the empty result.
        if ((geoResponse.ServiceOperationResult != ServiceOperationResult.Success) && (geoResponse.Data != null))
        {
          if(geoResponse.Data.code == $@"{errcode_invalid_access_token}")
          {
            // invalid access token, refresh again
            await getAccessToken(restClient, true);
            // The parameter list is rebuilt because the token value has changed.
            keyValues.Clear();
            keyValues.Add(new KeyValuePair<string, string>(accessTokenParamName, AccessToken));
            if (!isDiscoveredNAS)
            {
              keyValues.Add(new KeyValuePair<string, string>(PublicIPParam, ipAddress));
            }
            content = new FormUrlEncodedContent(keyValues);
            requestString = string.Format("{0}/{1}?{2}", baseUri, requestUri, content.ReadAsStringAsync().Result);
            geoResponse = await restClient.Execute<myQNAPcloudIPToCountryResponseEntity>(requestString, null).ConfigureAwait(false);
          }
        }
        // set country name
        if ((geoResponse.ServiceOperationResult == ServiceOperationResult.Success) && geoResponse.Data != null)
        {
          Tuple<string, string, double, double> geoInfo = new Tuple<string, string, double, double>(geoResponse.Data.result.country_name ?? string.Empty, geoResponse.Data.result.country_code, geoResponse.Data.result.latitude, geoResponse.Data.result.longitude);
          // Captures the public IP once, from the first successful query made while both the cache
          // and the requested address are empty.
          if ((CurrentIP == "") && (ipAddress == ""))
          {
            CurrentIP = geoResponse.Data.result.public_ip;
          }
          return geoInfo;
        }
        else
          return new Tuple<string, string, double, double>(string.Empty, string.Empty, 0, 0);
      }
      catch (Exception exc)
      {
        logger.LogError("Exception when getting country from API", exc);
        return new Tuple<string, string, double, double>(string.Empty, string.Empty, 0, 0);
      }
    }
    /// <summary>
    /// An empty ipAddress or a set isDiscoveredNAS means the query uses CurrentIP, which may itself
    /// be empty. Strings that are not IP literals are treated as host names, so "nas.local" becomes
    /// its first resolved address.
    /// </summary>
    public static async Task<Tuple<string, string, double, double>> GetCountryForNASIPAddress(DRAVANIX.Client.Services.Contracts.IRestClient restClient, ILogger logger, string ipAddress, bool isDiscoveredNAS = false)
    {
      try
      {
        var ip = ipAddress;
        if ((ip == "") || isDiscoveredNAS)
          ip = CurrentIP;

        IPAddress parsedAddress;
        // An empty ip skips parsing and DNS and is passed through unchanged, so the request
        // carries an empty public_ip value.
        if ((ip != "") && IPAddress.TryParse(ip, out parsedAddress) == false)
        {
          ip = DNSLookup(ip);
        }

        return await QueryGeoInfoFromWebAPI(restClient, logger, ip, isDiscoveredNAS);
      }
      catch (Exception exc)
      {
        logger.LogError("Exception when getting country", exc);
        return new Tuple<string, string, double, double>(string.Empty, string.Empty, 0, 0);
      }     
    }
  }
}
