/*
 * Lazily creates one shared logger: the constructor initializes SharedCode with MWElectrical,
 * builds a GARVAREN_Logger_NLOG under that name and writes a debug line. AppLocalization,
 * DefaultFields and GlobalOptions reach it through Instance.Logger, so their first log call
 * creates it.
 */
using GARVAREN.Common.Logging;
using System;

namespace PCBA.Data.Logging
{
    public sealed class AppLogger
    {
        #region Private Member Variables

        private static readonly Lazy<AppLogger> _lazy = new Lazy<AppLogger>(() => new AppLogger());
        private ILogger logger;

        #endregion Private Member Variables

        #region Accessor Methods

        public static AppLogger Instance { get { return _lazy.Value; } }
        public ILogger Logger { get { return logger; } }

        #endregion Accessor Methods

        public AppLogger()
        {
            SharedCode.SharedCode.Initialize("MWElectrical");
            logger = new GARVAREN_Logger_NLOG("MWElectrical");
            logger.WriteDebug("Initialized Logger...");
        }
    }
}
