using System;
using System.IO;
using QlmLicenseLib;
using System.Windows;
using System.Reflection;

namespace GARVAREN.Soraco
{
    using static SharedCode;

    internal class GarvarenQlmLicenseValidator : FloatingLicenseValidator
    {
        /// <summary>
        /// Feature set used for floating license to cloud (full version and trial)
        /// </summary>
        private const int FEATURE_SET_CLOUD_LICENSE = 3;
        /// <summary>
        /// Feature id used for floating license to cloud
        /// </summary>
        private const int FEATURE_ID_CLOUD_LICENSE = 64;


        private string appName= null;
        public string lvkey;
        /// <summary>
        /// information about the current client (computer name, username, domain)
        /// </summary>
        private LicenseInitInfo initInfo;
        /// <summary>
        /// information about the product associated with this instance of the LicenseManager.
        /// </summary>
        private QlmGarvarenProductInfo productInfo;
        //true if a trial license was handed out for this instance of the LicenseManager. 
        private bool isTrialLicense;
        public string AppName { get => appName; }
        public string LvKey { 
            get {
                if (string.IsNullOrEmpty(lvkey) || string.IsNullOrWhiteSpace(lvkey))
                {
                    lvkey = InitInfo.ComputerName + "@" + productInfo.ProductDef.ProductName + "@" + AppName;
                }
                return lvkey;
            }
        }
        public LicenseInitInfo InitInfo
        {
            get
            {
                if (initInfo == null)
                {
                    initInfo = new LicenseInitInfo();
                }
                return initInfo;
            }
        }
        public QlmGarvarenProductInfo ProductInfo { get { return productInfo; } }
        public bool IsTrialLicense { get => isTrialLicense; }

