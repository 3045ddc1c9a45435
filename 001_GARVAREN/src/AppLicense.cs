/*
 * Holds the outcome of one application's license check. GarvarenLicenseManager.CheckLicense fills
 * it in and caches it, so later queries and releases reuse the same internal manager.
 */
namespace GARVAREN
{
    internal class AppLicense
    {
        internal string AppName = "";
        internal string AppAlias = "";
        internal bool HasLicense = false;
        internal int DaysTillExp = 0;
        internal int RlmStat = 0;
        internal GarvarenInternalLicenseManager licManager = null;
        public AppLicense(string appName, string appAlias)
        {
            AppName = appName;
            AppAlias = appAlias;
        }
    }
}
