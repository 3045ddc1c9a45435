/*
 * Base class for products licensed through the QLM helper. A subclass supplies the licence file,
 * application name and product definition, and GetTheLicense keeps the outcome in
 * LicenseRetrieved. Null there means ask again, true means licensed, and false means a failure
 * with a message, which is then shown in a message box on every later call.
 * PossiblyResetLicenseRetrieved clears the cached result seven days after FirstCheck so the
 * licence is fetched anew.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace GARVAREN
{
    public abstract class QlmLicensor
    {
        protected System.Nullable<bool> LicenseRetrieved { get; set; }
        protected string ErrMsg { get; set; }

        private TimeSpan OkNoCheckTime = TimeSpan.FromDays(7);
        private DateTime FirstCheck;

        protected abstract string LicFile { get; }
        protected abstract string AppName { get; }
        protected abstract Soraco.ProductDefinition ProdDef { get; }

        public virtual bool GetTheLicense()
        {
            bool licenseActivated = false;
            PossiblyResetLicenseRetrieved();

            if (!LicenseRetrieved.HasValue)
            {
                string msg;
                licenseActivated = Soraco.GarvarenQlmLicensing.GetTheLicense(LicFile, AppName, ProdDef, out msg);

                ErrMsg = msg;

                if (licenseActivated)
                {
                    LicenseRetrieved = licenseActivated;
                }
                else if (!string.IsNullOrEmpty(ErrMsg) && !string.IsNullOrWhiteSpace(ErrMsg))
                {
                    // A failure with an empty message leaves LicenseRetrieved null, so the next
                    // call tries again.
                    LicenseRetrieved = licenseActivated;
                }
            }
            else if (LicenseRetrieved.GetValueOrDefault() == true)
            {
                licenseActivated = true;
            }
            else
            {
                MessageBox.Show(ErrMsg, ProdDef.ProductAlias + ": No License", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            return licenseActivated;
        }

        public void ReleaseLicense()
        {
            if (LicenseRetrieved.GetValueOrDefault() == true)
            {
                GARVAREN.Soraco.GarvarenQlmLicensing.CheckInTheLicense(LicFile, AppName, ProdDef);
            }
        }

        protected void PossiblyResetLicenseRetrieved()
        {
            if (!LicenseRetrieved.HasValue)
            {
                FirstCheck = System.DateTime.Now;
                return;
            }

            DateTime checkTime = System.DateTime.Now;
            TimeSpan timeDiff = checkTime - FirstCheck;

            // If the result was cached at day 0 and is checked at day 8, then 8 days exceeds 7: a
            // true licence is checked in, the cache is cleared and the timer restarts.
            if (timeDiff > OkNoCheckTime)
            {
                ReleaseLicense();
                LicenseRetrieved = null;
                FirstCheck = System.DateTime.Now;
            }
        }
    }
}