        public GarvarenQlmLicenseValidator(QlmGarvarenProductInfo prodInfo) :base()
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), prodInfo.ToString());
            Load(prodInfo);
            Init();
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), prodInfo.ToString());
        }

        public GarvarenQlmLicenseValidator(QlmGarvarenProductInfo prodInfo, string licFile) : base()
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), prodInfo, licFile);
            this.licenseFile = licFile;
            Load(prodInfo);
            Init();
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), prodInfo, licFile);
        }

        public GarvarenQlmLicenseValidator(QlmGarvarenProductInfo prodInfo, string application, string licFile) : base()
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), prodInfo, application, licFile);
            this.licenseFile = licFile;
            this.appName = application;
            InitInfo.ComputerId = InitInfo.ComputerName + "@" + application;
            Load(prodInfo);
            Init();
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), prodInfo, application, licFile);
        }

        // class initialization
        private void Load(QlmGarvarenProductInfo prodInfo)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), prodInfo);
            // Set Soraco's QLM license.
            this.license = new QlmLicense();

            //Set hard coded product info. 
            productInfo = prodInfo;
            license.DefineProduct(prodInfo.ProductId, prodInfo.ProductDef.ProductName, prodInfo.ProductDef.MajorVersion, prodInfo.ProductDef.MinorVersion, prodInfo.EncryptKey, prodInfo.PersistKey);
            license.PublicKey = prodInfo.PublicKey;
            license.RsaPublicKey = prodInfo.RsaPublicKey;
            license.CommunicationEncryptionKey = prodInfo.CommunicationEncryptKey;
            license.DefaultWebServiceUrl = prodInfo.ServerUrl;
            license.Version = prodInfo.QlmVersion;

            license.LicenseEngineLibrary = ELicenseEngineLibrary.elPro;
            license.StoreKeysLocation = EStoreKeysTo.enLocalMachineDirectory;
            license.StoreKeysOptions = EStoreKeysOptions.ekAutoDetect;

            license.ValidateOnServer = true;
            license.PublishAnalytics = true;
            license.EvaluationPerUser = true;
            license.EnableMultibyte = true;
            license.ExpiryDateRoundHoursUp = true;
            license.EnableSoapExtension = true;
            license.EnableClientLanguageDetection = true;
            license.LimitTerminalServerInstances = false; license.AllowGenericKeys = false;
            license.DownloadLicenseFile = false;
            license.DownloadProductProperties = true;

            computerID = InitInfo.ComputerId;
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), prodInfo);
        }

        /// <summary>
        /// function obtains user information and checks to see if user could be sent a trial license
        /// </summary>
        public bool GenerateTrialLicense(QlmGarvarenProductInfo prodInfo, out string errMsg)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), prodInfo);
            bool ok = false;
            errMsg = "";
            UserInfo uInfo;
            ok = GetUserInfoForTrialLicense(prodInfo.ProductDef.ProductAlias, out uInfo);
            if (ok)
            {
                // Generate trial license
                string installDetails = InitInfo.UserName + ", " + InitInfo.UserDomain;
                string licenseResults;
                QlmLicenseObject.CreateComputerBoundTrialKey(QlmLicenseObject.DefaultWebServiceUrl, InitInfo.ComputerName, InitInfo.ComputerName, uInfo.Email, prodInfo.Features, prodInfo.AffiliateId, installDetails, out licenseResults);
                // Parse license results
                string errorMessage = string.Empty;
                ILicenseInfo licInfo = new LicenseInfo();
                if (license.ParseResults(licenseResults, ref licInfo, ref errorMessage))
                {
                    ok = true;
                    license.StoreKeys(licInfo.ActivationKey, licInfo.ComputerKey);

                    // Activate license
                    string licResults;
                    license.ActivateLicense(QlmLicenseObject.DefaultWebServiceUrl, licInfo.ActivationKey, InitInfo.ComputerName, InitInfo.ComputerName, license.Version, installDetails, out licResults);


                    // Update user info
                    IQlmCustomerInfo customerInfo = new QlmCustomerInfo();
                    customerInfo.Email = uInfo.Email;
                    customerInfo.FullName = $"{uInfo.FirstName} {uInfo.LastName}";
                    customerInfo.Company = uInfo.Web;
                    string updateResult;
                    license.UpdateUserEx4(QlmLicenseObject.DefaultWebServiceUrl, uInfo.Email, customerInfo, out updateResult);
                }
                else
                {
                    errMsg = errorMessage;
                }

                if (ok)
                {
                    isTrialLicense = true;
                }
            }

            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), prodInfo, ok, errMsg);
            return ok;
        }

        /// <summary>
        /// function gets user information so that a trial license can be generated. 
        /// </summary>
        private bool GetUserInfoForTrialLicense(string appName, out UserInfo uInfo)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), appName);
            bool ok = false;
            uInfo = new UserInfo();

            TrialLicensePrompt win = new TrialLicensePrompt(appName);

            // launch the dialog
            win.ShowDialog();

            if (win.OkClicked)
            {
                ok = true;
                uInfo.FirstName = win.FirstName;
                uInfo.LastName = win.LastName;
                uInfo.Email = win.Email;
                uInfo.Web = win.Web;
            }

            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), appName, ok, uInfo);
            return ok;
        }

        public override bool ValidateLicenseAtStartup(string computerID, ELicenseBinding licenseBinding, ref bool needsActivation, ref string returnMsg)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), computerID, licenseBinding);
            returnMsg = string.Empty;
            needsActivation = false;


            // Retrieve the stored keys (code snippet from sample code) 
            string activationKey = string.Empty;
            string computerKey = string.Empty;
            license.ReadKeys(ref activationKey, ref computerKey);
            if (!string.IsNullOrEmpty(activationKey))
            {
                this.activationKey = activationKey;
            }
            if (!string.IsNullOrEmpty(computerKey))
            {
                this.computerKey = computerKey;
            }
 
            if (string.IsNullOrEmpty(this.activationKey) && string.IsNullOrEmpty(this.computerKey))
            {
                // we do not have any license key, hence determine whether there is an evaluation key 
                if (string.IsNullOrEmpty(license.EvaluationLicenseKey))
                {
                    // no license  and now such lucky - no evaluation key
                    returnMsg = "No license key was found.";
                    Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), computerID, licenseBinding, false, returnMsg);
                    return false;
                }
                else
                {
                    // Lets use the evaluation key
                    this.activationKey = license.EvaluationLicenseKey;
                }
            }
            bool ok = ValidateLicenseAtStartup(this.activationKey, this.computerKey, ref computerID, licenseBinding, ref needsActivation, ref returnMsg);
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), computerID, licenseBinding, ok, returnMsg);
            return ok;
        }

        public bool ValidateLicenseAtStartup(string activationKey, string computerKey, ref string computerID, ref bool needsActivation, ref string returnMsg)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), activationKey, computerKey);
            bool result = ValidateLicenseAtStartup(activationKey, computerKey, ref computerID, (ELicenseBinding)(-1), ref needsActivation, ref returnMsg);
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), activationKey, computerKey, result, computerID, needsActivation, returnMsg);
            return result;
        }

        public override bool ValidateLicenseAtStartup(string activationKey, ref bool needsActivation, ref string returnMsg)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), activationKey);
            string cid = InitInfo.ComputerId;
            bool ok = ValidateLicenseAtStartup(activationKey, string.Empty, ref cid, ref needsActivation, ref returnMsg);
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), activationKey, ok, needsActivation, returnMsg);
            return ok;
        }

        public bool ValidateLicenseAtStartup(string activationKey, string computerKey, ref string computerID, ELicenseBinding licenseBinding, ref bool needsActivation, ref string returnMsg)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), activationKey, computerKey, licenseBinding);
            this.activationKey = activationKey;
            bool ok = false;
            bool activationCheckRequired = false;
            bool fileDownloadRequired = false;
            bool onPremiseLicense = false;

            ok = ValidateLicense(activationKey, computerKey, ref computerID, licenseBinding, ref needsActivation, ref returnMsg);

            //validate license on server as well. 
            if (!ok && LicenseExpired)
            {
                // The license is local and expired, but it is still
                // possible that a new license term (or other service 
                // subscription) was purchased after the local license 
                // was stored on this computer. The next step is to validate 
                // the license on Server, since in this case our local 
                // license will be updated during server validation 
                activationCheckRequired = true;
            }
            else if (license.ValidateOnServer)
            {
                // Validate the license on server. In this mode license updates and
                // analytics are captured in the license server database
                activationCheckRequired = true;
            }
 
            if (activationCheckRequired)
            {
                serverLicenseInfo = new LicenseInfo();
                
                if (!license.ValidateLicenseOnServerEx2(string.Empty, activationKey, computerKey, computerID, Environment.MachineName,
                    false, ref serverLicenseInfo, out serverErrorCode, out serverMessage))
                {
                    // The activation key was not recognized by the verification (licensing) server. 
                    // This may mean that the activation key is fake or was
                    // blacklisted, that license was uninstalled or deactivated, 
                    // server is unreachable, etc. 

                    // If the key is not found on the server, try to reactivate it
                    if (serverErrorCode == EServerErrorCode.ecGeneralError_KeyNotFound)
                    {
                        if (ReactivateKey(computerID))
                        {
                            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), activationKey, computerKey, licenseBinding, true, returnMsg);
                            return true;
                        }
                    }

                    if (!LicenseExpired)
                    {
                        returnMsg = serverMessage;
                    }
                    Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), activationKey, computerKey, licenseBinding, false, returnMsg);
                    return false;
                }
                // The license is validated now. We should now check whether 
                // any License Restrictions (eg trial) need to be applied. 
                // These will be returned in the License Information object.
                else
                {
                    if (string.IsNullOrEmpty(computerKey))
                    {
                        if (IsCloudBasedFloatingLicense(activationKey) || IsOnPremiseFloatingLicense(activationKey))
                        {
                            ok = false;
                            needsActivation = true;
                        }
                        else
                        {
                            ok = true;
                        }
                    }
                    else
                    {
                        ok = true;
                    }

                    // reset the license expired flag (it will be set if license restriction requires it).
                    licenseExpired = false;

                    int numDaysRemaining = -1;

                    // Note that the server does not return the time remaining. That needs to be calculated
                    try
                    {
                        DateTime date = serverLicenseInfo.NewExpiryDate;
                        TimeSpan ts = date.Subtract(DateTime.Today);           // remaining
                        numDaysRemaining = ts.Days;

                    }
                    catch
                    {
                        numDaysRemaining = -1;
                    }

                    if (numDaysRemaining > -1)
                    {
                        licenseRemainingDays = numDaysRemaining;
                    }

                    if (serverErrorCode == EServerErrorCode.ecNoServerError)
                    {
                        bool newFileData = (serverLicenseInfo.NewExpiryDate != DateTime.MinValue || !string.IsNullOrEmpty(serverLicenseInfo.NewFeatures) || serverLicenseInfo.NewFloatingSeats != -1);
                        if (newFileData)
                        {
                            // If the user data is being sent back to the user we need to save it.
                            fileDownloadRequired = true;
                        }
                    }
                }
            }

            // Check whether the shipped license file matches this product/version. 
            // If not, try to reactivate the license to update the license file
            if ((wrongProductVersion || LicenseExpired) || fileDownloadRequired)
            {
                if (string.IsNullOrEmpty(computerKey) && license.IsLicenseKeyACloudLicense(activationKey))
                {
                    ok = false;
                    needsActivation = true;
                }
                else if (license.ValidateOnServer)
                {
                    // reactivate on Web Server
                    ok = ReactivateKey(computerID);
                }
            }

            if (!ok && needsActivation)
            {
                if (IsCloudBasedFloatingLicense(activationKey))
                {
                    this.activationKey = activationKey;
                    ILicenseInfo licInfo = CheckoutLicense(out string message);
                    if (licInfo.Status != ReturnStatus.rsOK)
                    {
                        ok = false;
                        if (licInfo.ServerErrorCode == EServerErrorCode.ecInvalidActivationKey)
                        {
                            licenseExpired = true;
                        }
                        else
                        {
                            returnMsg = message;
                        }
                    }
                    else
                    {
                        string uData = InitInfo.UserName + ", " + InitInfo.UserDomain;
                        license.SetUserDataInActivationLog(license.DefaultWebServiceUrl, activationKey, computerID, uData, out string licResults);
                        ok = true;
                    }
                }
                else if (IsOnPremiseFloatingLicense(activationKey))
                {
                    onPremiseLicense = true;
                    ok = CheckOutOnPremiseFloatingLicense(out returnMsg);
                }
                else
                {
                    activationCheckRequired = true;
                    ok = ActivateTheLicense(out returnMsg);
                }
            }

            if (string.IsNullOrEmpty(computerID) || string.IsNullOrWhiteSpace(computerID))
            {
                computerID = InitInfo.ComputerId;
            }
            // Update local license file if the "Download License File"
            // property is turned on and license file is missing or obsolete
            if (ok && this.QlmLicenseObject.DownloadLicenseFile)
            {
                ok = VerifyLicenseFile(computerID, out returnMsg);
            }

            if (ok)
            {
                PublishAnalyticsToServer(computerID, InitInfo.UserDomain??"", InitInfo.UserName??"","");
            }

            // check licnese type - if it's a trial license set the isTrialLicense flag.
            switch (license.LicenseType)
            {
                case ELicenseType.eLicenseTypeTrialByComputer:
                case ELicenseType.eLicenseTypeTrialByUser:
                case ELicenseType.eLicenseTypeTrialByIP:
                case ELicenseType.eLicenseTypeTrialByBrowser:
                case ELicenseType.eLicenseTypeTrialGeneric:
                case ELicenseType.eLicenseTypeTrialStart:
                case ELicenseType.eLicenseTypeTrialPerpetual:
                case ELicenseType.eLicenseTypeTrialOnServer:
                    isTrialLicense = true;
                    break;
                default:
                    break;
            }
            Log.WriteInfo($"License:{MaskKey(activationKey)}", GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            Log.WriteInfo($"Is Trial:{IsTrialLicense}", GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            Log.WriteInfo($"Specific license type: {license.LicenseType.ToString()}", GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            Log.WriteInfo($"Is Expired: {LicenseExpired}", GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            Log.WriteInfo($"Days remaining: {EvaluationRemainingDays}", GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            if (onPremiseLicense)
            {
                Log.WriteInfo($"Server:{OnPremiseDbInfo.ServerName}", GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                Log.WriteInfo($"Database:{OnPremiseDbInfo.DatabaseName}", GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                Log.WriteInfo($"Authentication:{OnPremiseDbInfo.AuthenticationType.ToString()}", GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            }
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), activationKey, computerKey, licenseBinding, ok, returnMsg);
            return ok;
        }

        // Shows only the last characters of a key
        private static string MaskKey(string key)
        {
            if (string.IsNullOrEmpty(key) || key.Length <= 4)
            {
                return "****";
            }
            return "****" + key.Substring(key.Length - 4);
        }

        // This function checks out an on premise constrained floating seat.
        internal bool CheckOutOnPremiseFloatingLicense(out string errMsg)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            // Checks out an on-premise (from a local database) floating license. Note that usData is an (optional) 
            // parameter that can be used for analytics later on, to see which end-user uses the product 
            // and on which machine. (Here we send this information when we check out a license)
            string uData = InitInfo.UserName + ", " + InitInfo.UserDomain;
            bool ok = CheckOutOnPremiseLicense(computerID, uData, out errMsg);
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), ok, errMsg);
            return ok;
        }

        // This function returns true if this is a floating license stored on premise. 
        internal bool IsOnPremiseFloatingLicense(string activationKey)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), activationKey);
            bool result = QlmLicenseObject.IsLicenseKeyAFloatingLicense(activationKey);
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), activationKey, result);
            return result;
        }
        internal bool IsOnPremiseFloatingLicense()
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            bool result = IsOnPremiseFloatingLicense(ActivationKey);
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), result.ToString());
            return result;
        }

        // This function returns true if the license is coming from the cloud. 
        internal bool IsCloudBasedFloatingLicense(string activationKey)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), activationKey);
            // The function license.IsFeatureEnabledEx checks to see whether the features has been updated
            // as result of validating the license on the Web Server.
            bool enabledInSettings = QlmLicenseObject.IsLicenseKeyACloudLicense(activationKey);
            bool enabledInFile = QlmLicenseObject.IsFeatureEnabledEx(FEATURE_SET_CLOUD_LICENSE, FEATURE_ID_CLOUD_LICENSE);
            bool result = enabledInSettings || enabledInFile;
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), activationKey, result);
            return result;
        }
        internal bool IsCloudBasedFloatingLicense()
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            bool result = IsCloudBasedFloatingLicense(ActivationKey);
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), result.ToString());
            return result;
        }

        // Checks out a cloud floating lincense
        public override ILicenseInfo CheckoutLicense(out string message)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            Init();
            ILicenseInfo result = Helper.CheckoutLicense(out message);
            Helper.ProcessOrphanedInstances(1);
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), message);
            return result;
        }

        // Checks in a floating lincense
        public bool CheckinFloatingLicense(out string message)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            Init();
            bool ok = false;
            message = "";
            ok = Helper.CheckinLicense(out message);
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), ok, message);
            return ok;
        }
    }
}
