/*
 * Base class for application-specific licensing. A subclass supplies the name, alias and warning
 * window, and the two check methods record the result in the public fields. Both checks go through
 * GarvarenLicenseManager, which caches results per name. Only HasLicense refreshes the
 * days-until-expiry and about-to-expire fields.
 */
namespace GARVAREN
{
    public abstract class AppLicenser
    {
        public abstract int DaysToShowExpMessage
        {
            get;
        }
        public abstract string AppName
        {
            get;
        }
        public abstract string AppAlias
        {
            get;
        }
        public bool AppHasLicense = false;
        public bool LicenseChecked = false;
        public bool LicenseAboutToExpire = false;
        public int DaysUntilLicenseExpires = -1;
        /// <summary>
        /// True only for 1..DaysToShowExpMessage days left. With a window of 14, 14 days gives
        /// true, while 15 days, 0 or the initial -1 give false.
        /// </summary>
        bool AppAboutToExpire()
        {
            bool appExpire = false;
            if ((DaysUntilLicenseExpires > 0) && (DaysUntilLicenseExpires <= DaysToShowExpMessage))
            {
                appExpire = true;
            }

            return appExpire;
        }

        public bool HasLicense()
        {
            LicenseChecked = true;
            int daysTillExp = -1;
            // Uses the silent path: no dialog or message box appears, and a cached result for
            // AppName is reused instead of checking again.
            AppHasLicense = GARVAREN.GarvarenLicenseManager.HasLicenseNoMessage(AppName, AppAlias, out daysTillExp);
            DaysUntilLicenseExpires = daysTillExp;
            if (AppHasLicense)
            {
                // When there is no license, LicenseAboutToExpire keeps its earlier value.
                LicenseAboutToExpire = AppAboutToExpire();
            }

            return AppHasLicense;
        }

        /// <summary>
        /// Goes through the dialog path, which may show message boxes. DaysUntilLicenseExpires and
        /// LicenseAboutToExpire are left unchanged.
        /// </summary>
        public bool HasLicenseShowMessagee()
        {
            LicenseChecked = true;
            AppHasLicense = GARVAREN.GarvarenLicenseManager.HasLicense(AppName, AppAlias);
            return AppHasLicense;
        }
    }
}
