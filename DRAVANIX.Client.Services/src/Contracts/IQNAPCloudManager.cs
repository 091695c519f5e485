/*
 * Declares the cloud-account operations: listing devices, reading token and account details,
 * refreshing and revoking tokens, and reading a device's VPN status and internet port. Several
 * results are unnamed System.Tuple values, so callers read them as Item1, Item2 and so on by
 * position.
 */
using DRAVANIX.Client.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DRAVANIX.Client.Services.Contracts
{
    /// <summary>
    /// An interface containing functionalities of ZENRATEC Cloud
    /// </summary>
    public interface IQNAPCloudManager
    {
        Task<List<NASEntryModel>> GetMyZENRATECCloudNASEntries(string accessToken, int offset, int limit);

        Task<System.Tuple<int, bool>> GetDeviceVPNStatus(string accessToken, string deviceId);

        Task<string> GetZENRATECCloudTokenInfo(string tokenInfoURI);

        Task<System.Tuple<string, string>> GetZENRATECCloudAccountInfo(string accountInfoURI);

        Task<System.Tuple<string, string>> RefreshZENRATECCloudAccountToken(string refreshtoken);

        Task<bool> LogoutQID(string accessToken);

        Task<System.Tuple<string, long, long>> GetDeviceInternetPort(string deviceName, bool bSecurity);
    }
}
