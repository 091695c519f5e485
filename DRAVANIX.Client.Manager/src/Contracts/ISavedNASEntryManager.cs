/*
 * Declares storing, reading and removing QID profiles, the NAS entries tied to them, and
 * connection, quadrant and speed logs. It also declares async calls for cloud NAS lists, device
 * VPN status, tokens, account info, internet ports and the country for an IP address. Discover
 * reports through a callback instead of returning its result.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DRAVANIX.Client.Model;
using System;
using DRAVANIX.Core.EventArgs;
using DRAVANIX.Core.Constants;

namespace DRAVANIX.Client.Manager.Contracts
{
    public interface ISavedNASEntryManager
    {
        QIDModel SaveZENRATECCloudProfileToDB(QIDModel modelToSave);

        List<QIDModel> GetAllLoggedInQIDs();

        NASEntryModel GetNASEntryFromId(long id);

        List<NASEntryModel> SaveAllImportedNAS(List<NASEntryModel> devicesToImport);

        List<NASEntryModel> GetAllNASProfilesForQID(List<long> associatedQIDs, int retriesLeft = 10);

        bool RemoveNASDevice(long id);

        bool RemoveNASDevice(NASEntryModel deviceToDelete);

        bool RemoveQIDAndAssociatedNAS(long id);

        Task<List<NASEntryModel>> GetMyZENRATECCloudNASEntries(string accessToken, int offset, int limit);

        Task<Tuple<int, bool>> GetDeviceVPNStatus(string accessToken, string deviceId);

        Task<string> GetZENRATECCloudTokenInfo(string tokenInfoURI);

        Task<Tuple<string, long, long>> GetDeviceInternetPort(string deviceName, bool bSecurity);

        Task<Tuple<string, string>> GetZENRATECCloudAccountInfo(string accountInfoURI);

        Task<bool> LogoutQID(string accessToken);

        /// <summary>
        /// Discovers NAS in local network using myZENRATECCloud and gets details about the NAS.
        /// </summary>
        void Discover(EventHandler<DiscoverCompletedEventArgs> discoverCompletedCallback);

        void RefreshDiscoverProcess();

        Task<Tuple<string, string, double, double>> GetCountryForNASIPAddress(string ipAddress, bool isDiscoveredNAS = false);

        Task<Tuple<string, string>> RefreshZENRATECCloudAccountToken(string refreshtoken);

        /// <summary>
        /// The result is a nullable bool, so callers must handle null as a third outcome besides
        /// true and false.
        /// </summary>
        bool? SaveSelectedNASEntry(NASEntryModel nasEntryModel);

        /// <summary>
        /// The async overload takes optional country info and returns a nullable bool. The overload
        /// below is synchronous, picks the kind of update through UpdateNASEntryType and returns a
        /// plain bool.
        /// </summary>
        Task<bool?> UpdateNASEntry(NASEntryModel nasEntryModel, UserCountryModel userCountryInfo = null);

        bool UpdateNASEntry(NASEntryModel nasEntryModel, UpdateNASEntryType type);

        bool? UpdateLatencyForNAS(NASEntryModel nasEntryModel, bool updateIconPath = false);

        List<NASEntryModel> FetchSavedNASEntries();

        bool AddEntryToConnectionLog(ConnectionLogModel connectionLogEntry);

        /// <summary>
        /// This is the only connection-log member declared as asynchronous.
        /// </summary>
        Task<bool> RemoveTemporaryEntriesFromConnectionLogs();

        List<ConnectionLogModel> GetFilteredConnectionLogs(ConnectionLogFilter filter);

        Dictionary<long, List<string>> GetUniqueConnectionLogEntriesWithNASID();

        bool PurgeConnectionLogs();

        List<NASEntryModel> GetRecentlyConnectedNASList();

        bool? SaveQuadrantLog(QuadrantLogModel quadrantLogModel);

        bool? SaveSpeedGraphLog(SpeedLogModel speedLogModel);

        List<SpeedLogModel> GetAllSpeedGraphLog();

        List<QuadrantLogModel> GetAllQuadrantLog();

        NASEntryModel GetNASEntryForNameAndIPAddress(string nasName, string nasIPAddress);

        bool DeleteSpeedLogs();

        bool CheckDBVersion();
    }
}
