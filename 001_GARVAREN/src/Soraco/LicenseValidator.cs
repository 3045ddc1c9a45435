/*
 * Base validator of the licensing library (the class its wizard generates into a product): holds the
 * QlmLicense object and the keys, reads the stored keys, validates a key on this computer,
 * reactivates it on the licence server, and deletes the stored keys.
 */
using System;
using System.Reflection;
using QlmLicenseLib;

namespace GARVAREN.Soraco
{
    using static SharedCode;

    internal class LicenseValidator
    {
        #region Fields

        protected QlmLicense license;
        protected string activationKey = string.Empty;
        protected string computerKey = string.Empty;
        protected bool licenseExpired;
        protected bool wrongProductVersion;
        protected int licenseRemainingDays = -1;
        protected ILicenseInfo serverLicenseInfo;
        protected EServerErrorCode serverErrorCode;
        protected string serverMessage = string.Empty;

        #endregion Fields

        #region Properties

        public QlmLicense QlmLicenseObject { get => license; }
        public string ActivationKey { get => activationKey; }
        public string ComputerKey { get => computerKey; }
        public bool LicenseExpired { get => licenseExpired; }
        public int EvaluationRemainingDays { get => licenseRemainingDays; }

        #endregion Properties

        public LicenseValidator()
        {
            license = new QlmLicense();
        }

        public LicenseValidator(string settingsFile)
        {
            license = new QlmLicense();
            license.LoadSettings(settingsFile);
        }

        #region Validation

        public bool ValidateLicenseAtStartup(ELicenseBinding licenseBinding, ref bool needsActivation, ref string returnMsg)
        {
            return ValidateLicenseAtStartup(string.Empty, licenseBinding, ref needsActivation, ref returnMsg);
        }

        public virtual bool ValidateLicenseAtStartup(string computerID, ref bool needsActivation, ref string returnMsg)
        {
            return ValidateLicenseAtStartup(computerID, ELicenseBinding.UserDefined, ref needsActivation, ref returnMsg);
        }

        /// <summary>Validates the stored keys (or the evaluation key when none are stored) on this computer.</summary>
        public virtual bool ValidateLicenseAtStartup(string computerID, ELicenseBinding licenseBinding, ref bool needsActivation, ref string returnMsg)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), computerID, licenseBinding);
            returnMsg = string.Empty;
            needsActivation = false;

            string storedActivationKey = string.Empty;
            string storedComputerKey = string.Empty;
            license.ReadKeys(ref storedActivationKey, ref storedComputerKey);
            if (string.IsNullOrEmpty(storedActivationKey) && string.IsNullOrEmpty(storedComputerKey))
            {
                if (string.IsNullOrEmpty(license.EvaluationLicenseKey))
                {
                    returnMsg = "No license key was found.";
                    Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), computerID, licenseBinding, false, returnMsg);
                    return false;
                }
                storedActivationKey = license.EvaluationLicenseKey;
            }
            bool ok = ValidateLicense(storedActivationKey, storedComputerKey, ref computerID, licenseBinding, ref needsActivation, ref returnMsg);
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), computerID, licenseBinding, ok, returnMsg);
            return ok;
        }

        /// <summary>
        /// Validates the computer key (the activation key while there is none) on this computer. Sets
        /// licenseExpired and wrongProductVersion from the result; returnMsg holds the library's reason.
        /// </summary>
        public bool ValidateLicense(string activationKey, string computerKey, ref string computerID, ELicenseBinding licenseBinding, ref bool needsActivation, ref string returnMsg)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), computerID, licenseBinding);
            this.activationKey = activationKey;
            this.computerKey = computerKey;
            string key = string.IsNullOrEmpty(computerKey) ? activationKey : computerKey;
            returnMsg = license.ValidateLicenseEx(key, computerID);
            ELicenseStatus status = license.GetStatus();
            licenseExpired = (status & ELicenseStatus.EKeyExpired) != 0;
            wrongProductVersion = (status & (ELicenseStatus.EKeyProductInvalid | ELicenseStatus.EKeyVersionInvalid)) != 0;
            bool ok = (status & ELicenseStatus.EKeyPermanent) != 0 && !licenseExpired && !wrongProductVersion;
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), computerID, licenseBinding, ok, returnMsg);
            return ok;
        }

        /// <summary>Activates the activation key again on the licence server; on success the new keys are stored.</summary>
        public bool ReactivateKey(string computerID)
        {
            return Reactivate(computerID, out string errorMessage);
        }

        /// <summary>Fetches the licence file for the key again: the server sends it with the keys when the key is reactivated.</summary>
        public bool VerifyLicenseFile(string computerID, out string returnMsg)
        {
            return Reactivate(computerID, out returnMsg);
        }

        private bool Reactivate(string computerID, out string errorMessage)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), computerID);
            errorMessage = string.Empty;
            license.ActivateLicense(license.DefaultWebServiceUrl, activationKey, computerID, Environment.MachineName, license.Version, string.Empty, out string licenseResults);
            ILicenseInfo licInfo = new LicenseInfo();
            bool ok = license.ParseResults(licenseResults, ref licInfo, ref errorMessage);
            if (ok)
            {
                activationKey = licInfo.ActivationKey;
                computerKey = licInfo.ComputerKey;
                license.StoreKeys(activationKey, computerKey);
            }
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), computerID, ok, errorMessage);
            return ok;
        }

        #endregion Validation

        #region Server

        /// <summary>Sends the user data to the activation log on the licence server when analytics are on.</summary>
        public void PublishAnalyticsToServer(string computerID, string customData1, string customData2, string customData3)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), computerID);
            if (license.PublishAnalytics)
            {
                license.SetUserDataInActivationLog(license.DefaultWebServiceUrl, activationKey, computerID, customData1 + ", " + customData2 + ", " + customData3, out string licenseResults);
            }
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), computerID);
        }

        /// <summary>Deletes the stored keys and forgets the current ones.</summary>
        public void DeleteAllKeys()
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            license.DeleteKeys();
            activationKey = string.Empty;
            computerKey = string.Empty;
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        #endregion Server
    }
}
