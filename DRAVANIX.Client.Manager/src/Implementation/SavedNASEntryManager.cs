/*
 * Stores the client's local records in the repositories of the shared unit of work, and maps
 * entities to and from models with AutoMapper's static Mapper. These records are saved NAS entries
 * with their property rows, cloud account (QID) rows, connection logs, and speed and quadrant
 * logs. Write methods change loaded entities or queue inserts and deletes, then call
 * UnitOfWork.Commit, so a group of changes is saved together; many reads call Refresh on a
 * repository first. Cloud calls are handed unchanged to zenratecCloudManager, geolocation to
 * nasCommunicationsManager and LAN discovery to discoveryService. Timestamps are
 * DateTime.Now.Ticks, so every time filter compares raw tick counts.
 */
using AutoMapper;
using DRAVANIX.Client.Manager.Base;
using DRAVANIX.Client.Manager.Contracts;
using DRAVANIX.Client.Model;
using DRAVANIX.Client.Services.Contracts;
using DRAVANIX.Core.Constants;
using DRAVANIX.Core.Contracts;
using DRAVANIX.Core.Contracts.Repository;
using DRAVANIX.Core.EventArgs;
using DRAVANIX.Core.ExceptionHandling;
using DRAVANIX.Core.Logger;
using DRAVANIX.Data;
using DRAVANIX.Protocol.Contracts.Discovery;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace DRAVANIX.Client.Manager.Implementation
{
    /// <summary>
    /// This manager holds saved devices, cloud accounts, connection logs and speed logs through the
    /// shared unit of work. Cloud calls go to zenratecCloudManager, and discovery goes to
    /// discoveryService.
    /// </summary>
    public class SavedNASEntryManager : ManagerBase, ISavedNASEntryManager
    {
        #region "variable members"

        ILogger logger;
        /// <summary>
        /// Used here only by GetCountryForNASIPAddress, which UpdateNASEntry awaits to fill in
        /// country and position.
        /// </summary>
        INASCommunicationsManager nasCommunicationsManager { get; set; }
        /// <summary>
        /// Each cloud-account method below awaits this manager and returns its result unchanged.
        /// </summary>
        IQNAPCloudManager zenratecCloudManager { get; set; }
        /// <summary>
        /// Discover and RefreshDiscoverProcess hand their work straight to this service.
        /// </summary>
        IDiscoveryService discoveryService;

        const string PRIVATEIP_REGEX = @"(^127\.)|(^10\.)|(^172\.1[6-9]\.)|(^172\.2[0-9]\.)|(^172\.3[0-1]\.)|(^192\.168\.)";
        /// <summary>
        /// Relative icon path given to entries that have no icon, and to any entry whose IP address
        /// changes in UpdateNASEntry.
        /// </summary>
        const string UNKNOWN_NAS_ICON_PATH = "../../Resources/Images/NASIconImages/qbu_ic_nas_unknown.png";

        /// <summary>
        /// Static, so one lock is shared by every instance of this manager. It guards the QID
        /// upsert and the latency update.
        /// </summary>
        private static object syncRoot = new object();

        #endregion

        #region "constructor"

        /// <summary>
        /// The unit of work goes to the base constructor; the other dependencies are only stored in
        /// fields.
        /// </summary>
        public SavedNASEntryManager(IUnitOfWork unitOfWork, INASCommunicationsManager nasCommunicationsManager,
                                    IQNAPCloudManager zenratecCloudManager, IDiscoveryService discoveryService,
                                    ILogger logger) : base(unitOfWork)
        {
            this.discoveryService = discoveryService;
            this.nasCommunicationsManager = nasCommunicationsManager;
            this.zenratecCloudManager = zenratecCloudManager;
            this.logger = logger;
        }

        #endregion

        #region "public methods"

        /// <summary>
        /// Function to Get all Logged in QID
        /// </summary>
        /// <returns></returns>
        public List<QIDModel> GetAllLoggedInQIDs()
        {
            List<QIDModel> lstReturn = null;
            // Any failure other than DataAccessException is logged and rethrown as a new
            // DataAccessException, so callers only see that exception type.
            try
            {
                lstReturn = Mapper.Map<List<QID>, List<QIDModel>>(UnitOfWork.GetRepository<QID>().GetAllEntities(true).ToList()).ToList();
            }
            catch (DataAccessException)
            {
                // A DataAccessException raised inside is passed on as it is, not logged or wrapped
                // again.
                throw;
            }
            catch (Exception ex)
            {
                logger.LogError("Exception when fetching QID's", ex);
                throw new DataAccessException();
            }

            // Newest account first. CreatedAt holds ticks and is refreshed on every profile save,
            // so the most recently saved account leads the list.
            return lstReturn.OrderByDescending(q => q.CreatedAt).ToList();
        }

        /// <summary>
        /// Fucntion to Save ZENRATEC cloud profile in db.
        /// </summary>
        /// <param name="modelToSave"></param>
        /// <returns></returns>
        public QIDModel SaveZENRATECCloudProfileToDB(QIDModel modelToSave)
        {
            // Returns the stored row mapped back to a model only when Commit reports at least one
            // change. A zero count, or any exception (logged, not rethrown), yields null.
            try
            {
                // Accounts refreshed in parallel share this unit of work; the lock keeps their saves apart.
                lock (syncRoot)
                {
                    // This is an upsert keyed on QID1 equal to ZENRATECCloudID. An existing row only
                    // gets fresh tokens and CreatedAt; its other columns are kept.
                    var savedQID = UnitOfWork.GetRepository<QID>().GetAllEntities().FirstOrDefault(e => e.QID1 == modelToSave.ZENRATECCloudID);
                    if (savedQID != null)
                    {
                        // Updating CreatedAt moves this account to the front of
                        // GetAllLoggedInQIDs.
                        savedQID.CreatedAt = DateTime.Now.Ticks;
                        savedQID.AccessToken = modelToSave.AccessToken;
                        savedQID.RefreshToken = modelToSave.RefreshToken;
                    }
                    else
                    {
                        // A new account is mapped whole from the model, stamped, and queued for
                        // insert. The same commit below saves it.
                        savedQID = Mapper.Map<QIDModel, QID>(modelToSave);
                        savedQID.CreatedAt = DateTime.Now.Ticks;
                        UnitOfWork.GetRepository<QID>().InsertEntity(savedQID);
                    }

                    // Commit's return count decides between returning the saved model and falling
                    // through to null.
                    if (UnitOfWork.Commit() > 0)
                    {
                        return Mapper.Map<QID, QIDModel>(savedQID);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError("Exception when saving ZENRATEC cloud profile to db", ex);
            }
            return null;
        }

        /// <summary>
        /// Function to Get NAS Entry for given Id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public NASEntryModel GetNASEntryFromId(long id)
        {
            try
            {
                // NASEntryProperty data is reloaded before the entry is read, so the mapped
                // model's properties reflect what is currently stored.
                UnitOfWork.GetRepository<NASEntryProperty>().Refresh();
                return Mapper.Map<NASEntry, NASEntryModel>(UnitOfWork.GetRepository<NASEntry>().GetEntityById(id, true));
            }
            catch (Exception ex)
            {
                // A failed lookup is logged and gives null instead of throwing.
                logger.LogError("Exception in GetNASEntryFromId", ex);
                return null;
            }
        }

        /// <summary>
        /// Function to Get saved NAS Entry for given name and IP address
        /// </summary>
        /// <param name="nasName"></param>
        /// <param name="nasIPAddress"></param>
        /// <returns></returns>
        public NASEntryModel GetNASEntryForNameAndIPAddress(string nasName, string nasIPAddress)
        {
            try
            {
                // Searches only FetchSavedNASEntries, so cloud-imported entries never match. Name
                // and IP are both compared ignoring case via ToUpper. A null argument throws
                // inside the lambda; the catch logs it and returns null, as it does when nothing
                // matches.
                return FetchSavedNASEntries().FirstOrDefault(nas => nas.IPAddress.ToUpper() == nasIPAddress.ToUpper() &&
                                                                    nas.Name.ToUpper() == nasName.ToUpper());
            }
            catch (Exception ex)
            {
                logger.LogError("Exception in GetNASEntryForNameAndIPAddress", ex);
                return null;
            }
        }

        /// <summary>
        /// Function to Save NAS devices on Remote Connect
        /// </summary>
        /// <param name="devicesToImport"></param>
        /// <returns></returns>
        public List<NASEntryModel> SaveAllImportedNAS(List<NASEntryModel> devicesToImport)
        {
            // Missing icons are filled on the caller's own models before mapping, so both the
            // stored rows and the returned list carry the default icon.
            devicesToImport.ForEach(d => AssignDefaultImageIfEmpty(d));

            //Mapping the List of "NASEntryModel" to list of "NASEntry" entity
            List<NASEntry> lstDevicesToImport = new List<NASEntry>();
            lstDevicesToImport = Mapper.Map<List<NASEntryModel>, List<NASEntry>>(devicesToImport);

            // All stored entries are loaded once; both the join below and the per-entry lookup in
            // the loop use this in-memory list.
            List<NASEntry> lstNASEntries = UnitOfWork.GetRepository<NASEntry>().GetAllEntities(true).ToList();
            // An import counts as already saved when a stored entry has the same AssociatedQID and
            // the same IP and name, ignoring case. The query is deferred and is evaluated again
            // each time it is enumerated, both by Except and by the loop.
            var alreadySaved = from nas in lstNASEntries
                               join nas2 in lstDevicesToImport on nas.AssociatedQID equals nas2.AssociatedQID
                               where nas.IPAddress.ToUpper() == nas2.IPAddress.ToUpper()
                               where nas.Name.ToUpper() == nas2.Name.ToUpper()
                               select nas2;

            // Except compares NASEntry objects with their default equality and also drops
            // duplicates. This leaves the imports that had no stored counterpart.
            IEnumerable<NASEntry> notsaved = lstDevicesToImport.Except(alreadySaved);


            try
            {
                foreach (var nasEntry in alreadySaved)
                {
                    // The saved counterpart is looked up by account, and by name and IP ignoring
                    // case. First takes the earliest match in lstNASEntries.
                    var existing = lstNASEntries.Where(item => item.AssociatedQID == nasEntry.AssociatedQID &&
                                                               item.Name.ToUpper() == nasEntry.Name.ToUpper() &&
                                                               item.IPAddress.ToUpper() == nasEntry.IPAddress.ToUpper()).First();

                    // Tracks whether anything differs, so Update is only called for entries that
                    // actually changed.
                    bool isUpdated = false;
                    // A changed VPN flag is copied onto the stored entity.
                    if (nasEntry.IsVPNEnabled != existing.IsVPNEnabled)
                    {
                        existing.IsVPNEnabled = nasEntry.IsVPNEnabled;
                        isUpdated = true;
                    }
                    // If the property counts differ, the stored collection is replaced wholesale
                    // by the imported one. If they match, properties are compared pair by pair by
                    // position.
                    if (existing.NASEntryProperties.Count != nasEntry.NASEntryProperties.Count)
                    {
                        existing.NASEntryProperties = nasEntry.NASEntryProperties;
                        isUpdated = true;
                    }
                    else
                    {
                        for (int i = 0; i < existing.NASEntryProperties.Count; i++)
                        {
                            // Pair i is taken by position in each collection, so matching relies
                            // on both listing their properties in the same order. Only the four
                            // port fields are compared. For example, stored (8080, 443, 8080, 443)
                            // against imported (8080, 8443, 8080, 443) differ in
                            // InternetSecurePort, so all four ports of that pair are copied.
                            if (existing.NASEntryProperties.ElementAt(i).InternetPort == nasEntry.NASEntryProperties.ElementAt(i).InternetPort
                                    && existing.NASEntryProperties.ElementAt(i).InternetSecurePort == nasEntry.NASEntryProperties.ElementAt(i).InternetSecurePort
                                     && existing.NASEntryProperties.ElementAt(i).LANPort == nasEntry.NASEntryProperties.ElementAt(i).LANPort
                                        && existing.NASEntryProperties.ElementAt(i).LANSecurePort == nasEntry.NASEntryProperties.ElementAt(i).LANSecurePort)
                            {
                                continue;
                            }
                            // Only the four port columns are copied; the property's other columns
                            // keep their stored values.
                            existing.NASEntryProperties.ElementAt(i).InternetPort = nasEntry.NASEntryProperties.ElementAt(i).InternetPort;
                            existing.NASEntryProperties.ElementAt(i).InternetSecurePort = nasEntry.NASEntryProperties.ElementAt(i).InternetSecurePort;
                            existing.NASEntryProperties.ElementAt(i).LANPort = nasEntry.NASEntryProperties.ElementAt(i).LANPort;
                            existing.NASEntryProperties.ElementAt(i).LANSecurePort = nasEntry.NASEntryProperties.ElementAt(i).LANSecurePort;
                            isUpdated = true;
                        }
                    }
                    if (isUpdated)
                    {
                        UnitOfWork.GetRepository<NASEntry>().Update(existing);
                    }
                }
                // New imports are inserted in one batch, and one commit saves them together with
                // the updates. A failure anywhere is logged and yields null instead of the list.
                UnitOfWork.GetRepository<NASEntry>().Insert(notsaved.ToArray());
                UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                logger.LogError("Exception when saving immported NAS profiles", ex);
                return null;
            }
            // Returns the caller's list, including entries that were only updated or were left
            // unchanged.
            return devicesToImport;
        }

        /// <summary>
        /// Function to Get All NAS Entries for Given QID
        /// </summary>
        /// <param name="associatedQIDs"></param>
        /// <returns></returns>
        public List<NASEntryModel> GetAllNASProfilesForQID(List<long> associatedQIDs, int retriesLeft = 10)
        {
            try
            {
                // Keeps only entries whose AssociatedQID is one of the given ids. An empty id list
                // therefore gives an empty result.
                List<NASEntry> lstNASEntries = UnitOfWork.GetRepository<NASEntry>().GetAllEntities().Where(u=>associatedQIDs.Contains(u.AssociatedQID.Value)).ToList();
                // Entries whose property collection came back empty get their property rows loaded
                // by a separate query on AssociatedNAS, so the mapped models carry them.
                if (lstNASEntries.Any(n => n.NASEntryProperties.Count == 0))
                {
                    lstNASEntries.Where(n => n.NASEntryProperties.Count == 0).ToList().ForEach(entry => entry.NASEntryProperties = UnitOfWork.GetRepository<NASEntryProperty>().GetAllEntities().Where(p => p.AssociatedNAS == entry.ID).ToList());
                }
                return Mapper.Map<List<NASEntry>, List<NASEntryModel>>(lstNASEntries);
            }
            catch (Exception ex)
            {
                // Only an exception carrying this HResult is retried, after a 100 ms pause, by
                // calling this method again with the same QIDs, at most retriesLeft times. Any
                // other failure, or the last one, is logged and yields an empty list, never null.
                if (ex.HResult == -2146232004 && retriesLeft > 0)
                {
                    // Sleep blocks the calling thread. The recursion is bounded by retriesLeft:
                    // the default 10 allows up to eleven attempts in all, the first plus ten
                    // retries.
                    System.Threading.Thread.Sleep(100);
                    return GetAllNASProfilesForQID(associatedQIDs, retriesLeft - 1);
                }
                logger.LogError("Exception when fetching NAS profiles for QID", ex);
                // An empty list, not null, lets callers iterate the result without a check.
                return new List<NASEntryModel>();
            }
        }

        /// <summary>
        /// Function to Get Recently Connected NAS list
        /// </summary>
        /// <returns></returns>
        public List<NASEntryModel> GetRecentlyConnectedNASList()
        {
            List<NASEntryModel> lstReturn = null;
            try
            {
                // At most five entries that have a LastConnected value, newest first; entries
                // never connected are skipped. UpdateLatencyForNAS is where LastConnected is
                // written.
                lstReturn = Mapper.Map<List<NASEntry>, List<NASEntryModel>>(UnitOfWork.GetRepository<NASEntry>().GetAllEntities(true)
                                                       .Where(e => e.LastConnected != null)
                                                       .OrderByDescending(o => o.LastConnected)
                                                       .Take(5).ToList());
            }
            catch (Exception ex)
            {
                logger.LogError("Exception when fetching recently connected NAS list : {0}\n\r{1}", ex.Message, ex.StackTrace);
            }

            // When the query fails, the error is logged and null is returned, not an empty list.
            return lstReturn;
        }

        /// <summary>
        /// Function to remove NAS device
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool RemoveNASDevice(long id)
        {
            // Starts as true and flips only in the catch, so true means the delete and commit
            // raised no exception.
            bool IsSuccess = true;
            try
            {
                // Only the NASEntry repository is touched here. The overload that takes a model
                // also deletes the property row first.
                UnitOfWork.GetRepository<NASEntry>().DeleteEntity(id);
                UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                logger.LogError("Exception when removing NAS", ex);
                IsSuccess = false;
            }
            return IsSuccess;
        }

        /// <summary>
        /// Function to remove Saved NAS
        /// </summary>
        /// <param name="deviceToDelete"></param>
        /// <returns></returns>
        public bool RemoveNASDevice(NASEntryModel deviceToDelete)
        {
            bool deleteSuccess = false;
            try
            {
                // On the model, NASEntryProperties is a single object, so its ID names the one
                // property row. That row is queued for deletion before its parent entry, and one
                // commit saves both.
                UnitOfWork.GetRepository<NASEntryProperty>().DeleteEntity(deviceToDelete.NASEntryProperties.ID);
                UnitOfWork.GetRepository<NASEntry>().DeleteEntity(deviceToDelete.ID);
                UnitOfWork.Commit();
                deleteSuccess = true;
            }
            catch (Exception ex)
            {
                logger.LogError("Exception in RemoveNASDevice", ex);
                deleteSuccess = false;
            }
            return deleteSuccess;
        }

        /// <summary>
        /// Function to Remove Saved QID along with NAS devices.
        /// </summary>
        /// <param name="id">QID Id</param>
        /// <returns></returns>
        public bool RemoveQIDAndAssociatedNAS(long id)
        {
            bool success = true;
            try
            {
                // Deferred query: Any runs it, and ToList runs it again.
                var associatedNAS = UnitOfWork.GetRepository<NASEntry>().GetAllEntities().Where(n => n.AssociatedQID == id);

                if (associatedNAS != null && associatedNAS.Any())
                {
                    // For each entry, its first property row is deleted by id and then the entry
                    // itself. If an entry has no property rows, First throws before Commit is
                    // reached, and the method returns false.
                    associatedNAS.ToList().ForEach(a =>
                    {
                        //Delete associated NAS Properties
                        UnitOfWork.GetRepository<NASEntryProperty>().DeleteEntity(a.NASEntryProperties.First().ID);
                        //Delete associated NASEntry
                        UnitOfWork.GetRepository<NASEntry>().DeleteEntity(a.ID);
                    });
                }
                //Delete QID
                UnitOfWork.GetRepository<QID>().DeleteEntity(id);
                // One commit covers the property rows, the entries and the QID row together.
                UnitOfWork.Commit();
            }
            catch (Exception ex)
            {
                logger.LogError("Exception when removing QID with associated NAS", ex);
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Function to save choosen NAS as a profile to connect
        /// </summary>
        /// <param name="nasEntryModel"></param>
        public bool? SaveSelectedNASEntry(NASEntryModel nasEntryModel)
        {
            // Sets the duplicate scope. A cloud entry is compared only with entries of the same
            // account, and a local entry only with other local entries (AssociatedQID null). The
            // entry's own ID is always excluded.
            bool isZENRATECCloudEntity = nasEntryModel.AssociatedQID != null;
            var lstNASEntries = UnitOfWork.GetRepository<NASEntry>().GetAllEntities(true).Where(e => e.ID != nasEntryModel.ID &&
                                                                                                    (isZENRATECCloudEntity ?
                                                                                                    (e.AssociatedQID != null && e.AssociatedQID == nasEntryModel.AssociatedQID) :
                                                                                                    e.AssociatedQID == null))
                                                            .Where(a => a.IPAddress.ToUpper() == nasEntryModel.IPAddress.ToUpper() &&
                                                                        a.Name.ToUpper() == nasEntryModel.Name.ToUpper());
            // null means a name and IP clash within that scope (ignoring case). It is distinct
            // from false, which means the save failed.
            if (lstNASEntries.Any())
            {
                return null;
            }

            // Without stay-signed-in, the password is blanked on the model before mapping, so this
            // save does not store it.
            if (!nasEntryModel.NASEntryProperties.StaySignedIn)
            {
                nasEntryModel.NASEntryProperties.Password = String.Empty;
            }

            // The icon default is applied to the model, so the mapped entity picks it up.
            AssignDefaultImageIfEmpty(nasEntryModel);

            //Mapping the "NASEntryModel" to "NASEntry" entity
            var nasEntry = Mapper.Map<NASEntryModel, NASEntry>(nasEntryModel);

            try
            {
                UnitOfWork.GetRepository<NASEntry>().Insert(nasEntry);
                UnitOfWork.Commit();
                return true;

            }
            catch (Exception ex)
            {
                // On failure, the mapped entity is deleted from the repository again before
                // logging, and false is returned.
                UnitOfWork.GetRepository<NASEntry>().DeleteEntity(nasEntry);
                logger.LogError("Exception when SaveSelectedNASEntry", ex);
                return false;
            }
        }

        /// <summary>
        /// Function to update NAS device
        /// </summary>
        /// <param name="nasEntryModel"></param>        
        public async Task<bool?> UpdateNASEntry(NASEntryModel nasEntryModel, UserCountryModel userCountryInfo)
        {
            // Uses the same duplicate scope as SaveSelectedNASEntry. A clash returns null before
            // anything is changed.
            bool isZENRATECCloudEntity = nasEntryModel.AssociatedQID != null;
            var lstNASEntries = UnitOfWork.GetRepository<NASEntry>().GetAllEntities(true).Where(e => e.ID != nasEntryModel.ID &&
                                                                                                    (isZENRATECCloudEntity ?
                                                                                                    (e.AssociatedQID != null && e.AssociatedQID == nasEntryModel.AssociatedQID) :
                                                                                                    e.AssociatedQID == null));
            if (lstNASEntries.Any(a => a.IPAddress.ToUpper() == nasEntryModel.IPAddress.ToUpper() &&
                                       a.Name.ToUpper() == nasEntryModel.Name.ToUpper()))
            {
                return null;
            }

            // Unlike SaveSelectedNASEntry, this clears the Qtoken as well as the password when
            // stay-signed-in is off.
            if (!nasEntryModel.NASEntryProperties.StaySignedIn)
            {
                nasEntryModel.NASEntryProperties.Password = String.Empty;
                nasEntryModel.NASEntryProperties.Qtoken = String.Empty;
            }

            //Mapping the "NASEntryModel" to "NASEntry" entity
            var nasEntry = Mapper.Map<NASEntryModel, NASEntry>(nasEntryModel);

            // The entry must already be stored: its saved IP is read to detect a change. This
            // comparison is case-sensitive, unlike the duplicate check.
            var savedNASEntry = UnitOfWork.GetRepository<NASEntry>().GetAllEntities(true)
                                                    .FirstOrDefault(e => e.ID == nasEntry.ID);
            UnitOfWork.GetRepository<NASEntryProperty>().Refresh();
            bool isIPAddressChanged = (savedNASEntry.IPAddress != nasEntry.IPAddress);
            // Default location is empty country and code at 0,0. One of the lookups below replaces
            // it.
            Tuple<string, string, double, double> userNASEntryLocation = new Tuple<string, string, double, double>(string.Empty, string.Empty, 0, 0);
            if (Regex.Match(nasEntry.IPAddress, PRIVATEIP_REGEX).Success)
            {
                userNASEntryLocation = await GetCountryForNASIPAddress(string.Empty, true);
            }
            else
            {
                userNASEntryLocation = await GetCountryForNASIPAddress(nasEntry.IPAddress);
            }

            // A changed IP resets the icon to the unknown-NAS image.
            if (isIPAddressChanged)
            {
                nasEntry.IconPath = UNKNOWN_NAS_ICON_PATH;
            }

            nasEntry.Country = userNASEntryLocation.Item1;
            nasEntry.CountryCode = userNASEntryLocation.Item2;
            // The lookup returns doubles; the entity stores decimals, so both coordinates are
            // cast.
            nasEntry.Latitude = (decimal)userNASEntryLocation.Item3;
            nasEntry.Longitude = (decimal)userNASEntryLocation.Item4;

            try
            {
                // IsUserOverriden becomes 1 when it already was 1 or the IP changed, and 0
                // otherwise, so once set it stays set. For example, null with a changed IP gives
                // 1, and 0 with the same IP gives 0.
                nasEntry.NASEntryProperties.First().IsUserOverriden = ((nasEntry.NASEntryProperties.First().IsUserOverriden.HasValue && nasEntry.NASEntryProperties.First().IsUserOverriden.Value == 1) || isIPAddressChanged ? 1 : 0);
                // The first property row and the entry are updated separately, then saved by one
                // commit. Failure returns false.
                UnitOfWork.GetRepository<NASEntryProperty>().Update(nasEntry.NASEntryProperties.First());
                UnitOfWork.GetRepository<NASEntry>().Update(nasEntry);
                UnitOfWork.Commit();
                return true;
            }
            catch (Exception ex)
            {
                logger.LogError("Exception when UpdateNASEntry", ex);
                return false;
            }
        }


        /// <summary>
        /// Function to update NAS device Properties
        /// </summary>
        /// <param name="nasEntryModel"></param>
        public bool UpdateNASEntry(NASEntryModel nasEntryModel, UpdateNASEntryType type)
        {
            // type chooses which property columns are copied. Authentication copies username,
            // password, stay-signed-in and token. ConnectionPorts copies secure sign-in and the
            // LAN secure port, plus LANPortUser only when automatic detection is off. Any other
            // type copies no column but still runs the rest.
            try
            {
                var nasEntryProp = UnitOfWork.GetRepository<NASEntryProperty>().GetAllEntities(true)
                                                    .FirstOrDefault(prop => prop.ID == nasEntryModel.NASEntryProperties.ID);
                if (type == UpdateNASEntryType.Authentication)
                {
                    nasEntryProp.Password = nasEntryModel.NASEntryProperties.Password;
                    nasEntryProp.UserName = nasEntryModel.NASEntryProperties.UserName;
                    // The model's bool becomes the stored 1 or 0 flag; the same mapping applies to
                    // SecureSignIn below.
                    nasEntryProp.StaySignedIn = nasEntryModel.NASEntryProperties.StaySignedIn == true ? 1 : 0;
                    nasEntryProp.Qtoken = nasEntryModel.NASEntryProperties.Qtoken;
                }
                else if (type == UpdateNASEntryType.ConnectionPorts)
                {
                    nasEntryProp.SecureSignIn = nasEntryModel.NASEntryProperties.SecureSignIn == true ? 1 : 0;
                    nasEntryProp.LANSecurePort = nasEntryModel.NASEntryProperties.LANSecurePort;
                    if (!nasEntryModel.NASEntryProperties.DetectPortAutomatically)
                    {
                        nasEntryProp.LANPortUser = nasEntryModel.NASEntryProperties.LANPortUser;
                    }
                }

                UnitOfWork.GetRepository<NASEntryProperty>().Update(nasEntryProp);

                var nas = UnitOfWork.GetRepository<NASEntry>().GetAllEntities(true).FirstOrDefault(e => e.ID == nasEntryModel.ID);
                // Either kind of change also clears the entry's Latency, within the same commit.
                nas.Latency = null;
                UnitOfWork.GetRepository<NASEntry>().Update(nas);

                UnitOfWork.Commit();
                return true;
            }
            catch (Exception ex)
            {
                logger.LogError("Exception when UpdateNASEntry type =Authentication", ex);
                return false;
            }
        }

        /// <summary>
        /// Function to Update Latency value for NAS Entry
        /// </summary>
        /// <param name="nasEntryModel"></param>
        /// <param name="updateIconPath"></param>
        /// <returns></returns>
        public bool? UpdateLatencyForNAS(NASEntryModel nasEntryModel, bool updateIconPath = false)
        {
            // Runs under the shared static lock. Copies Latency and LastConnected onto the stored
            // entry, and IconPath only when updateIconPath is true. Returns false if the entry is
            // missing or the save throws, and never returns null.
            try
            {
                lock (syncRoot)
                {
                    var nasEntry = UnitOfWork.GetRepository<NASEntry>().GetAllEntities(true).FirstOrDefault(e => e.ID == nasEntryModel.ID);
                    nasEntry.Latency = nasEntryModel.Latency;
                    nasEntry.LastConnected = nasEntryModel.LastConnected;

                    if (updateIconPath)
                    {
                        nasEntry.IconPath = nasEntryModel.IconPath;
                    }

                    UnitOfWork.GetRepository<NASEntry>().Update(nasEntry);
                    UnitOfWork.Commit();

                    return true;
                }
            }
            catch (Exception ex)
            {
                logger.LogError("Exception when UpdateLatencyForNAS", ex);
                return false;
            }
        }

        /// <summary>
        /// Function to fetch all saved nas devices
        /// </summary>
        /// <returns></returns>
        public List<NASEntryModel> FetchSavedNASEntries()
        {
            try
            {
                // Both repositories are refreshed, so the list and the property fallback below
                // read current data.
                UnitOfWork.GetRepository<NASEntry>().Refresh();
                UnitOfWork.GetRepository<NASEntryProperty>().Refresh();
                // Entries imported from a cloud account are left out of the saved list.
                List<NASEntry> lstNASEntries = UnitOfWork.GetRepository<NASEntry>().GetAllEntities().Where(entry => entry.NASEntryType != (long)NASEntryTypeEnum.ImportedFromQID).ToList();
                // Entries loaded with no property rows are filled by querying NASEntryProperty on
                // AssociatedNAS, the same fallback used in GetAllNASProfilesForQID.
                if (lstNASEntries.Any(n => n.NASEntryProperties.Count == 0))
                {
                    lstNASEntries.Where(n => n.NASEntryProperties.Count == 0).ToList().ForEach(entry => entry.NASEntryProperties = UnitOfWork.GetRepository<NASEntryProperty>().GetAllEntities().Where(p => p.AssociatedNAS == entry.ID).ToList());
                }
                return Mapper.Map<List<NASEntry>, List<NASEntryModel>>(lstNASEntries);
            }
            catch (Exception ex)
            {
                // Errors give an empty list, so GetNASEntryForNameAndIPAddress can search the
                // result without a null check.
                logger.LogError("Exception when fetching saved NAS entries", ex);
                return new List<NASEntryModel>();
            }
        }

        /// <summary>
        /// Function to save connection log
        /// </summary>
        /// <param name="connectionLogEntry"></param>
        /// <returns></returns>
        public bool AddEntryToConnectionLog(ConnectionLogModel connectionLogEntry)
        {
            try
            {
                // Entries without a positive NASID are skipped but still reported as true. Only a
                // failed insert or commit returns false.
                if (connectionLogEntry.NASID != null && connectionLogEntry.NASID > 0)
                {
                    ConnectionLog logEntry = Mapper.Map<ConnectionLogModel, ConnectionLog>(connectionLogEntry);
                    UnitOfWork.GetRepository<ConnectionLog>().InsertEntity(logEntry);
                    UnitOfWork.Commit();

                    return true;
                }
                return true;
            }
            catch (Exception ex)
            {
                logger.LogError("Exception when saving NAS connecction log", ex);
                return false;
            }
        }

        /// <summary>
        /// Function to remove live entries from connection log.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> RemoveTemporaryEntriesFromConnectionLogs()
        {
            try
            {
                // Removes every row flagged IsLive = 1 with one raw SQL statement. Returns false
                // only when the refresh or the statement throws.
                var query = String.Format("DELETE FROM ConnectionLog WHERE IsLive = 1");
                UnitOfWork.GetRepository<ConnectionLog>().Refresh();
                await UnitOfWork.GetRepository<ConnectionLog>().ExecWithRawSQLAsync<object>(query);
                return true;
            }
            catch (Exception ex)
            {
                logger.LogError("Error while deleting Live Logs : ", ex);
                return false;
            }
        }

        /// <summary>
        /// Fucntion to Get Unique Connection Log Entries with NAS ID.
        /// </summary>
        /// <returns></returns>
        public Dictionary<long, List<string>> GetUniqueConnectionLogEntriesWithNASID()
        {
            UnitOfWork.GetRepository<ConnectionLog>().Refresh();

            // Key 0 is pre-filled with "All", the choice that GetWhereConditionForSqlQuery treats
            // as no name filter.
            var lstUniqueLogs = new Dictionary<long, List<string>>();
            lstUniqueLogs.Add(0, new List<string>() { "All" });

            // Groups are built in memory after ToList. Each NASID maps to the distinct NAS names
            // logged under it. For example, logs (3, "A"), (3, "B"), (3, "A") and (5, "C") give
            // {0: [All], 3: [A, B], 5: [C]}.
            var lstGroups = from entity in UnitOfWork.GetRepository<ConnectionLog>().GetAllEntities(true).ToList()
                            group entity by entity.NASID
                           into groupedSet
                            select new { groupedSet.Key, UniqueNASNames = groupedSet.Select(m => m.NASName).Distinct() };

            // lstGroups is deferred, so each First call runs the grouping again to find that key's
            // names.
            lstGroups.Select(g => g.Key).ToList().ForEach(id => lstUniqueLogs.Add(id.Value, lstGroups.First(group => group.Key == id).UniqueNASNames.ToList()));

            return lstUniqueLogs;
        }

        /// <summary>
        /// Function to Get Filtered Connect Logs
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public List<ConnectionLogModel> GetFilteredConnectionLogs(ConnectionLogFilter filter)
        {
            // The cut-off is now minus the filter's period. Only logs created after it are
            // returned, ordered by ID ascending. For example, a 24-hour period asked at 10:00
            // keeps logs created after 10:00 the day before.
            var selectedDateTime = DateTime.Now.Subtract(filter.TimePeriod);

            UnitOfWork.GetRepository<ConnectionLog>().Refresh();
            return Mapper.Map<List<ConnectionLog>, List<ConnectionLogModel>>(UnitOfWork.GetRepository<ConnectionLog>().ExecWithRawSQL<ConnectionLog>(String.Format("SELECT * FROM ConnectionLog {0} ORDER BY ID ASC", GetWhereConditionForSqlQuery(filter.Logtype, filter.NasEntryName, selectedDateTime, filter.ExcludeLiveLogs))).ToList());
        }

        /// <summary>
        /// Function to construct Where condition for SQL query to get log entries.
        /// </summary>
        /// <param name="logType"></param>
        /// <param name="nasEntryName"></param>
        /// <param name="filterDate"></param>
        /// <returns></returns>
        private static string GetWhereConditionForSqlQuery(int logType, string nasEntryName, DateTime filterDate, bool excludeLiveLogs)
        {
            // Always returns a WHERE clause, because the CreatedDate test is added last in every
            // case. An AND is placed only before a test that follows another. For example, type 2,
            // name NAS1 and excludeLiveLogs gives WHERE Type = 2 AND NASName = 'NAS1' AND IsLive =
            // 0 AND CreatedDate > ticks.
            var whereConditionBuilder = new System.Text.StringBuilder();
            whereConditionBuilder.Append("WHERE ");

            bool operatorAdded = false;
            // logType 0 means no type filter.
            if (logType != 0)
            {
                whereConditionBuilder.Append(String.Format("Type = {0}", logType));
                operatorAdded = true;
            }

            // An empty name or "All" means every NAS. Single quotes are doubled so the name stays
            // one SQL string literal; for example, NAS'1 becomes 'NAS''1'.
            if (!String.IsNullOrWhiteSpace(nasEntryName) && nasEntryName != "All")
            {
                whereConditionBuilder.Append(String.Format(" {0} NASName = '{1}'", operatorAdded ? "AND" : String.Empty, nasEntryName.Replace("'", "''")));
                operatorAdded = true;
            }

            // When requested, live rows are left out by requiring IsLive = 0.
            if (excludeLiveLogs)
            {
                whereConditionBuilder.Append(String.Format(" {0} IsLive = 0", operatorAdded ? "AND" : String.Empty));
                operatorAdded = true;
            }

            // CreatedDate holds ticks, so the cut-off is written as a tick count. With no earlier
            // test this gives WHERE followed by extra spaces and the CreatedDate test.
            whereConditionBuilder.Append(String.Format(" {0} CreatedDate > {1}", operatorAdded ? "AND" : String.Empty, filterDate.Ticks));

            return whereConditionBuilder.ToString();
        }

        /// <summary>
        /// Function to Purge connection Logs. Which system date is one week older.
        /// </summary>
        /// <returns></returns>
        public bool PurgeConnectionLogs()
        {
            // Deletes logs created more than 168 hours before now with one raw statement. There is
            // no try block, so exceptions reach the caller; otherwise it returns true.
            var selectedDateTime = DateTime.Now.Subtract(new TimeSpan(168, 0, 0)); //7 x 24 =168
            string query = String.Format("DELETE FROM ConnectionLog WHERE CreatedDate < {0}", selectedDateTime.Ticks);
            UnitOfWork.GetRepository<ConnectionLog>().Refresh();
            UnitOfWork.GetRepository<ConnectionLog>().ExecWithRawSQL<object>(query);
            return true;
        }
        
        /// <summary>
        /// To get a devices internet ports based on the device name
        /// </summary>
        /// <param name="deviceName"></param>
        /// <returns></returns>
        public async Task<Tuple<string, long, long>> GetDeviceInternetPort(string deviceName, bool bSecurity)
        {
            // Like the other cloud methods below, this awaits zenratecCloudManager and returns its
            // result unchanged, with no logging or error handling of its own.
            return await zenratecCloudManager.GetDeviceInternetPort(deviceName, bSecurity);
        }

        /// <summary>
        /// To get My ZENRATECCloud NAS Entries
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="offset"></param>
        /// <param name="limit"></param>
        /// <returns></returns>
        public async Task<List<NASEntryModel>> GetMyZENRATECCloudNASEntries(string accessToken, int offset, int limit)
        {
            return await zenratecCloudManager.GetMyZENRATECCloudNASEntries(accessToken, offset, limit);
        }

        /// <summary>
        /// To get device vpn status.
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public async Task<Tuple<int, bool>> GetDeviceVPNStatus(string accessToken, string deviceId)
        {
            return await zenratecCloudManager.GetDeviceVPNStatus(accessToken, deviceId);
        }

        /// <summary>
        /// Fucntion to Refresh ZENRATECCloud Token
        /// </summary>
        /// <param name="refreshtoken"></param>
        /// <returns></returns>
        public async Task<Tuple<string, string>> RefreshZENRATECCloudAccountToken(string refreshtoken)
        {
            return await zenratecCloudManager.RefreshZENRATECCloudAccountToken(refreshtoken);
        }

        /// <summary>
        /// Function to Get ZENRATEC Cloud Token Info
        /// </summary>
        /// <param name="tokenInfoURI"></param>
        /// <returns></returns>
        public async Task<string> GetZENRATECCloudTokenInfo(string tokenInfoURI)
        {
            return await zenratecCloudManager.GetZENRATECCloudTokenInfo(tokenInfoURI);
        }

        /// <summary>
        /// Function to Get ZENRATEC Cloud Acc Info
        /// </summary>
        /// <param name="accountInfoURI"></param>
        /// <returns></returns>
        public async Task<Tuple<string, string>> GetZENRATECCloudAccountInfo(string accountInfoURI)
        {
            return await zenratecCloudManager.GetZENRATECCloudAccountInfo(accountInfoURI);
        }

        /// <summary>
        /// To log out QID
        /// </summary>
        /// <param name="accessToken"></param>
        /// <returns></returns>
        public async Task<bool> LogoutQID(string accessToken)
        {
            return await zenratecCloudManager.LogoutQID(accessToken);
        }
        #endregion

        #region "private methods"

        #endregion

        #region "Discover methods Implementation"
        /// <summary>
        /// Function to get country and position details for given nas IP address
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <returns></returns>
        public async Task<Tuple<string, string, double, double>> GetCountryForNASIPAddress(string ipAddress, bool isDiscoveredNAS = false)
        {
            // UpdateNASEntry calls this with an empty address and isDiscoveredNAS true for private
            // IPs, and with the real IP otherwise.
            return await nasCommunicationsManager.GetCountryForNASIPAddress(ipAddress, isDiscoveredNAS);
        }

        public void Discover(EventHandler<DiscoverCompletedEventArgs> discoverCompletedCallback)
        {            
            // The broadcast is sent first, then the callback is handed to the multicast receive so
            // replies can be reported to the caller.
            discoveryService.BroadcastMessage();
            discoveryService.ReceiveMulticastMessage(discoverCompletedCallback);
        }

        public void RefreshDiscoverProcess()
        {
            discoveryService.RefreshDiscoverProcess();
        }

        #endregion

        #region "DB Version related methods implementation"

        /// <summary>
        /// Function to UpdateDB Version
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        private bool UpdateDBVersion(long version)
        {
            // Writes the version through the NASEntryProperty repository. Any exception is
            // swallowed and reported as false.
            bool isSuccess = false;
            try
            {
                isSuccess = UnitOfWork.GetRepository<NASEntryProperty>().UpdateUserVersion(version);
            }
            catch (Exception)
            {
                isSuccess = false;
            }
            return isSuccess;
        }

        /// <summary>
        /// Function to Check DB version
        /// </summary>
        /// <returns></returns>
        public bool CheckDBVersion()
        {
            // Stays -1 when reading the version throws, and that value is then passed to
            // UpdateDBVersion. The result is whether writing back the version succeeded.
            long version = -1;
            try
            {
                version = UnitOfWork.GetRepository<NASEntry>().GetUserVersion();
            }
            catch (Exception)
            {
            }
            return UpdateDBVersion(version);
        }

        #endregion

        #region "other private methods"
        /// <summary>
        /// Function to Assigning Default Icon
        /// </summary>
        /// <param name="nasEntryModel"></param>
        private void AssignDefaultImageIfEmpty(NASEntryModel nasEntryModel)
        {
            // Only a null, empty or whitespace path is replaced; an existing icon is kept.
            if (!String.IsNullOrWhiteSpace(nasEntryModel.IconPath))
            {
                return;
            }
            nasEntryModel.IconPath = UNKNOWN_NAS_ICON_PATH;
        }
        #endregion

        #region "quadrant log methods"
        /// <summary>
        /// function to save Quadrant Log Entry
        /// </summary>
        /// <param name="quadrantLogModel"></param>
        /// <returns></returns>
        public bool? SaveQuadrantLog(QuadrantLogModel quadrantLogModel)
        {
            //Mapping the Quadrant "QuadrantLogModel" to "QuadrantLog" entity
            var quadrantLogEntry = Mapper.Map<QuadrantLogModel, QuadrantLog>(quadrantLogModel);
            // Returns true after the commit, or false after a logged failure. It never returns
            // null, despite the bool? type.
            try
            {
                UnitOfWork.GetRepository<QuadrantLog>().Insert(quadrantLogEntry);
                UnitOfWork.Commit();
                return true;

            }
            catch (Exception ex)
            {
                logger.LogError("Error in SaveQuadrantLog : ", ex);
                return false;
            }
        }

        /// <summary>
        /// Function to Save Speed Graph Log
        /// </summary>
        /// <param name="speedLogModel"></param>
        /// <returns></returns>
        public bool? SaveSpeedGraphLog(SpeedLogModel speedLogModel)
        {
            //Mapping the Speed Graph "SpeedLogModel" to "SpeedLog" entity
            var speedLogEntry = Mapper.Map<SpeedLogModel, SpeedLog>(speedLogModel);
            try
            {
                // May commit a new quadrant row of its own before this sample is saved. Every
                // sample joins the current five-minute quadrant, whose Rx and Tx averages are kept
                // as running means over NasCount samples.
                QuadrantLog latestQuadarntLog = GetOrCreateLatestQuadrantLog();
                //Check Speed Log Table has records of 5 mins (for particular  quadrant timestamp)
                if (UnitOfWork.GetRepository<SpeedLog>().GetAllEntities(true).Where(x => x.QuadrantLogId == latestQuadarntLog.Id).ToList().Count >=1)
                {
                    // Folds the sample into the mean as (avg × n + x) / (n + 1). For example, avg
                    // 10, n 2 and x 16 give (20 + 16) / 3 = 12, and n becomes 3.
                    latestQuadarntLog.RxAvgSpeed = ((latestQuadarntLog.RxAvgSpeed * latestQuadarntLog.NasCount) + speedLogModel.RxAvgSpeed)/ (latestQuadarntLog.NasCount + 1);
                    latestQuadarntLog.TxAvgSpeed = ((latestQuadarntLog.TxAvgSpeed * latestQuadarntLog.NasCount) + speedLogModel.TxAvgSpeed) / (latestQuadarntLog.NasCount + 1);
                    latestQuadarntLog.NasCount = latestQuadarntLog.NasCount +1;
                }

                else
                {
                    // First sample in this quadrant: the averages take the sample's values
                    // directly. A fresh quadrant starts with NasCount 0, so it becomes 1.
                    latestQuadarntLog.RxAvgSpeed = speedLogModel.RxAvgSpeed;
                    latestQuadarntLog.TxAvgSpeed = speedLogModel.TxAvgSpeed;
                    latestQuadarntLog.NasCount = latestQuadarntLog.NasCount + 1;
                }
                // The sample is linked to the quadrant, and one commit saves the insert together
                // with the quadrant's new averages.
                speedLogEntry.QuadrantLogId = latestQuadarntLog.Id;
                UnitOfWork.GetRepository<SpeedLog>().Insert(speedLogEntry);
                UnitOfWork.GetRepository<QuadrantLog>().Update(latestQuadarntLog);
                UnitOfWork.Commit();
                return true;

            }
            catch (Exception ex)
            {
                logger.LogError("Error in SaveSpeedGraphLog : ", ex);

                return false;
            }
        }

        /// <summary>
        /// Get the latest quadrant log, or create one if the latest quadrant was over 5 mins ago. (for 5 minutes bundling of data)
        /// </summary>
        /// <returns></returns>
        public QuadrantLog GetOrCreateLatestQuadrantLog()
        {
            // A quadrant is reused while its TimeStamp is less than five minutes old. Otherwise,
            // or when none exists or its TimeStamp is null, a zeroed quadrant stamped now is
            // saved. For example, one stamped three minutes ago is returned, while one stamped
            // exactly at the cut-off triggers a new one.
            DateTime timeFiveMins = DateTime.Now;
            timeFiveMins = timeFiveMins.Subtract(new TimeSpan(0, 5, 0));
            long timeDiffTicks = timeFiveMins.Ticks; //Calculate 5mins before ticks.
            long currentTicks = DateTime.Now.Ticks;
            // Latest means highest Id, not latest TimeStamp.
            QuadrantLog quadrantLog = UnitOfWork.GetRepository<QuadrantLog>().GetAllEntities(true).OrderByDescending(x => x.Id).FirstOrDefault();
            //If Quadrant Log do not have entry with 5 mins span (from the time when first SpeedGraphLogEntry is saved...)
            if (quadrantLog == null || quadrantLog.TimeStamp == null || quadrantLog.TimeStamp.Value <= timeDiffTicks)
            {
                //Create default quadrantLog entry
                var newQuandrantLog = new QuadrantLogModel();
                newQuandrantLog.NasCount = 0;
                newQuandrantLog.RxAvgSpeed = 0;
                newQuandrantLog.TxAvgSpeed = 0;
                newQuandrantLog.TimeStamp = currentTicks;

                SaveQuadrantLog(newQuandrantLog);
                // The new row is read back as the one with the highest Id, so the caller gets a
                // stored entity with its Id to link samples to.
                return UnitOfWork.GetRepository<QuadrantLog>().GetAllEntities(true).OrderByDescending(x => x.Id).FirstOrDefault();
            }
            return quadrantLog;
        }

        /// <summary>
        ///  Function to Get All Quadrant Log Entries
        /// </summary>
        /// <returns></returns>
        public List<QuadrantLogModel> GetAllQuadrantLog()
        {
            // Maps rows one at a time. On failure it logs and returns whatever was mapped so far,
            // which may be empty but is never null.
            List<QuadrantLogModel> quadrantLogEntries = new List<QuadrantLogModel>();
            try
            {
                var quadrantLog = UnitOfWork.GetRepository<QuadrantLog>().GetAllEntities(true).ToList();

                foreach (var item in quadrantLog)
                {
                    quadrantLogEntries.Add(Mapper.Map<QuadrantLog, QuadrantLogModel>(item));
                }
            }
            catch (Exception ex)
            {
                logger.LogError("Error in GetAllQuadrantLog : ", ex);
            }
            return quadrantLogEntries;
        }

        /// <summary>
        ///  Function to Get All Speed Graph Log Entries
        /// </summary>
        /// <returns></returns>
        public List<SpeedLogModel> GetAllSpeedGraphLog()
        {
            // Same pattern as GetAllQuadrantLog: a partial or empty list comes back after a logged
            // failure, never null.
            List<SpeedLogModel> speedLogEntries = new List<SpeedLogModel>();
            try
            {
                var speedLogs = UnitOfWork.GetRepository<SpeedLog>().GetAllEntities(true).ToList();

                foreach (var item in speedLogs)
                {
                    speedLogEntries.Add(Mapper.Map<SpeedLog, SpeedLogModel>(item));
                }
            }
            catch (Exception ex)
            {
                logger.LogError("Error in GetAllSpeedGraphLog : ", ex);
            }
            return speedLogEntries;
        }


        /// <summary>
        /// To remove older log (since 7 days)
        /// </summary>
        /// <returns></returns>
        public bool DeleteSpeedLogs()
        {
            // The cut-off is seven days before now, expressed in ticks and compared against
            // TimeStamp as a raw number. Only SpeedLog rows are deleted; quadrant rows remain.
            DateTime minusWeek = DateTime.Now;
            minusWeek = minusWeek.AddDays(-7);
            long weekBackLong = minusWeek.Ticks;

            var query = $"DELETE FROM SpeedLog WHERE TimeStamp < {weekBackLong}";
            UnitOfWork.GetRepository<SpeedLog>().Refresh();
            // Exceptions from the refresh or the statement reach the caller; otherwise it returns
            // true without checking how many rows were removed.
            UnitOfWork.GetRepository<SpeedLog>().ExecWithRawSQL<object>(query);
            return true;
        }
        #endregion
    }
}
