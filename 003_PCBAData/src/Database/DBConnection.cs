/*
 * Lazily creates one shared DBConnection whose constructor initializes SharedCode with
 * MWElectrical, and exposes the database connection that SharedCode holds.
 */
using System;

namespace PCBA.Data.Database
{
    public sealed class DBConnection
    {
        #region Private Member Variables

        private static readonly Lazy<DBConnection> _lazy = new Lazy<DBConnection>(() => new DBConnection());

        #endregion Private Member Variables

        #region Accessor Methods

        public static DBConnection Instance { get { return _lazy.Value; } }

        /// <summary>
        /// Read from SharedCode on each access rather than stored here.
        /// </summary>
        public IDatabaseConnection Database { get { return SharedCode.SharedCode.DBConnection; } }

        #endregion Accessor Methods

        public DBConnection()
        {
            SharedCode.SharedCode.Initialize("MWElectrical");
        }
    }
}
