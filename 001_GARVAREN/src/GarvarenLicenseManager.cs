/*
 * Answers, per application name, whether the process holds a license. One AppLicense is cached per
 * lowercased name in CheckedApplications, so only the first query for a name creates an internal
 * manager and retrieves a license. HasLicenseNoMessage checks silently and composes an error
 * string, while HasLicense runs a modal validation dialog on first use and shows message boxes.
 * Both release methods pass cached entries back to their internal managers. Only
 * ReleaseThisLicense also removes the entry, so that a later query checks again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace GARVAREN
{
    public static class GarvarenLicenseManager
    {
        /// <summary>
        /// Warning window in days. A license with 30 days left triggers the warning, while 31 days
        /// or 0 does not.
        /// </summary>
        private const int daysToShowExpMessage = 30;
        /// <summary>
        /// Checks to see if license is available.  Will not generate message box
        /// </summary>
        public static bool HasLicenseNoMessage(string appName, string appAlias, out int daysTillExp)
        {
            string errMsg;
            return HasLicenseNoMessage(appName, appAlias, out daysTillExp, out errMsg);
        }

        /// <summary>
        /// Uses "1.0" as the version whenever the caller gives none.
        /// </summary>
        public static bool HasLicenseNoMessage(string appName, string appAlias, out int daysTillExp, out string errMsg)
        {
            return HasLicenseNoMessage(appName, appAlias, "1.0", out daysTillExp, out errMsg);
        }

        /// <summary>
        /// The first call for a name initializes SharedCode and retrieves a license. Later calls
        /// reuse the cached AppLicense without retrying, even after a failure.
        /// </summary>
        public static bool HasLicenseNoMessage(string appName, string appAlias, string ver, out int daysTillExp, out string errMsg)
        {
            AppLicense appLicense;
            bool alreadyCheckedApp = AlreadyCheckedApp(appName, out appLicense);
            errMsg = "";
            if (alreadyCheckedApp)
            {
                SharedCode.Log.TraceStart("GARVAREN.GarvarenLicenseManager", MethodBase.GetCurrentMethod().Name);
            }
            else
            {
                SharedCode.Initialize(appName);
                SharedCode.Log.TraceStart("GARVAREN.GarvarenLicenseManager", MethodBase.GetCurrentMethod().Name);
                appLicense = CheckLicense(appName, appAlias, ver);
            }


            if (!appLicense.HasLicense)
            {
                SharedCode.Log.WriteFatal(appAlias + " does not have a valid license", "GARVAREN.LicenseManager", MethodBase.GetCurrentMethod().Name);
                // The composed text goes back through errMsg only. No message box is shown on this
                // path.
                errMsg = SetErrorMessage(appLicense);
            }
            else if (AppAboutToExpire(appLicense.DaysTillExp))
            {
                SharedCode.Log.WriteWarn(string.Format("License for {0} is about to expire ({1} days until expiration)", appAlias, appLicense.DaysTillExp), "GARVAREN.LicenseManager", MethodBase.GetCurrentMethod().Name);
            }

            daysTillExp = appLicense.DaysTillExp;
            return appLicense.HasLicense;
        }

        /// <summary>
        /// The file checks decide which wording applies. A purchased license file in the global
        /// LICENSES folder is checked first, then a default one in the shared folder, and with
        /// neither the user gets the trial text.
        /// </summary>
        private static string SetErrorMessage(AppLicense appLicense)
        {
            string rez = "";
            if (HasPurchasedLicense(appLicense))
            {
                int status = appLicense.RlmStat;
                // The status codes come from the internal manager. -3 gets the expired text, -14
                // and -22 the all-in-use text, -1 the trial text, and anything else a generic text
                // that includes the code.
                switch (status)
                {
                    case -3:
                        rez = "Your license for " + appLicense.AppAlias + " has expired. Please contact support@vendor.example to puchase a renewal.";
                        break;
                    case -22:
                    case -14:
                        rez = "All available licenses for " + appLicense.AppAlias + " are in use. Please try again later.";
                        break;
                    case -1:
                        rez = "You do not have a license to run " + appLicense.AppAlias + ".  Please contact support@vendor.example to inquire about getting a trial license.";
                        break;
                    default:
                        rez = string.Format("Unable to obtain a license for {0}. Error code: {1}.", appLicense.AppAlias, appLicense.RlmStat);
                        break;
                }
            }
            else if (HasDefaultLicense(appLicense))
            {
                // With only a default license, -1 gets the trial text, and every other code gets
                // the generic text with the code.
                if (appLicense.RlmStat == -1)
                {
                    rez = "You do not have a license to run " + appLicense.AppAlias + ".  Please contact support@vendor.example to inquire about getting a trial license.";
                }
                else
                {
                    rez = string.Format("Unable to obtain a license for {0}. Error code: {1}.", appLicense.AppAlias, appLicense.RlmStat);
                }
            }
            else
            {
                rez = "You do not have a license to run " + appLicense.AppAlias + ".  Please contact support@vendor.example to inquire about getting a trial license.";
            }
            return rez;
        }

        private static bool HasDefaultLicense(AppLicense appLicense)
        {
            bool rez = false;
            if (File.Exists(Path.Combine(AppCheckSecure.sharedLicensesFolder, appLicense.AppName + ".lic")))
            {
                rez = true;
            }
            return rez;
        }

        private static bool HasPurchasedLicense(AppLicense appLicense)
        {
            bool rez = false;
            if (File.Exists(Path.Combine(SharedCode.MyMwPdmApi.GlobalParametersPath, "LICENSES", appLicense.AppName + ".lic")))
            {
                rez = true;
            }
            return rez;
        }

        private static bool AlreadyCheckedApp(string appName, out AppLicense appLicense)
        {
            bool rez = false;
            appLicense = null;
            // Keys are lowercased, so "App" and "app" share one cache entry.
            if (CheckedApplications.ContainsKey(appName.ToLower()))
            {
                rez = true;
                appLicense = CheckedApplications[appName.ToLower()];
            }
            return rez;
        }

        /// <summary>
        /// Retrieves a license through a new internal manager and caches the result under the
        /// lowercased name. Dictionary.Add throws if that name is already cached, so this may only
        /// run for an unchecked name.
        /// </summary>
        internal static AppLicense CheckLicense(string appName, string appAlias, string ver)
        {
            AppLicense appLicense = new AppLicense(appName.ToLower(), appAlias);
            GarvarenInternalLicenseManager licManager = new GarvarenInternalLicenseManager(appName.ToLower(), ver);
            bool hasLic;
            int daysTillExp;
            int stat;
            hasLic = licManager.RetrieveLicense(out daysTillExp, out stat);
            appLicense.licManager = licManager;
            appLicense.HasLicense = hasLic;
            appLicense.DaysTillExp = daysTillExp;
            appLicense.RlmStat = stat;

            CheckedApplications.Add(appName.ToLower(), appLicense);

            return appLicense;
        }

        public static bool HasLicense(string appName, string appAlias)
        {
            return HasLicense(appName, appAlias, "1.0");
        }

        /// <summary>
        /// On the first call for a name, a modal ValidationDialog produces the AppLicense. The
        /// expiry warning appears only then, while the no-license box appears on every call for an
        /// unlicensed name, cached or not.
        /// </summary>
        public static bool HasLicense(string appName, string appAlias, string ver)
        {
            AppLicense appLicense;
            bool alreadyCheckedApp = AlreadyCheckedApp(appName, out appLicense);

            if (alreadyCheckedApp)
            {
                SharedCode.Log.TraceStart("GARVAREN.GarvarenLicenseManager", MethodBase.GetCurrentMethod().Name);
            }

            if (!alreadyCheckedApp)
            {
                SharedCode.Initialize(appName);
                SharedCode.Log.TraceStart("GARVAREN.GarvarenLicenseManager", MethodBase.GetCurrentMethod().Name);
                ValidationDialog validationDialog = new ValidationDialog(appName, appAlias, ver);
                validationDialog.ShowDialog();
                // The result comes from the dialog's appLicense field once ShowDialog returns.
                appLicense = validationDialog.appLicense;

                if (appLicense.HasLicense)
                {
                    if (AppAboutToExpire(appLicense.DaysTillExp))
                    {
                        System.Windows.Forms.MessageBox.Show(SetExpMessage(appAlias, appLicense.DaysTillExp));
                    }
                }
            }

            if (!appLicense.HasLicense)
            {
                System.Windows.Forms.MessageBox.Show(SetErrorMessage(appAlias));
            }

            SharedCode.Log.TraceEnd("GARVAREN.GarvarenLicenseManager", MethodBase.GetCurrentMethod().Name, appLicense.HasLicense.ToString());
            return appLicense.HasLicense;
        }

        /// <summary>
        /// True only for 1..daysToShowExpMessage days left, so 0 and negative values never trigger
        /// a warning.
        /// </summary>
        private static bool AppAboutToExpire(int daysUntilExpiration)
        {
            bool appExpire = false;
            if ((daysUntilExpiration > 0) && (daysUntilExpiration <= daysToShowExpMessage))
            {
                appExpire = true;
            }

            return appExpire;
        }

        /// <summary>
        /// Releasing the license and removing the entry means the next query for this name checks
        /// again from the start.
        /// </summary>
        public static void ReleaseThisLicense(string appName)
        {
            if (CheckedApplications.ContainsKey(appName.ToLower()))
            {
                CheckedApplications[appName.ToLower()].licManager.ReleaseLicense();
                CheckedApplications.Remove(appName.ToLower());
            }
        }

        /// <summary>
        /// Each entry is released but left in the cache, so later queries for these names still
        /// return their cached results.
        /// </summary>
        public static void ReleaseAllLicenses()
        {
            foreach (var app in CheckedApplications)
            {
                app.Value.licManager.ReleaseLicense();
            }
        }

        #region private methods
        private static string SetErrorMessage(string appAlias)
        {
            string err = "Unable to validate an active license for " + appAlias + ".  Please contact your administrator about obtaining a license.";
            return err;
        }

        /// <summary>
        /// Days are formatted with the default number format, so 12 prints as "12".
        /// </summary>
        private static string SetExpMessage(string appAlias, double daysUntilExp)
        {
            string err = string.Format("Your license for {0} will expire in {1} days. Please contact your adminstrator about renewing your license.", appAlias, daysUntilExp);
            return err;
        }
        #endregion private methods

        /// <summary>
        /// Maps lowercased application names to their last check result and the internal manager
        /// that holds the license.
        /// </summary>
        private static Dictionary<string, AppLicense> CheckedApplications = new Dictionary<string, AppLicense>();
    }
}
