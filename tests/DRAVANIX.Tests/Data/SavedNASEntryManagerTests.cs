/*
 * Runs the saved-entry manager against its own copy of the bundled SQLite database. xUnit builds a
 * new instance of this class for each test, so the constructor copies the file into a new
 * temporary folder and points DataDirectory there, and Dispose deletes that folder again.
 * NewManager gives each manager its own UnitOfWork and DBContext. Tests often read back through a
 * second manager, which shows the data reached the file and did not just stay in one context. Nas
 * and SaveAccount build the fixture rows, UserVersion reads the schema version straight from the
 * file, and LockedUnitOfWork stands in for a database that stays locked.
 */
using DRAVANIX.Client.Manager.Contracts;
using DRAVANIX.Client.Manager.Implementation;
using DRAVANIX.Client.Mapper;
using DRAVANIX.Client.Model;
using DRAVANIX.Core.Common;
using DRAVANIX.Core.Constants;
using DRAVANIX.Core.Contracts.Repository;
using DRAVANIX.Core.Logger;
using DRAVANIX.Data;
using DRAVANIX.DataAccess.UnitOfWork;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Xunit;

namespace DRAVANIX.Tests.Data
{
    /// <summary>
    /// Saved NAS entries, cloud accounts and logs through ISavedNASEntryManager, as the view
    /// models call it, on a fresh copy of the bundled database (started like the Shell does:
    /// CheckDBVersion first).
    /// </summary>
    public class SavedNASEntryManagerTests : IDisposable
    {
        /// <summary>
        /// Unique folder for this test instance; the "N" format gives 32 hex digits with no
        /// hyphens, so each test gets its own database file.
        /// </summary>
        private readonly string folder;

