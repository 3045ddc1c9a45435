/*
 * Stand-in for the host's MyMwPdmApi: settings, options, the user, and the host commands
 * (CallCommandShell), which here do their work straight in the database.
 * Settings: one KEY=VALUE file, $PCBA_HOST_SETTINGS or ~/.pcba/host.ini, read once.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using Npgsql;

namespace SharedCode
{
    /// <summary>
    /// Settings are read on the first Setting call into one dictionary whose keys ignore case.
    /// Lines without '=', or that start with it, are skipped, and a later duplicate key wins.
    /// SetOption writes into that same dictionary, so GetOption and the properties see the new
    /// value for the rest of the process. CallCommandShell parses the arguments and sends each verb
    /// to a database method. A method counts as done only when its statement touched exactly one
    /// row. The state changes filter on the current state, so a document in any other state is left
    /// alone and gives false. Unknown verbs, and parse or database errors, are logged and give
    /// false.
    /// </summary>
    public class MyMwPdmApi
    {
        #region Settings

        private static readonly Lazy<ConcurrentDictionary<string, string>> settings = new Lazy<ConcurrentDictionary<string, string>>(ReadSettings);

        private static ConcurrentDictionary<string, string> ReadSettings()
        {
            ConcurrentDictionary<string, string> values = new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string fileName = Environment.GetEnvironmentVariable("PCBA_HOST_SETTINGS");
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".pcba", "host.ini");
            }
            if (File.Exists(fileName))
            {
                foreach (string line in File.ReadAllLines(fileName))
                {
                    int equals = line.IndexOf('=');
                    if (equals > 0)
                    {
                        values[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                    }
                }
            }
            return values;
        }

        internal static string Setting(string key, string defaultValue = "")
        {
            return settings.Value.TryGetValue(key, out string value) ? value : defaultValue;
        }

        #endregion Settings

        #region Properties

        public static string GlobalParametersPath { get { return Setting("GLOBAL_PARAMETERS_PATH"); } }
        public static string Lang { get { return Setting("LANG", "EN"); } }
        public static string RunningApp { get { return Setting("RUNNING_APP"); } }
        public static string BuildDate { get { return Setting("BUILD_DATE"); } }
        public static string MajorVersion { get { return Setting("MAJOR_VERSION"); } }
        public static string ServicePack { get { return Setting("SERVICE_PACK"); } }
        public static string MyUserName { get { return Setting("USER_NAME", Environment.UserName); } }
        public static string MyUserId { get { return Setting("USER_ID"); } }
        public static string MyDbwarmGroup { get { return Setting("GROUP"); } }

        #endregion Properties

        #region Options and environment

        public static string GetEnvironmentVariable(string name)
        {
            return Environment.GetEnvironmentVariable(name) ?? "";
        }

        public static string GetOption(string key)
        {
            return Setting(key);
        }

        /// <summary>Sets an option for this run (kept in memory).</summary>
        public static void SetOption(string key, string value)
        {
            settings.Value[key] = value;
        }

        #endregion Options and environment

        #region Host commands

        /// <summary>Runs a host command; true when it did its work.</summary>
        public static bool CallCommandShell(string verb, string[] args)
        {
            try
            {
                switch (verb)
                {
                    case "AddDocument":
                        return AddDocument(args[0], long.Parse(args[1]));
                    case "IncrementRevisionState":
                        return IncrementRevisionState(long.Parse(args[0]));
                    case "CheckOut":
                        return ChangeState(long.Parse(args[0]), Localizer.CheckedInState, Localizer.CheckedOutString, MyUserName);
                    case "CheckIn":
                        return ChangeState(long.Parse(args[0]), Localizer.CheckedOutString, Localizer.CheckedInState, null);
                    case "Freeze":
                        return ChangeState(long.Parse(args[0]), Localizer.ReleasedState, Localizer.ObsoleteState, null);
                    case "AddAttachment":
                        return AddAttachment(args[0], long.Parse(args[1]));
                    case "ExecScript":
                    case "NoRequery":
                    case "Requery":
                        // The host's script engine and browser refresh: nothing to run here.
                        return true;
                }
                SharedCode.Log.WriteError("Unknown command: " + verb, typeof(MyMwPdmApi).FullName, MethodBase.GetCurrentMethod().Name, args);
            }
            catch (Exception ex)
            {
                SharedCode.Log.WriteError(ex, "Command failed: " + verb, typeof(MyMwPdmApi).FullName, MethodBase.GetCurrentMethod().Name, args);
            }
            return false;
        }

        /// <summary>The host's browser refresh: nothing to show here.</summary>
        public static void RefreshBrowser()
        {
        }

        private static DatabaseConnection Database { get { return (DatabaseConnection)SharedCode.DBConnection; } }

        /// <summary>Splits a full file name into its folder (with the trailing separator, as written) and its name.</summary>
        private static void SplitPath(string fullPath, out string folder, out string fileName)
        {
            int separator = fullPath.LastIndexOfAny(new[] { '\\', '/' });
            folder = fullPath.Substring(0, separator + 1);
            fileName = fullPath.Substring(separator + 1);
        }

        private static bool AddDocument(string fullPath, long parentUid)
        {
            SplitPath(fullPath, out string folder, out string fileName);
            return Database.Execute("INSERT INTO DOCUMENTS (ID, FILE_NAME, FILE_DIRECTORY, STATE, CREATION_DATE, PARENT_UID) " +
                                    "VALUES (@id, @name, @folder, @state, LOCALTIMESTAMP, @parent)",
                                    new NpgsqlParameter("id", Path.GetFileNameWithoutExtension(fileName)),
                                    new NpgsqlParameter("name", fileName),
                                    new NpgsqlParameter("folder", folder),
                                    new NpgsqlParameter("state", Localizer.NewState),
                                    new NpgsqlParameter("parent", parentUid)) == 1;
        }

        private static bool IncrementRevisionState(long docUid)
        {
            return Database.Execute("WITH DOC AS (UPDATE DOCUMENTS SET STATE = @checkedIn WHERE UID = @uid AND STATE IN (@new::citext, @released::citext) RETURNING UID, REVISION) " +
                                    "INSERT INTO REVISIONS (DOC_UID, REVISION) SELECT UID, REVISION FROM DOC",
                                    new NpgsqlParameter("checkedIn", Localizer.CheckedInState),
                                    new NpgsqlParameter("uid", docUid),
                                    new NpgsqlParameter("new", Localizer.NewState),
                                    new NpgsqlParameter("released", Localizer.ReleasedState)) == 1;
        }

        /// <summary>Moves the document from one state to another, setting who has it checked out (null: nobody).</summary>
        private static bool ChangeState(long docUid, string fromState, string toState, string checkOutBy)
        {
            return Database.Execute("UPDATE DOCUMENTS SET STATE = @to, CHECK_OUT_BY = @by WHERE UID = @uid AND STATE = @from::citext",
                                    new NpgsqlParameter("to", toState),
                                    new NpgsqlParameter("by", (object)checkOutBy ?? DBNull.Value),
                                    new NpgsqlParameter("uid", docUid),
                                    new NpgsqlParameter("from", fromState)) == 1;
        }

        private static bool AddAttachment(string fullPath, long docUid)
        {
            SplitPath(fullPath, out string folder, out string fileName);
            return Database.Execute("INSERT INTO DBW_ATTACHMENTS (DOC_UID, FILE_DIRECTORY, FILE_NAME, REVISION) " +
                                    "SELECT UID, @folder, @name, REVISION FROM DOCUMENTS WHERE UID = @uid",
                                    new NpgsqlParameter("folder", folder),
                                    new NpgsqlParameter("name", fileName),
                                    new NpgsqlParameter("uid", docUid)) == 1;
        }

        #endregion Host commands
    }
}
