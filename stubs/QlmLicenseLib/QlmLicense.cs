/*
 * Stand-in for QlmLicenseLib's QlmLicense, the licensing library's client object. It holds no
 * product keys, so it finds every key invalid, and its licence server (LicenseServer) refuses every
 * request. Keys given to StoreKeys are kept in memory for this object only.
 */
using System;
using System.Diagnostics;
using System.Xml.Linq;

namespace QlmLicenseLib
{
    public class QlmLicense : IDisposable
    {
        #region Fields

        private string productName = string.Empty;
        private int majorVersion;
        private int minorVersion;
        private string storedActivationKey = string.Empty;
        private string storedComputerKey = string.Empty;
        private ELicenseStatus status = ELicenseStatus.EKeyInvalid;

        #endregion Fields

        #region Properties

        public string PublicKey { get; set; } = string.Empty;
        public string RsaPublicKey { get; set; } = string.Empty;
        public string CommunicationEncryptionKey { get; set; } = string.Empty;
        public string DefaultWebServiceUrl { get; set; } = string.Empty;
        public string Version { get; set; } = string.Empty;
        public string EvaluationLicenseKey { get; set; } = string.Empty;

        public ELicenseEngineLibrary LicenseEngineLibrary { get; set; }
        public EStoreKeysTo StoreKeysLocation { get; set; }
        public EStoreKeysOptions StoreKeysOptions { get; set; }
        /// <summary>Type of the validated licence; none, as no key validates.</summary>
        public ELicenseType LicenseType { get; }

        public bool ValidateOnServer { get; set; }
        public bool PublishAnalytics { get; set; }
        public bool EvaluationPerUser { get; set; }
        public bool EnableMultibyte { get; set; }
        public bool ExpiryDateRoundHoursUp { get; set; }
        public bool EnableSoapExtension { get; set; }
        public bool EnableClientLanguageDetection { get; set; }
        public bool LimitTerminalServerInstances { get; set; }
        public bool AllowGenericKeys { get; set; }
        public bool DownloadLicenseFile { get; set; }
        public bool DownloadProductProperties { get; set; }

        #endregion Properties

        #region Product

        /// <summary>Names the product the keys are for. The encryption and persist keys are not needed: no key is decoded here.</summary>
        public void DefineProduct(int productID, string productName, int majorVersion, int minorVersion, string encryptionKey, string persistKey)
        {
            this.productName = productName;
            this.majorVersion = majorVersion;
            this.minorVersion = minorVersion;
        }

        /// <summary>Defines the product from a settings file: an XML element holding ProductID, ProductName, MajorVersion, MinorVersion, EncryptionKey, PersistKey, PublicKey and DefaultWebServiceUrl.</summary>
        public void LoadSettings(string settingsFile)
        {
            XElement settings = XElement.Load(settingsFile);
            DefineProduct((int)settings.Element("ProductID"), (string)settings.Element("ProductName"), (int)settings.Element("MajorVersion"),
                (int)settings.Element("MinorVersion"), (string)settings.Element("EncryptionKey"), (string)settings.Element("PersistKey"));
            PublicKey = (string)settings.Element("PublicKey") ?? string.Empty;
            DefaultWebServiceUrl = (string)settings.Element("DefaultWebServiceUrl") ?? string.Empty;
        }

        #endregion Product

        #region Keys

        public void StoreKeys(string activationKey, string computerKey)
        {
            storedActivationKey = activationKey ?? string.Empty;
            storedComputerKey = computerKey ?? string.Empty;
        }

        /// <summary>The keys given to StoreKeys; empty when none were stored.</summary>
        public void ReadKeys(ref string activationKey, ref string computerKey)
        {
            activationKey = storedActivationKey;
            computerKey = storedComputerKey;
        }

        public void DeleteKeys()
        {
            storedActivationKey = string.Empty;
            storedComputerKey = string.Empty;
        }

        /// <summary>Validates a key on this computer and returns the reason; GetStatus tells the result. No key can be decoded here, so every key is invalid.</summary>
        public string ValidateLicenseEx(string licenseKey, string computerID)
        {
            status = ELicenseStatus.EKeyInvalid;
            return string.Format("The license key is not valid for {0} {1}.{2}.", productName, majorVersion, minorVersion);
        }

        public ELicenseStatus GetStatus()
        {
            return status;
        }

        /// <summary>No key is known, so none is known to be a cloud licence.</summary>
        public bool IsLicenseKeyACloudLicense(string activationKey)
        {
            return false;
        }

        /// <summary>No key is known, so none is known to be a floating licence.</summary>
        public bool IsLicenseKeyAFloatingLicense(string activationKey)
        {
            return false;
        }

        /// <summary>No licence holds features, so no feature is enabled.</summary>
        public bool IsFeatureEnabledEx(int featureSet, int featureID)
        {
            return false;
        }

        #endregion Keys

        #region Server

        public bool ValidateLicenseOnServerEx2(string webServiceUrl, string activationKey, string computerKey, string computerID, string computerName,
            bool storeKeys, ref ILicenseInfo licenseInfo, out EServerErrorCode serverErrorCode, out string message)
        {
            serverErrorCode = EServerErrorCode.ecGeneralError_KeyNotFound;
            licenseInfo.Status = ReturnStatus.rsError;
            licenseInfo.ServerErrorCode = serverErrorCode;
            message = LicenseServer.Refusal;
            return false;
        }

        public void ActivateLicense(string webServiceUrl, string activationKey, string computerID, string computerName, string qlmVersion, string userData, out string response)
        {
            response = LicenseServer.Refuse();
        }

        public void CreateComputerBoundTrialKey(string webServiceUrl, string computerID, string computerName, string email, string features, string affiliateID,
            string userData, out string response)
        {
            response = LicenseServer.Refuse();
        }

        public void UpdateUserEx4(string webServiceUrl, string email, IQlmCustomerInfo customerInfo, out string response)
        {
            response = LicenseServer.Refuse();
        }

        public void SetUserDataInActivationLog(string webServiceUrl, string activationKey, string computerID, string userData, out string response)
        {
            response = LicenseServer.Refuse();
        }

        /// <summary>Reads a server answer: false with the server's error text, or true with the keys it sent.</summary>
        public bool ParseResults(string licenseResults, ref ILicenseInfo licenseInfo, ref string errorMessage)
        {
            XElement answer = XElement.Parse(licenseResults);
            XElement error = answer.Element("error");
            if (error != null)
            {
                errorMessage = error.Value;
                licenseInfo.Status = ReturnStatus.rsError;
                return false;
            }
            licenseInfo.ActivationKey = (string)answer.Element("activationKey") ?? string.Empty;
            licenseInfo.ComputerKey = (string)answer.Element("computerKey") ?? string.Empty;
            licenseInfo.Status = ReturnStatus.rsOK;
            return true;
        }

        #endregion Server

        #region Instances

        /// <summary>Number of running processes of this program.</summary>
        public int GetNumberOfRunningInstances()
        {
            return Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName).Length;
        }

        /// <summary>Holds nothing to release.</summary>
        public void Dispose()
        {
        }

        #endregion Instances
    }
}