        public SavedNASEntryManagerTests()
        {
            folder = Path.Combine(Path.GetTempPath(), "dravanix-db-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The copy must be made before any DBContext opens the database; the destination is a
            // brand-new folder, so File.Copy without overwrite cannot meet an existing file.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Resources", "zenratec_win.sqlite"), DbPath);
            // DataDirectory is an AppDomain-wide value, so every context created after this line
            // resolves it to this test's folder.
            AppDomain.CurrentDomain.SetData("DataDirectory", folder);
            var mapperConfiguration = AutoMapperConfiguration.Instance;
        }

        public void Dispose()
        {
            // Pooled SQLite connections keep the file open; without clearing them, deleting the
            // folder can fail on the locked database file.
            SQLiteConnection.ClearAllPools();
            // A recursive delete also removes any journal files that SQLite left next to the
            // database.
            Directory.Delete(folder, true);
        }

        private string DbPath => Path.Combine(folder, "zenratec_win.sqlite");

        /// <summary>
        /// The three null collaborators are enough only for manager methods that do not use them.
        /// Passing false skips the migration, so a test can first see the unmigrated version.
        /// </summary>
        private static ISavedNASEntryManager NewManager(bool checkVersion = true)
        {
            var manager = new SavedNASEntryManager(new UnitOfWork(new DBContext(), Logger.Instance), null, null, null, Logger.Instance);
            if (checkVersion)
            {
                // Fails the test at once if the version check or migration reports failure, as the
                // Shell would meet it at start-up.
                Assert.True(manager.CheckDBVersion());
            }
            return manager;
        }

        /// <summary>
        /// The fixed values ("admin", "secret", port 8080, IsVPNEnabled 1) are what later
        /// assertions compare against. A null qid makes a local entry that belongs to no cloud
        /// account.
        /// </summary>
        private static NASEntryModel Nas(string name, string ip, long? qid = null)
        {
            var nas = new NASEntryModel { Name = name, IPAddress = ip, AssociatedQID = qid, IsVPNEnabled = 1 };
            nas.NASEntryProperties.UserName = "admin";
            nas.NASEntryProperties.Password = "secret";
            nas.NASEntryProperties.StaySignedIn = true;
            nas.NASEntryProperties.LANPort = 8080;
            return nas;
        }

        /// <summary>
        /// Opens a raw connection that bypasses EF and reads the file directly. The using block
        /// closes the connection before the value is returned.
        /// </summary>
        private long UserVersion()
        {
            using (var connection = new SQLiteConnection("Data Source=" + DbPath))
            {
                connection.Open();
                // SQLite keeps user_version as a 64-bit integer, so ExecuteScalar returns a boxed
                // long and the cast is exact.
                return (long)new SQLiteCommand("PRAGMA user_version", connection).ExecuteScalar();
            }
        }

        [Fact]
        public void CheckDBVersion_MigratesVersionZeroOnce()
        {
            // The bundled file ships at version 0; one CheckDBVersion call moves it to 1.
            Assert.Equal(0, UserVersion());
            Assert.True(NewManager(false).CheckDBVersion());
            Assert.Equal(1, UserVersion());
            // A second start finds version 1 and runs no ALTER again; the new column is usable.
            var manager = NewManager();
            var nas = Nas("NAS1", "10.0.0.1");
            nas.NASEntryProperties.Qtoken = "token";
            // A Qtoken that round-trips proves the column added by the migration exists.
            Assert.True(manager.SaveSelectedNASEntry(nas));
            Assert.Equal("token", manager.FetchSavedNASEntries().Single().NASEntryProperties.Qtoken);
        }

        [Fact]
        public void SaveSelectedNASEntry_ListsEntries_RefusesDuplicateNameAndIP()
        {
            var manager = NewManager();
            Assert.True(manager.SaveSelectedNASEntry(Nas("NAS1", "10.0.0.1")));
            var withoutSignIn = Nas("NAS2", "nas2.example.com");
            withoutSignIn.NASEntryProperties.StaySignedIn = false;
            Assert.True(manager.SaveSelectedNASEntry(withoutSignIn));
            // A duplicate gives null rather than false. "nas1" at the same IP matches "NAS1", so
            // the name comparison ignores case.
            Assert.Null(manager.SaveSelectedNASEntry(Nas("nas1", "10.0.0.1")));

            // The read goes through a fresh manager, and the list is sorted by name because the
            // fetch order is not asserted.
            var saved = NewManager().FetchSavedNASEntries().OrderBy(n => n.Name).ToList();
            Assert.Equal(new[] { "NAS1", "NAS2" }, saved.Select(n => n.Name));
            Assert.Equal("secret", saved[0].NASEntryProperties.Password);
            // NAS2 was saved with StaySignedIn false, so its password comes back as an empty
            // string, while NAS1 keeps "secret".
            Assert.Equal(string.Empty, saved[1].NASEntryProperties.Password);
            Assert.Equal(8080, saved[0].NASEntryProperties.LANPort);
            // The properties row is linked to its entry through AssociatedNAS, which equals the
            // entry's ID.
            Assert.Equal(saved[0].ID, saved[0].NASEntryProperties.AssociatedNAS);
            // The lookup by name and IP also ignores case, since "nas1" finds the entry saved as
            // "NAS1".
            Assert.Equal(saved[0].Name, manager.GetNASEntryForNameAndIPAddress("nas1", "10.0.0.1").Name);

            // A database that stays locked is retried ten times, then the cloud NAS list is empty.
            var locked = new LockedUnitOfWork();
            // The locked unit of work throws on every repository request, and the manager answers
            // with an empty list rather than passing the exception on.
            Assert.Empty(new SavedNASEntryManager(locked, null, null, null, Logger.Instance).GetAllNASProfilesForQID(new List<long> { 1 }));
            // 11 calls are the first attempt plus ten retries; a count above 30 would mean the
            // retry loop did not stop.
            Assert.Equal(11, locked.Calls);
        }

        /// <summary>Raises EF's command failure on every call (a locked database); after 30 calls another error, so no run hangs.</summary>
        private class LockedUnitOfWork : IUnitOfWork
        {
            /// <summary>
            /// Counts GetRepository calls; the field is public so the test can read it afterwards.
            /// </summary>
            public int Calls;

            public int Commit()
            {
                return 0;
            }

            public IRepository<TEntity> GetRepository<TEntity>() where TEntity : class
            {
                // Past 30 calls a different exception is thrown, so a retry loop that keys on the
                // lock error stops instead of looping forever.
                if (++Calls > 30)
                    throw new InvalidOperationException();
                // This is the EF exception type with the "database is locked" message, standing in
                // for what a locked SQLite file produces.
                throw new System.Data.Entity.Core.EntityCommandExecutionException("database is locked");
            }

            public void Dispose()
            {
            }
        }

        [Fact]
        public void UpdateLatencyForNAS_IsSeenByAnotherManager_AndOrdersRecentList()
        {
            var writer = NewManager();
            writer.SaveSelectedNASEntry(Nas("NAS1", "10.0.0.1"));
            writer.SaveSelectedNASEntry(Nas("NAS2", "10.0.0.2"));
            // A second manager has its own context, as each view model resolves its own.
            var reader = NewManager();
            var listed = reader.FetchSavedNASEntries();
            // Latency starts out null for a newly saved entry.
            Assert.All(listed, n => Assert.Null(n.Latency));

            var first = listed.Single(n => n.Name == "NAS1");
            var second = listed.Single(n => n.Name == "NAS2");
            first.Latency = 12.5m;
            first.LastConnected = 100;
            second.LastConnected = 200;
            // UpdateLatencyForNAS writes LastConnected as well as Latency; the second call changes
            // only LastConnected.
            Assert.True(writer.UpdateLatencyForNAS(first));
            Assert.True(writer.UpdateLatencyForNAS(second));

            // The reader has its own context and still sees the writer's change, so
            // FetchSavedNASEntries does not return stale cached values.
            Assert.Equal(12.5m, reader.FetchSavedNASEntries().Single(n => n.Name == "NAS1").Latency);
            // NAS2 (LastConnected 200) comes before NAS1 (100), so the recent list is ordered by
            // LastConnected, newest first.
            Assert.Equal(new[] { "NAS2", "NAS1" }, reader.GetRecentlyConnectedNASList().Select(n => n.Name));
        }

        [Fact]
        public void UpdateNASEntry_ChangesSignInOrPortsAndClearsLatency()
        {
            var manager = NewManager();
            manager.SaveSelectedNASEntry(Nas("NAS1", "10.0.0.1"));
            var nas = manager.FetchSavedNASEntries().Single();
            nas.Latency = 5;
            // A latency is stored first so the later Null check shows that the update cleared it.
            manager.UpdateLatencyForNAS(nas);

            nas.NASEntryProperties.UserName = "operator";
            nas.NASEntryProperties.Password = "new";
            nas.NASEntryProperties.Qtoken = "qt";
            // The Authentication update writes UserName, Password and Qtoken, and resets Latency
            // to null.
            Assert.True(manager.UpdateNASEntry(nas, UpdateNASEntryType.Authentication));
            var saved = NewManager().GetNASEntryFromId(nas.ID);
            Assert.Equal(new[] { "operator", "new", "qt" }, new[] { saved.NASEntryProperties.UserName, saved.NASEntryProperties.Password, saved.NASEntryProperties.Qtoken });
            Assert.Null(saved.Latency);

            nas.NASEntryProperties.SecureSignIn = true;
            nas.NASEntryProperties.DetectPortAutomatically = false;
            nas.NASEntryProperties.LANPortUser = 9000;
            // The ConnectionPorts update stores SecureSignIn and the user-set LAN port from the
            // same model.
            Assert.True(manager.UpdateNASEntry(nas, UpdateNASEntryType.ConnectionPorts));
            saved = NewManager().GetNASEntryFromId(nas.ID);
            Assert.True(saved.NASEntryProperties.SecureSignIn);
            Assert.Equal(9000, saved.NASEntryProperties.LANPortUser);
        }

        // Edit: NASSetup saves an edited entry with UpdateNASEntry(entry, country); no
        // location service answers here, so the location comes back empty.
        [Fact]
        public async System.Threading.Tasks.Task UpdateNASEntry_EditSavesChangedAddressAndRefusesADuplicate()
        {
            var restClient = new DRAVANIX.Client.Services.Implementation.RestClient(Logger.Instance);
            // This edit overload needs a NAS communications manager for the location lookup, so a
            // real one over a RestClient is passed instead of null.
            var manager = new SavedNASEntryManager(new UnitOfWork(new DBContext(), Logger.Instance), new DRAVANIX.Client.Services.Implementation.NASCommunicationsManager(restClient, Logger.Instance), null, null, Logger.Instance);
            Assert.True(manager.CheckDBVersion());
            manager.SaveSelectedNASEntry(Nas("NAS1", "10.0.0.1"));
            manager.SaveSelectedNASEntry(Nas("NAS2", "10.0.0.2"));
            var nas = manager.FetchSavedNASEntries().Single(n => n.Name == "NAS1");

            nas.IPAddress = "10.0.0.9";
            nas.NASEntryProperties.UserName = "operator";
            // The empty UserCountryModel supplies no country; the call still returns true once the
            // entry is saved.
            Assert.True(await manager.UpdateNASEntry(nas, new UserCountryModel()));
            var saved = NewManager().GetNASEntryFromId(nas.ID);
            Assert.Equal(new[] { "10.0.0.9", "operator" }, new[] { saved.IPAddress, saved.NASEntryProperties.UserName });
            // An edit made by the user sets IsUserOverriden to 1.
            Assert.Equal(1, saved.NASEntryProperties.IsUserOverriden);

            nas.Name = "nas2";
            nas.IPAddress = "10.0.0.2";
            Assert.Null(await manager.UpdateNASEntry(nas, new UserCountryModel()));
        }

        [Fact]
        public void RemoveNASDevice_RemovesEntryAndItsProperties()
        {
            var manager = NewManager();
            manager.SaveSelectedNASEntry(Nas("NAS1", "10.0.0.1"));
            manager.SaveSelectedNASEntry(Nas("NAS2", "10.0.0.2"));
            var selected = manager.FetchSavedNASEntries().Single(n => n.Name == "NAS1");

            // Removal takes the model fetched from the database, carrying its ID.
            Assert.True(manager.RemoveNASDevice(selected));

            Assert.Equal("NAS2", NewManager().FetchSavedNASEntries().Single().Name);
            Assert.Null(NewManager().GetNASEntryFromId(selected.ID));
            using (var context = new DBContext())
            {
                // Exactly one properties row is left, NAS2's, so removing an entry also deletes
                // its properties row.
                Assert.Equal(1, context.NASEntryProperties.Count());
            }
        }

        /// <summary>
        /// Returns the model as saved, including the database ID that later calls use as the
        /// account key.
        /// </summary>
        private static QIDModel SaveAccount(ISavedNASEntryManager manager, string cloudId)
        {
            return manager.SaveZENRATECCloudProfileToDB(new QIDModel { ZENRATECCloudID = cloudId, AccessToken = "a", RefreshToken = "r" });
        }

        [Fact]
        public void SaveAllImportedNAS_SecondImportUpdatesInsteadOfAdding()
        {
            var manager = NewManager();
            var account = SaveAccount(manager, "user@cloud");
            Assert.Equal("user@cloud", manager.GetAllLoggedInQIDs().Single().ZENRATECCloudID);
            // Signing in again with the same account refreshes the tokens of the saved row.
            Assert.Equal(account.ID, manager.SaveZENRATECCloudProfileToDB(new QIDModel { ZENRATECCloudID = "user@cloud", AccessToken = "a2" }).ID);

            // The same device saved earlier under another account keeps its own settings.
            var other = SaveAccount(manager, "other@cloud");
            Assert.NotNull(manager.SaveAllImportedNAS(new List<NASEntryModel> { Nas("Cloud1", "c1.example.com", other.ID) }));
            // Cloud1 now exists under both accounts. The device match includes the account, so
            // this adds a row for account rather than updating other's.
            Assert.NotNull(manager.SaveAllImportedNAS(new List<NASEntryModel> { Nas("Cloud1", "c1.example.com", account.ID), Nas("Cloud2", "c2.example.com", account.ID) }));
            var again = Nas("Cloud1", "c1.example.com", account.ID);
            again.IsVPNEnabled = 3;
            again.NASEntryProperties.LANPort = 9090;
            // A third import of Cloud1 through a fresh manager changes IsVPNEnabled to 3 and the
            // port to 9090.
            Assert.NotNull(NewManager().SaveAllImportedNAS(new List<NASEntryModel> { again }));

            var imported = NewManager().GetAllNASProfilesForQID(new List<long> { account.ID });
            // Two entries, not three, show that the third import updated the existing Cloud1 row.
            Assert.Equal(2, imported.Count);
            var cloud1 = imported.Single(n => n.Name == "Cloud1");
            Assert.Equal(3, cloud1.IsVPNEnabled);
            Assert.Equal(9090, cloud1.NASEntryProperties.LANPort);
            // The other account's copy of Cloud1 still has port 8080, so the update touched only
            // the row of the matching account.
            Assert.Equal(8080, NewManager().GetAllNASProfilesForQID(new List<long> { other.ID }).Single().NASEntryProperties.LANPort);
            Assert.Equal("a2", NewManager().GetAllLoggedInQIDs().Single(q => q.ID == account.ID).AccessToken);
        }

        [Fact]
        public async System.Threading.Tasks.Task SaveZENRATECCloudProfileToDB_TwoAccountsRefreshedTogetherBothKeepTheirTokens()
        {
            // SelectNAS refreshes every account at once, each saving on the one manager.
            var manager = NewManager();
            var accounts = new List<QIDModel> { SaveAccount(manager, "one@cloud"), SaveAccount(manager, "two@cloud") };
            // Twenty rounds give the overlapping saves more chances to collide.
            for (int round = 1; round <= 20; round++)
            {
                // A ConcurrentBag is used because results are added from several thread-pool
                // threads.
                var saved = new System.Collections.Concurrent.ConcurrentBag<QIDModel>();
                // Task.Run places each save on a thread-pool thread, so the saves on the one
                // shared manager can overlap.
                await accounts.ForEachAsync(4, qid => System.Threading.Tasks.Task.Run(() =>
                {
                    qid.AccessToken = qid.ZENRATECCloudID + "-a" + round;
                    qid.RefreshToken = qid.ZENRATECCloudID + "-r" + round;
                    saved.Add(manager.SaveZENRATECCloudProfileToDB(qid));
                }));
                // A null result would mean a save failed while another was running.
                Assert.DoesNotContain(null, saved);
            }

            var stored = NewManager().GetAllLoggedInQIDs();
            // Both accounts hold their round-20 tokens, so neither concurrent save overwrote the
            // other's row.
            Assert.Equal("one@cloud-r20", stored.Single(q => q.ZENRATECCloudID == "one@cloud").RefreshToken);
            Assert.Equal("two@cloud-a20", stored.Single(q => q.ZENRATECCloudID == "two@cloud").AccessToken);
        }

        [Fact]
        public void RemoveQIDAndAssociatedNAS_RemovesAccountAndOnlyItsNAS()
        {
            var manager = NewManager();
            var account = SaveAccount(manager, "one@cloud");
            var other = SaveAccount(manager, "two@cloud");
            manager.SaveAllImportedNAS(new List<NASEntryModel> { Nas("Cloud1", "c1.example.com", account.ID), Nas("Cloud2", "c2.example.com", other.ID) });
            // The local entry has no account and must survive removal of the cloud account.
            manager.SaveSelectedNASEntry(Nas("Local", "10.0.0.1"));

            // The removal runs through a separate manager, and the results are checked through
            // another new one.
            Assert.True(NewManager().RemoveQIDAndAssociatedNAS(account.ID));

            var fresh = NewManager();
            Assert.Equal("two@cloud", fresh.GetAllLoggedInQIDs().Single().ZENRATECCloudID);
            Assert.Empty(fresh.GetAllNASProfilesForQID(new List<long> { account.ID }));
            Assert.Single(fresh.GetAllNASProfilesForQID(new List<long> { other.ID }));
            // The local entry (AssociatedQID null) is still there after the account and its NAS
            // were removed.
            Assert.Equal("Local", fresh.FetchSavedNASEntries().Single(n => n.AssociatedQID == null).Name);
        }

        [Fact]
        public void GetFilteredConnectionLogs_FiltersByTypeNameDateAndLive()
        {
            var manager = NewManager();
            long now = DateTime.Now.Ticks;
            // Each add asserts success, and all entries use NASID 1 so the unique-name map can be
            // checked at the end.
            Action<long, string, long, bool> add = (type, name, created, live) => Assert.True(manager.AddEntryToConnectionLog(
                new ConnectionLogModel { NASID = 1, NASName = name, Type = type, CreatedDate = created, IsLive = live, Description = name }));
            add(1, "NAS1", now, false);
            add(2, "O'Neil", now, false);
            add(2, "NAS1", now, true);
            // Three days old, so it falls outside the one-day period used by the filter below.
            add(1, "NAS1", DateTime.Now.AddDays(-3).Ticks, false);
            // An entry without a NAS is not written.
            Assert.True(manager.AddEntryToConnectionLog(new ConnectionLogModel { NASID = 0, NASName = "none", CreatedDate = now }));

            // A Logtype of 0 selects every type; both "All" and null as the name select every NAS.
            Func<int, string, bool, List<ConnectionLogModel>> filter = (type, name, excludeLive) => NewManager().GetFilteredConnectionLogs(
                new ConnectionLogFilter { Logtype = type, NasEntryName = name, TimePeriod = TimeSpan.FromDays(1), ExcludeLiveLogs = excludeLive });
            // Three entries fall within one day: the two from NAS1 and the one from O'Neil; the
            // old entry and the NASID 0 entry are not counted.
            Assert.Equal(3, filter(0, "All", false).Count);
            // Type 2 with NAS1 leaves only the live entry.
            Assert.Equal(new[] { true }, filter(2, "NAS1", false).Select(l => l.IsLive));
            // A name containing an apostrophe is matched as a plain value.
            Assert.Equal("O'Neil", filter(0, "O'Neil", false).Single().NASName);
            // Excluding live logs removes the one live entry from the three, which leaves two.
            Assert.Equal(2, filter(0, null, true).Count);
            // The map is keyed by NASID; for NASID 1 it holds each name once, although NAS1 has
            // three entries.
            Assert.Equal(new[] { "NAS1", "O'Neil" }, NewManager().GetUniqueConnectionLogEntriesWithNASID()[1].OrderBy(n => n));
        }

        [Fact]
        public void SaveSpeedGraphLog_AveragesSamplesIntoOneQuadrant()
        {
            var manager = NewManager();
            Assert.True(manager.SaveSpeedGraphLog(new SpeedLogModel { NasName = "NAS1", RxAvgSpeed = 10, TxAvgSpeed = 4, TimeStamp = DateTime.Now.Ticks }));
            // The second sample is saved through a new manager, yet it joins the quadrant that the
            // first sample created.
            Assert.True(NewManager().SaveSpeedGraphLog(new SpeedLogModel { NasName = "NAS1", RxAvgSpeed = 16, TxAvgSpeed = 2, TimeStamp = DateTime.Now.Ticks }));

            var reader = NewManager();
            var quadrant = reader.GetAllQuadrantLog().Single();
            // The quadrant averages the samples: Rx (10+16)/2 = 13 and Tx (4+2)/2 = 3. NasCount
            // counts the two samples.
            Assert.Equal(new decimal?[] { 13, 3 }, new[] { quadrant.RxAvgSpeed, quadrant.TxAvgSpeed });
            Assert.Equal(2, quadrant.NasCount);
            var samples = reader.GetAllSpeedGraphLog();
            Assert.Equal(new decimal?[] { 10, 16 }, samples.Select(s => s.RxAvgSpeed));
            // Every raw sample keeps a reference to the single quadrant it was averaged into.
            Assert.All(samples, s => Assert.Equal(quadrant.Id, s.QuadrantLogId));
        }
    }
}
