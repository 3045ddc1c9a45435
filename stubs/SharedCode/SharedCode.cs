/*
 * Stand-in for the host PDM client's shared library SharedCode: its entry class (initialise, log,
 * database connection) with the aliases SharedCode.SharedCode.Localizer / .MyMwPdmApi.
 */
using GARVAREN.Common.Logging;

namespace SharedCode
{
    public class SharedCode
    {
        #region Properties

        private static readonly object initializeLock = new object();

        public static ILogger Log { get; private set; }

        public static IDatabaseConnection DBConnection { get; private set; }

        #endregion Properties

        #region Aliases

        public class Localizer : global::SharedCode.Localizer { }

        public class MyMwPdmApi : global::SharedCode.MyMwPdmApi { }

        #endregion Aliases

        /// <summary>Loads the settings and makes the log and the database connection, once; later calls change nothing.</summary>
        public static void Initialize(string appName)
        {
            lock (initializeLock)
            {
                if (Log == null)
                {
                    Log = new GARVAREN_Logger_NLOG(appName);
                    DBConnection = new DatabaseConnection(global::SharedCode.MyMwPdmApi.Setting("CONNECTION"));
                }
            }
        }
    }
}
