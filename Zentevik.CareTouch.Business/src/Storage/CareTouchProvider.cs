/*
 * Keeps the app's local state in one SQLite file: settings, events, chat messages, conversations,
 * users, logs, patient physio settings and ringtone records. Every data access wraps the single
 * open connection and shared lock in a LockedSqliteConnection, runs its statements on one reused
 * command through Prepare, and binds values as @p0, @p1 and so on. Writes that must land together
 * take a single transaction and commit before the wrapper is disposed. Typed settings are written
 * as invariant text by WriteSetting and parsed back by each getter, which falls back to a default
 * when the row is missing or unreadable. ApplicationSettingsExtensions applies the same fallback
 * to the batches that GetAppStringSettings reads.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using CareEvent.EventCommunication.Model;
using Microsoft.Data.Sqlite;
using Newtonsoft.Json;
using Zentevik.CareTouch.InfoObjects;
using Zentevik.iX.DependencyInjection;
using Zentevik.Platform;

namespace Zentevik.CareTouch.Business
{
    /// <summary>
    /// The app's local SQLite store. One connection stays open; every access holds the shared lock
    /// through a LockedSqliteConnection, and the tables are created on first use. Model objects
    /// are kept as their own XML or as JSON, with the columns that queries and local state need.
    /// </summary>
    public partial class CareTouchProvider : IComponentResolvable, IDisposable
    {
        /// <summary>
        /// Lazy&lt;T&gt; built from a factory creates its value once even under concurrent first
        /// reads, so callers share one provider from the component resolver. Its constructor opens
        /// DatabasePath as it stands at that moment.
        /// </summary>
        private static readonly Lazy<CareTouchProvider> _lazy = new Lazy<CareTouchProvider>(() => ComponentResolver.Resolve<CareTouchProvider>());
        public static CareTouchProvider Instance => _lazy.Value;

        /// <summary>
        /// The database file of the app; a host may set another path before Instance is first used.
        /// </summary>
        public static string DatabasePath { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CareTouch", "CareTouch.db3");

        /// <summary>
        /// Every statement uses IF NOT EXISTS, so running the schema on each start leaves existing
        /// tables and rows untouched. The primary keys are what let the INSERT OR REPLACE writes
        /// below act as upserts: a second write with the same key replaces the row instead of
        /// failing.
        /// </summary>
        private const string Schema =
            "CREATE TABLE IF NOT EXISTS Settings (Name TEXT PRIMARY KEY, Value TEXT NOT NULL);" +
            "CREATE TABLE IF NOT EXISTS Events (EventId TEXT PRIMARY KEY, Kind INTEGER NOT NULL, Location TEXT NOT NULL, Institution TEXT NOT NULL, SequenceId INTEGER NOT NULL, " +
            "IsCurrent INTEGER NOT NULL, IsRead INTEGER NOT NULL, IsDeleted INTEGER NOT NULL, IsReviewOnly INTEGER NOT NULL, IsComplete INTEGER NOT NULL, Xml TEXT NOT NULL);" +
            "CREATE TABLE IF NOT EXISTS ChatMessages (Id TEXT PRIMARY KEY, ConversationId TEXT NOT NULL, SequenceId INTEGER NOT NULL, SenderId TEXT NOT NULL, Status INTEGER NOT NULL, " +
            "ContentType INTEGER NOT NULL, AttachedProviderNoteId TEXT NOT NULL, DateTime INTEGER NOT NULL, Xml TEXT NOT NULL);" +
            "CREATE TABLE IF NOT EXISTS Conversations (ConversationId TEXT PRIMARY KEY, UserIds TEXT NOT NULL, IsTemporary INTEGER NOT NULL, StatusTimes TEXT NOT NULL DEFAULT '{}');" +
            "CREATE TABLE IF NOT EXISTS Users (Id TEXT PRIMARY KEY, Json TEXT NOT NULL);" +
            "CREATE TABLE IF NOT EXISTS Logs (Id TEXT PRIMARY KEY, CreateTime INTEGER NOT NULL, Severity INTEGER NOT NULL, LogType INTEGER NOT NULL, Log TEXT NOT NULL);" +
            "CREATE TABLE IF NOT EXISTS PatientPhysioSettings (Key TEXT PRIMARY KEY, UpdateTime INTEGER NOT NULL, Json TEXT NOT NULL);" +
            "CREATE TABLE IF NOT EXISTS Ringtones (Id TEXT PRIMARY KEY, Name TEXT NOT NULL, IsFactory INTEGER NOT NULL);";

        // Names of the values the store keeps for itself in Settings, beside the ApplicationSettingType ones.
        private const string SequenceIdKey = "SequenceId";
        /// <summary>
        /// These sync points are kept apart from the MAX(SequenceId) of the stored rows.
        /// ClearSettingsForNewUser deletes these two keys and EventSyncKey, but not SequenceIdKey.
        /// </summary>
        private const string LastEventSequenceIdKey = "LastEventSequenceId";
        private const string LastMessageSequenceIdKey = "LastMessageSequenceId";
        private const string EventSyncKey = "EventSyncScheduled";
        private const string PatientMonitoringHostKey = "PatientMonitoringHost";
        private const string PatientMonitoringPortKey = "PatientMonitoringPort";

        /// <summary>
        /// Opened in the constructor and held until Dispose; every access in this class goes
        /// through this one connection.
        /// </summary>
        private readonly SqliteConnection _connection;
        /// <summary>
        /// The one lock object that Lock hands to each LockedSqliteConnection of this provider.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Raised after stored events change; AffectedItems is null when any event may have changed.
        /// </summary>
        public event EventHandler<DatabaseDataChangedArgs> DatabaseDataChanged;

        /// <summary>
        /// Reads the static DatabasePath at construction time, so changing it later does not move a
        /// provider that is already open.
        /// </summary>
        public CareTouchProvider() : this(DatabasePath)
        {
        }

        public CareTouchProvider(string databasePath)
        {
            // GetFullPath comes first so that a bare file name still yields a directory to create.
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(databasePath)));
            _connection = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = databasePath }.ToString());
            _connection.Open();
            // The schema runs in one transaction that is committed before the constructor returns,
            // so the tables exist before any other method can use the connection.
            using (var db = Lock(true))
            using (var cmd = db.CreateCommand())
            {
                Execute(cmd, Schema);
                db.Commit();
            }
        }

        public void Dispose()
        {
            _connection.Dispose();
        }

        #region Settings

        /// <summary>
        /// A setting that was never stored gives an empty string rather than null, matching
        /// GetAppStringSettings.
        /// </summary>
        public string GetAppStringSetting(ApplicationSettingType setting)
        {
            return GetSetting(setting.ToString()) ?? string.Empty;
        }

        /// <summary>
        /// Holds every asked setting; one never stored reads as an empty string.
        /// </summary>
        public Dictionary<ApplicationSettingType, string> GetAppStringSettings(params ApplicationSettingType[] settings)
        {
            var values = new Dictionary<ApplicationSettingType, string>();
            // One lock hold and one command serve the whole batch. A setting listed twice just
            // overwrites its own key, and an empty array gives an empty dictionary.
            using (var db = Lock())
            using (var cmd = db.CreateCommand())
            {
                foreach (var setting in settings)
                {
                    values[setting] = ReadSetting(cmd, setting.ToString()) ?? string.Empty;
                }
            }
            return values;
        }

        public void StoreAppSetting(ApplicationSettingType setting, object value)
        {
            StoreSetting(setting.ToString(), value);
        }

        public void StoreAppSettings(IDictionary<ApplicationSettingType, object> settings)
        {
            // All values are written in one transaction that is committed only after the last one.
            using (var db = Lock(true))
            using (var cmd = db.CreateCommand())
            {
                foreach (var setting in settings)
                {
                    WriteSetting(cmd, setting.Key.ToString(), setting.Value);
                }
                db.Commit();
            }
        }

        public ConnectionInfo GetConnectionInfo()
        {
            // FromJson gives null when nothing is stored, so a fresh ConnectionInfo takes the
            // place of a missing setting.
            return FromJson<ConnectionInfo>(GetSetting("ConnectionInfo")) ?? new ConnectionInfo();
        }

        public void StoreConnectionInfo(ConnectionInfo connectionInfo)
        {
            StoreSetting("ConnectionInfo", JsonConvert.SerializeObject(connectionInfo));
        }

        public UserCredentials GetUserCredentials()
        {
            return FromJson<UserCredentials>(GetSetting("UserCredentials")) ?? new UserCredentials();
        }

        public Task StoreUserCredentialsAsync(UserCredentials credentials)
        {
            // Stores synchronously under the lock and returns an already completed task.
            StoreSetting("UserCredentials", JsonConvert.SerializeObject(credentials));
            return Task.CompletedTask;
        }

        public EventSettingsResponse GetServerSettings()
        {
            var xml = GetSetting("ServerSettings");
            // Only a missing row gives a default object; any stored text goes through FromXml.
            return xml == null ? new EventSettingsResponse() : FromXml<EventSettingsResponse>(xml);
        }

        public void StoreServerSettings(EventSettingsResponse settings)
        {
            StoreSetting("ServerSettings", ToXml(settings));
        }

        public double GetServerInterfaceVersion()
        {
            // Parsed with the invariant culture to match WriteSetting, so 2.5 round-trips as "2.5"
            // whatever the device culture. Missing or unparsable text gives 0.
            return double.TryParse(GetSetting("ServerInterfaceVersion"), NumberStyles.Float, CultureInfo.InvariantCulture, out var version) ? version : 0;
        }

        public void StoreServerInterfaceVersion(double version)
        {
            StoreSetting("ServerInterfaceVersion", version);
        }

        public double GetMobilityServerInterfaceVersion()
        {
            // Same invariant parse as the server version; a missing row gives 0.
            return double.TryParse(GetSetting("MobilityServerInterfaceVersion"), NumberStyles.Float, CultureInfo.InvariantCulture, out var version) ? version : 0;
        }

        public void StoreMobilityServerInterfaceVersion(double version)
        {
            StoreSetting("MobilityServerInterfaceVersion", version);
        }

        public void StorePatientMonitoringHost(string hostname)
        {
            StoreSetting(PatientMonitoringHostKey, hostname);
        }

        public void StorePatientMonitoringPort(int port)
        {
            StoreSetting(PatientMonitoringPortKey, port);
        }

        public void StorePatientMonitoringConnection(string hostname, int port)
        {
            // Writes host and port in one transaction and commits them together, unlike the two
            // single-setting methods above.
            using (var db = Lock(true))
            using (var cmd = db.CreateCommand())
            {
                WriteSetting(cmd, PatientMonitoringHostKey, hostname);
                WriteSetting(cmd, PatientMonitoringPortKey, port);
                db.Commit();
            }
        }

        /// <summary>
        /// The user-set patient monitoring server; an empty host and int.MinValue mean none is set.
        /// </summary>
        public void GetPatientMonitoringEndpoint(out string hostname, out int port)
        {
            // A host stored as null comes back empty, because WriteSetting turns null into an
            // empty string.
            hostname = GetSetting(PatientMonitoringHostKey) ?? string.Empty;
            // A missing or non-numeric port gives int.MinValue; a stored "8443" parses to 8443.
            port = int.TryParse(GetSetting(PatientMonitoringPortKey), NumberStyles.Integer, CultureInfo.InvariantCulture, out var storedPort) ? storedPort : int.MinValue;
        }

        public ConnectionInfo GetPatientMonitoringConnectionInfo()
        {
            GetPatientMonitoringEndpoint(out var hostname, out var port);
            // Only the host decides the type: an empty host gives ConnectionInfoType.None even
            // when a port is stored. The port is passed through unchanged, int.MinValue included.
            return new ConnectionInfo
            {
                ConnectionType = string.IsNullOrEmpty(hostname) ? ConnectionInfoType.None : ConnectionInfoType.UserDefinedPhilCloud,
                Hostname = hostname,
                Port = port
            };
        }

        public BedSectorDisplayType GetAssignmentsViewType()
        {
            // Enum.TryParse reads back the enum name that WriteSetting stored. A missing row makes
            // the parse fail, which gives Basic.
            return Enum.TryParse(GetSetting("AssignmentsViewType"), out BedSectorDisplayType viewType) ? viewType : BedSectorDisplayType.Basic;
        }

        public void StoreAssignmentsViewType(BedSectorDisplayType viewType)
        {
            StoreSetting("AssignmentsViewType", viewType);
        }

        public EventSortType GetHistorySortOrder()
        {
            // A missing or unknown name gives TimeDescending; the current-screen order below
            // follows the same rule.
            return Enum.TryParse(GetSetting("HistorySortOrder"), out EventSortType sortOrder) ? sortOrder : EventSortType.TimeDescending;
        }

        public void StoreHistorySortOrder(EventSortType sortOrder)
        {
            StoreSetting("HistorySortOrder", sortOrder);
        }

        public EventSortType GetCurrentScreenSortOrder()
        {
            return Enum.TryParse(GetSetting("CurrentScreenSortOrder"), out EventSortType sortOrder) ? sortOrder : EventSortType.TimeDescending;
        }

        public void StoreCurrentScreenSortOrder(EventSortType sortOrder)
        {
            StoreSetting("CurrentScreenSortOrder", sortOrder);
        }

        /// <summary>
        /// Version 1 is the audio a server has before any custom ringtones.
        /// </summary>
        public int GetLastAudioVersion()
        {
            // A missing or unparsable row reads as the base version 1.
            return int.TryParse(GetSetting("LastAudioVersion"), NumberStyles.Integer, CultureInfo.InvariantCulture, out var version) ? version : 1;
        }

        public void StoreLastAudioVersion(int version)
        {
            StoreSetting("LastAudioVersion", version);
        }

        public bool GetIsEulaAccepted()
        {
            // Only the row's presence counts, not its value. Once SetEulaAccepted has run, this
            // reads true, and nothing in this class removes the row.
            return GetSetting("EulaAccepted") != null;
        }

        public void SetEulaAccepted()
        {
            StoreSetting("EulaAccepted", true);
        }

        public bool GetIsPermissionRequestCompleted()
        {
            // Same presence check as the EULA flag.
            return GetSetting("PermissionRequestCompleted") != null;
        }

        public void SetPermissionRequestCompleted()
        {
            StoreSetting("PermissionRequestCompleted", true);
        }

        #endregion

        #region Sequence ids

        /// <summary>
        /// The highest sequence id of the stored events, counting their status updates; -1 when none.
        /// </summary>
        public long GetLastEventSequenceId()
        {
            // IFNULL turns the NULL that MAX gives on an empty table into -1. The cast to long
            // relies on SQLite integers arriving as Int64.
            return (long)Scalar("SELECT IFNULL(MAX(SequenceId), -1) FROM Events");
        }

        public long GetLastChatMessageSequenceId()
        {
            // Same rule for chat messages: an empty table gives -1.
            return (long)Scalar("SELECT IFNULL(MAX(SequenceId), -1) FROM ChatMessages");
        }

        /// <summary>
        /// The point to sync events from after a reconnect; -1 when none is recorded.
        /// </summary>
        public long GetStoredLastEventSequenceId()
        {
            // A missing row makes TryParse fail, which gives -1. Stored values are the plain
            // integers written by StoreLastEventSequenceId.
            return long.TryParse(GetSetting(LastEventSequenceIdKey), out var sequenceId) ? sequenceId : -1;
        }

        public void StoreLastEventSequenceId(long sequenceId)
        {
            StoreSetting(LastEventSequenceIdKey, sequenceId);
        }

        public long GetStoredLastMessageSequenceId()
        {
            return long.TryParse(GetSetting(LastMessageSequenceIdKey), out var sequenceId) ? sequenceId : -1;
        }

        public void StoreLastMessageSequenceId(long sequenceId)
        {
            StoreSetting(LastMessageSequenceIdKey, sequenceId);
        }

        public bool IsEventSyncScheduled()
        {
            // Only a stored "True", in any case, counts; a missing row or any other value reads as
            // not scheduled.
            return bool.TryParse(GetSetting(EventSyncKey), out var isScheduled) && isScheduled;
        }

        public void EnableEventSync(bool isEnabled)
        {
            StoreSetting(EventSyncKey, isEnabled);
        }

        /// <summary>
        /// The highest sequence id handed out or stored, 0 when there is none.
        /// </summary>
        public long GetCurrentSequenceId()
        {
            // Read only. Unlike GetNextSequenceId, this reserves nothing, so the value is not held
            // for the caller.
            using (var db = Lock())
            using (var cmd = db.CreateCommand())
            {
                return CurrentSequenceId(cmd);
            }
        }

        /// <summary>
        /// A local sequence id above every one handed out or stored.
        /// </summary>
        public long GetNextSequenceId()
        {
            using (var db = Lock(true))
            using (var cmd = db.CreateCommand())
            {
                // The read of the current maximum and the write of the new counter happen in one
                // transaction under one lock hold, so no other access runs between them. Example:
                // stored counter 7, highest event 12 and highest chat message 3 give a current
                // value of 12, so 13 is returned and stored.
                var sequenceId = CurrentSequenceId(cmd) + 1;
                WriteSetting(cmd, SequenceIdKey, sequenceId);
                db.Commit();
                return sequenceId;
            }
        }

        private static long CurrentSequenceId(SqliteCommand cmd)
        {
            // SQLite's MAX with several arguments picks the largest. Each part falls back to 0, so
            // an empty store with no counter gives 0. The counter is cast to INTEGER because
            // Settings keeps every value as text.
            return (long)Scalar(cmd, "SELECT MAX(IFNULL((SELECT CAST(Value AS INTEGER) FROM Settings WHERE Name = @p0), 0), " +
                "IFNULL((SELECT MAX(SequenceId) FROM Events), 0), IFNULL((SELECT MAX(SequenceId) FROM ChatMessages), 0))", SequenceIdKey);
        }

        /// <summary>
        /// Drops the events, chats and sync points of the previous user or server state.
        /// </summary>
        public void ClearSettingsForNewUser()
        {
            using (var db = Lock(true))
            using (var cmd = db.CreateCommand())
            {
                // All three tables and the three sync keys are cleared in one transaction. Users,
                // Logs, physio settings, ringtones, the SequenceId counter and all other settings
                // stay, so local sequence ids keep rising past those handed out before.
                Execute(cmd, "DELETE FROM Events; DELETE FROM ChatMessages; DELETE FROM Conversations; DELETE FROM Settings WHERE Name IN (@p0, @p1, @p2)",
                    LastEventSequenceIdKey, LastMessageSequenceIdKey, EventSyncKey);
                db.Commit();
            }
            // Raised after the using block closes, with null affected items because every event
            // was removed.
            RaiseDataChanged(DatabaseUpdateTypes.Delete, null);
        }

        #endregion

        #region Users, logs, physio settings and ringtones

        public void StoreUsers(IEnumerable<EventUser> users)
        {
            using (var db = Lock(true))
            using (var cmd = db.CreateCommand())
            {
                // All users are written in one transaction. An id that appears twice keeps the
                // JSON of its last occurrence.
                WriteUsers(cmd, users);
                db.Commit();
            }
        }

        public void DeleteAllUsers()
        {
            Execute("DELETE FROM Users");
        }

        /// <summary>
        /// The stored users among the given ids; unknown ids are left out.
        /// </summary>
        public Dictionary<Guid, EventUser> GetSelectedUsers(IEnumerable<Guid> userIds)
        {
            using (var db = Lock())
            using (var cmd = db.CreateCommand())
            {
                // One lock hold covers the whole lookup, while ReadUsers runs one query per id.
                return ReadUsers(cmd, userIds);
            }
        }

        public void StoreLog(EventLog log)
        {
            // CreateTime is stored as raw DateTime ticks, without its DateTimeKind. A null Log
            // text is stored as empty to satisfy NOT NULL.
            Execute("INSERT OR REPLACE INTO Logs (Id, CreateTime, Severity, LogType, Log) VALUES (@p0, @p1, @p2, @p3, @p4)",
                log.Id, log.CreateTime.Ticks, (int)log.Severity, (int)log.LogType, log.Log ?? string.Empty);
        }

        /// <summary>
        /// The stored logs created at or after the given time, oldest first.
        /// </summary>
        public EventLogList GetLogs(DateTime createdSince)
        {
            var logs = new EventLogList();
            using (var db = Lock())
            using (var cmd = db.CreateCommand())
            using (var reader = Query(cmd, "SELECT Id, CreateTime, Severity, LogType, Log FROM Logs WHERE CreateTime >= @p0 ORDER BY CreateTime", createdSince.Ticks))
            {
                while (reader.Read())
                {
                    // EventLog takes the log text in its constructor; the other fields come from
                    // the columns in SELECT order.
                    logs.Add(new EventLog(reader.GetString(4))
                    {
                        Id = Guid.Parse(reader.GetString(0)),
                        CreateTime = new DateTime(reader.GetInt64(1)),
                        Severity = (EventLogSeverities)reader.GetInt32(2),
                        LogType = (EventLogTypes)reader.GetInt32(3)
                    });
                }
            }
            return logs;
        }

        public void DeleteLog(Guid logId)
        {
            Execute("DELETE FROM Logs WHERE Id = @p0", logId);
        }

        public List<PatientPhysioDataSettings> GetPatientPhysioSettings()
        {
            var settings = new List<PatientPhysioDataSettings>();
            using (var db = Lock())
            using (var cmd = db.CreateCommand())
            using (var reader = Query(cmd, "SELECT Json FROM PatientPhysioSettings"))
            {
                while (reader.Read())
                {
                    // Each row's JSON is deserialized as stored; the Key and UpdateTime columns
                    // are not read back here.
                    settings.Add(JsonConvert.DeserializeObject<PatientPhysioDataSettings>(reader.GetString(0)));
                }
            }
            return settings;
        }

        public void StorePatientPhysioSetting(PatientPhysioDataSettings setting)
        {
            // UpdateTime is kept as UTC ticks so that offsets compare correctly: 10:00 at +02:00
            // and 08:00 UTC store the same value. The key column makes a repeat store replace the
            // earlier row.
            Execute("INSERT OR REPLACE INTO PatientPhysioSettings (Key, UpdateTime, Json) VALUES (@p0, @p1, @p2)",
                setting.UniqueSettingsKey, setting.UpdateTime.UtcTicks, JsonConvert.SerializeObject(setting));
        }

        public void DeletePatientPhysioSetting(string uniqueSettingsKey)
        {
            Execute("DELETE FROM PatientPhysioSettings WHERE Key = @p0", uniqueSettingsKey);
        }

        /// <summary>
        /// Deletes the patient physio settings last updated before the given time.
        /// </summary>
        public void DeletePatientPhysioSettingsUpdatedBefore(DateTimeOffset time)
        {
            // Uses UtcTicks like StorePatientPhysioSetting, so the cut-off compares instants
            // regardless of offset. A row updated exactly at the given time is kept.
            Execute("DELETE FROM PatientPhysioSettings WHERE UpdateTime < @p0", time.UtcTicks);
        }

        public EventRingtone GetRingtone(Guid ringtoneId)
        {
            // FirstOrDefault gives null when no ringtone has that id.
            return ReadRingtones("Id = @p0", ringtoneId).Values.FirstOrDefault();
        }

        public GuidToEventRingtoneDictionary GetAllCustomRingtones()
        {
            // The false value is bound as a parameter and matched against the stored IsFactory
            // flag, so factory ringtones are left out.
            return ReadRingtones("IsFactory = @p0", false);
        }

        /// <summary>
        /// Keeps the ringtone's name and kind; its audio lives in a file named by its id.
        /// </summary>
        public void StoreRingtone(EventRingtone ringtone)
        {
            // A repeat store with the same id replaces the name and flag. A null name is kept as
            // empty text.
            Execute("INSERT OR REPLACE INTO Ringtones (Id, Name, IsFactory) VALUES (@p0, @p1, @p2)", ringtone.Id, ringtone.Name ?? string.Empty, ringtone.IsFactory);
        }

        public void DeleteRingtone(Guid ringtoneId)
        {
            Execute("DELETE FROM Ringtones WHERE Id = @p0", ringtoneId);
        }

        public void DeleteAllCustomRingtones()
        {
            Execute("DELETE FROM Ringtones WHERE IsFactory = @p0", false);
        }

        private GuidToEventRingtoneDictionary ReadRingtones(string where, params object[] values)
        {
            var ringtones = new GuidToEventRingtoneDictionary();
            using (var db = Lock())
            using (var cmd = db.CreateCommand())
            using (var reader = Query(cmd, "SELECT Id, Name, IsFactory FROM Ringtones WHERE " + where, values))
            {
                while (reader.Read())
                {
                    var id = Guid.Parse(reader.GetString(0));
                    // Rows are keyed by their parsed id, and GetBoolean reads back the flag that
                    // StoreRingtone wrote from a bool.
                    ringtones[id] = new EventRingtone(id, reader.GetString(1)) { IsFactory = reader.GetBoolean(2) };
                }
            }
            return ringtones;
        }

        /// <summary>
        /// Runs on the caller's command and transaction; it neither locks nor commits, so
        /// StoreUsers does both.
        /// </summary>
        private static void WriteUsers(SqliteCommand cmd, IEnumerable<EventUser> users)
        {
            foreach (var user in users)
            {
                Execute(cmd, "INSERT OR REPLACE INTO Users (Id, Json) VALUES (@p0, @p1)", user.Id, JsonConvert.SerializeObject(user));
            }
        }

        private static Dictionary<Guid, EventUser> ReadUsers(SqliteCommand cmd, IEnumerable<Guid> userIds)
        {
            var users = new Dictionary<Guid, EventUser>();
            foreach (var userId in userIds)
            {
                // The as string cast gives null both when no row matches and when the value is not
                // text, so unknown ids are skipped. A duplicated id is looked up twice and kept
                // once.
                var json = Scalar(cmd, "SELECT Json FROM Users WHERE Id = @p0", userId) as string;
                if (json != null)
                {
                    users[userId] = JsonConvert.DeserializeObject<EventUser>(json);
                }
            }
            return users;
        }

        #endregion

        #region Helpers

        private LockedSqliteConnection Lock(bool singleTransaction = false)
        {
            // Each call hands out a new wrapper over the same connection and lock. Every caller
            // here that passes true calls Commit before disposing the wrapper.
            return new LockedSqliteConnection(_connection, _lock, singleTransaction);
        }

        private void RaiseDataChanged(DatabaseUpdateTypes updateType, GuidList affectedEvents)
        {
            // Every change notice names the Events table, whatever the caller changed.
            DatabaseDataChanged?.Invoke(this, new DatabaseDataChangedArgs(DatabaseTables.Events, updateType, affectedEvents));
        }

        private string GetSetting(string name)
        {
            // Takes the lock for this one read only, so two GetSetting calls in a row are two
            // separate lock holds.
            using (var db = Lock())
            using (var cmd = db.CreateCommand())
            {
                return ReadSetting(cmd, name);
            }
        }

        private void StoreSetting(string name, object value)
        {
            // Writes without a transaction; the single INSERT OR REPLACE replaces the row in one
            // statement.
            using (var db = Lock())
            using (var cmd = db.CreateCommand())
            {
                WriteSetting(cmd, name, value);
            }
        }

        private static string ReadSetting(SqliteCommand cmd, string name)
        {
            // ExecuteScalar gives null when no row matches. The as string cast keeps that null, so
            // callers can tell a missing setting from one stored as empty.
            return Scalar(cmd, "SELECT Value FROM Settings WHERE Name = @p0", name) as string;
        }

        /// <summary>
        /// Values are kept as invariant text: enums by name, booleans as True/False.
        /// </summary>
        private static void WriteSetting(SqliteCommand cmd, string name, object value)
        {
            // A null value becomes an empty string, which keeps the NOT NULL Value column filled.
            // A double 1.5 is stored as "1.5" whatever the device culture.
            Execute(cmd, "INSERT OR REPLACE INTO Settings (Name, Value) VALUES (@p0, @p1)", name, Convert.ToString(value, CultureInfo.InvariantCulture));
        }

        private void Execute(string sql, params object[] values)
        {
            // Locks, runs one statement on a fresh command and releases the lock, without a
            // transaction; Scalar below works the same way.
            using (var db = Lock())
            using (var cmd = db.CreateCommand())
            {
                Execute(cmd, sql, values);
            }
        }

        private object Scalar(string sql, params object[] values)
        {
            using (var db = Lock())
            using (var cmd = db.CreateCommand())
            {
                return Scalar(cmd, sql, values);
            }
        }

        // The command is reused for the next statement, so each run clears its parameters.
        private static int Execute(SqliteCommand cmd, string sql, params object[] values)
        {
            return Prepare(cmd, sql, values).ExecuteNonQuery(true);
        }

        private static object Scalar(SqliteCommand cmd, string sql, params object[] values)
        {
            return Prepare(cmd, sql, values).ExecuteScalar(true);
        }

        private static SqliteDataReader Query(SqliteCommand cmd, string sql, params object[] values)
        {
            // The reader comes back still open. Callers dispose it inside the same using chain,
            // before the command and the wrapper are disposed.
            return Prepare(cmd, sql, values).ExecuteReader(true);
        }

        /// <summary>
        /// Binds the values as @p0, @p1, ...; Guids are kept as their text.
        /// </summary>
        private static SqliteCommand Prepare(SqliteCommand cmd, string sql, object[] values)
        {
            cmd.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
            {
                // Example: the values (id, 5, null) bind @p0 to the Guid's text, @p1 to 5 and @p2
                // to DBNull.Value, the ADO.NET form of SQL NULL. Guids go in as text so they
                // compare with the TEXT ids that Guid.Parse reads back.
                cmd.Parameters.AddWithValue("@p" + i, values[i] is Guid guid ? guid.ToString() : values[i] ?? DBNull.Value);
            }
            return cmd;
        }

        private static string ToXml(IXmlConvertible item)
        {
            var text = new StringBuilder();
            // The writer is disposed before the builder is read so its buffered output is flushed.
            // The XML declaration is left out so only the element text is stored.
            using (var writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                item.ToXml(writer);
            }
            return text.ToString();
        }

        private static T FromXml<T>(string xml) where T : IXmlConvertible, new()
        {
            var item = new T();
            // Whitespace nodes are skipped, so the item's own FromXml sees only content. The item
            // starts as new T() and is filled in place.
            using (var reader = XmlReader.Create(new StringReader(xml), new XmlReaderSettings { IgnoreWhitespace = true }))
            {
                item.FromXml(reader);
            }
            return item;
        }

        private static T FromJson<T>(string json) where T : class
        {
            // A null row gives null instead of calling Json.NET, so each caller can fall back to a
            // new default object.
            return json == null ? null : JsonConvert.DeserializeObject<T>(json);
        }

        #endregion
    }

    /// <summary>
    /// Reads typed values from the settings that CareTouchProvider.GetAppStringSettings returns;
    /// a missing or unreadable value gives the default.
    /// </summary>
    public static class ApplicationSettingsExtensions
    {
        public static T TryGetEnum<T>(this IDictionary<ApplicationSettingType, string> settings, ApplicationSettingType setting, T defaultValue) where T : struct
        {
            // GetAppStringSettings stores "" for missing settings, so TryParse fails on it and the
            // default is returned. A key absent from the dictionary gives the default too.
            return settings.TryGetValue(setting, out var value) && Enum.TryParse(value, out T result) ? result : defaultValue;
        }

        public static int TryGetInt(this IDictionary<ApplicationSettingType, string> settings, ApplicationSettingType setting, int defaultValue)
        {
            // Parsed with the invariant culture to match WriteSetting: "42" gives 42, while "" or
            // "4x" gives the default.
            return settings.TryGetValue(setting, out var value) && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) ? result : defaultValue;
        }

        public static bool TryGetBool(this IDictionary<ApplicationSettingType, string> settings, ApplicationSettingType setting, bool defaultValue)
        {
            // bool.TryParse accepts "True" or "false" in any case, which covers the form
            // WriteSetting stores.
            return settings.TryGetValue(setting, out var value) && bool.TryParse(value, out var result) ? result : defaultValue;
        }
    }
}
