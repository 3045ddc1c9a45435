/*
 * Wraps the Reprise RLM API to check this add-in's product licence out of a licence server, and to
 * roam, return and list the roaming licences of related applications. Every public method first
 * makes sure one RLM handle exists. SetHandle creates it lazily from a .lic file found under the
 * global parameters folder or a fixed shared folder, and handleSet and handleOk remember the
 * outcome. Roaming is steered by setting RLM_ROAM through ReprisePutEnv before a checkout and
 * clearing it afterwards. GetTheLicense stores the product checkout in the license field, and
 * ReleaseLicense, HeartbeatCheckThisLicense and GetRoamingExpiration act on that field, so
 * GetTheLicense must run first.
 */
using static GARVAREN.SharedCode;
using Reprise;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace GARVAREN
{
    internal class GarvarenRepriseManager : ILicenseManager
    {
        #region Fields

        /// <summary>
        /// Passed to rlm_init as the program path; "." is the current working directory.
        /// </summary>
        private const string ProgPath = ".";

        /// <summary>
        /// Number of licences requested per product checkout in SetLicense; the roaming methods
        /// pass their own 1.
        /// </summary>
        private const int count = 1;

        private string _LfPath;
        /// <summary>
        /// handleSet means SetHandle has run, and handleOk holds its result. Every method tests
        /// handleSet first, so a failed SetHandle is not retried until ReleaseLicense clears
        /// handleSet; until then the methods hand back handleErrMsg.
        /// </summary>
        private bool handleSet = false;
        private bool handleOk = false;
        /// <summary>
        /// Handle from rlm_init, used for every checkout, error string and rlm_log call.
        /// </summary>
        private IntPtr _handle;
        /// <summary>
        /// Latest product checkout from SetLicense; each GetTheLicense attempt replaces it, and
        /// ReleaseLicense, HeartbeatCheckThisLicense and GetRoamingExpiration act on it.
        /// </summary>
        private IntPtr license;
        /// <summary>
        /// Set to true when LicenseFolder falls back to DefaultFolder.
        /// </summary>
        private bool UseDefaultLicense = false;
        private const string DefaultLicense = "CUSTOMER GARVAREN_EXTERNAL isv=ISV_NAME server=license.example port=5053 password=PASSWORD_PLACEHOLDER";

        #endregion Fields

        #region Properties

        /// <summary>
        /// Builds &lt;LicenseFolder&gt;\&lt;AsmName&gt;.lic once and caches it, so the first read
        /// also runs the folder search in LicenseFolder. AsmName is used as given, spaces included,
        /// unlike Prod.
        /// </summary>
        private string LfPath
        {
            get
            {
                if (string.IsNullOrEmpty(_LfPath) || string.IsNullOrWhiteSpace(_LfPath))
                {
                    Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                    _LfPath = Path.Combine(LicenseFolder, AsmName + ".lic");
                    Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString(), _LfPath);
                }
                return _LfPath;
            }
        }

        /// <summary>
        /// Runs SetHandle on the first read after handleSet is cleared and returns _handle even if
        /// that failed, so callers test handleOk before relying on it.
        /// </summary>
        private IntPtr Handle
        {
            get
            {
                if (!handleSet)
                {
                    handleOk = SetHandle();
                    handleSet = true;
                }

                return _handle;
            }
        }

        private string _defaultFolder;

        /// <summary>
        /// Fixed fallback folder, used when the global parameters path has no .lic for this
        /// application.
        /// </summary>
        private string DefaultFolder
        {
            get
            {
                if (string.IsNullOrEmpty(_defaultFolder) || string.IsNullOrWhiteSpace(_defaultFolder))
                {
                    _defaultFolder = @"C:\Program Files (x86)\Common Files\Dalderio\GARVAREN\Shared";
                }
                return _defaultFolder;
            }
        }

        private string _licenseFolder;

        /// <summary>
        /// Uses the LICENSES folder under MyMwPdmApi.GlobalParametersPath only when
        /// &lt;AsmName&gt;.lic exists there; otherwise it uses DefaultFolder without checking for
        /// the file, and SetHandle finds out whether it exists. The choice is cached for the life
        /// of the object, so a file added later is not seen.
        /// </summary>
        public string LicenseFolder
        {
            get
            {
                if (string.IsNullOrEmpty(_licenseFolder) || string.IsNullOrWhiteSpace(_licenseFolder))
                {
                    Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                    _licenseFolder = Path.Combine(MyMwPdmApi.GlobalParametersPath, "LICENSES");
                    if (!System.IO.File.Exists(Path.Combine(_licenseFolder, AsmName + ".lic")))
                    {
                        UseDefaultLicense = true;
                        _licenseFolder = DefaultFolder;
                    }
                    Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString(), _licenseFolder);
                }
                return _licenseFolder;
            }
        }

        /// <summary>
        /// Same path as LfPath, cached on its own; SetHandle opens this one.
        /// </summary>
        private string LicenseFile
        {
            get
            {
                if (string.IsNullOrEmpty(_licenseFile) || string.IsNullOrWhiteSpace(_licenseFile))
                {
                    _licenseFile = Path.Combine(LicenseFolder, AsmName + ".lic");
                }
                return _licenseFile;
            }
        }

        /// <summary>
        /// Names that GetCurrentlyRoamingApplications walks; each one serves both as an RLM product
        /// name and as the assembly file name for GetAppVersion.
        /// </summary>
        public List<string> RoamingApplications
        {
            get { return _roamingApps; }
        }

        #endregion Properties

        #region Others

        /// <summary>
        /// Prod is the RLM product name and Ver the version asked for in SetLicense; both come from
        /// the constructor.
        /// </summary>
        private string Prod = "";
        private string Ver = "";
        private string AsmName = "";
        /// <summary>
        /// Reason SetHandle failed, returned as errMsg by the public methods.
        /// </summary>
        private string handleErrMsg = "";
        private string _licenseFile = "";

        private List<string> _roamingApps = new List<string>();

        #endregion Others

        #region Methods

        /// <summary>
        /// Prod lower-cases appName and turns spaces into underscores, e.g. "Pipe Tool" becomes
        /// "pipe_tool"; ver goes to rlm_checkout unchanged. appName must not be null, since ToLower
        /// is called on it. No RLM call is made here.
        /// </summary>
        public GarvarenRepriseManager(string appName, string ver)
        {
            AsmName = appName;
            Prod = AsmName.ToLower().Replace(" ", "_");
            Ver = ver;
        }

        /// <summary>
        /// Roams another application's licence: RLM_ROAM is set to DaysToRoam (14 gives
        /// "RLM_ROAM=14"), and that application is checked out at the Major.Minor version of its
        /// assembly. Returns true only when rlm_license_stat returns 0. Otherwise errMsg holds
        /// RLM's error text, a fixed message, or handleErrMsg when no handle could be made.
        /// </summary>
        public bool CheckOutRoamingLicense(string AppToCheckOut, int DaysToRoam, out string errMsg)
        {
            Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString(), AppToCheckOut + "|" + DaysToRoam.ToString());

            bool success = false;
            errMsg = "";

            // Same lazy set-up as the Handle property, done here so handleOk is current before it
            // is tested.
            if (!handleSet)
            {
                handleOk = SetHandle();
                handleSet = true;
            }

            if (handleOk)
            {
                // Only 0 counts as success, so the -1 that ReprisePutEnv returns after an
                // exception also skips the checkout.
                if (ReprisePutEnv("RLM_ROAM=" + DaysToRoam.ToString()) == 0)
                {
                    IntPtr lic = new IntPtr();
                    int stat = -999;
                    bool error = false;
                    // An empty string means the assembly was missing or would not load, and no
                    // checkout is tried then.
                    string appVer = GetAppVersion(AppToCheckOut);
                    if (appVer != "")
                    {
                        try
                        {
                            // The result is judged by rlm_license_stat below; this catch only
                            // covers exceptions thrown by the call itself.
                            lic = RLM.rlm_checkout(Handle, AppToCheckOut, appVer, 1);
                        }
                        catch (Exception ex)
                        {
                            error = true;
                            Log.WriteError(ex, "Exception rlm_checkout", this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                        }

                        if (!error)
                        {
                            stat = RLM.rlm_license_stat(lic);
                            if (stat == 0)
                            {
                                success = true;
                            }
                            else
                            {
                                Log.WriteError("Unable to checkout roaming license for application " + AppToCheckOut +
                                    ": " + stat.ToString(), this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                                // rlm_errstring gets a 512-byte buffer for the message that goes
                                // with this handle's failed status.
                                errMsg = RLM.marshalToString(RLM.rlm_errstring(lic, Handle, new Byte[512]));
                            }
                        }
                    }
                    else
                    {
                        Log.WriteError("Unable to checkout roaming license for application " + AppToCheckOut +
                            ": Unable to determine application version", this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                        errMsg = "Unable to determine application version";
                    }
                }
                else
                {
                    errMsg = "Unable to set RLM_ROAM";
                }

                // Cleared on every path once the handle is good, so the roam days asked for here
                // do not reach later checkouts.
                ReprisePutEnv("RLM_ROAM=");
            }
            else
            {
                errMsg = handleErrMsg;
            }

            Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString(), AppToCheckOut + "|" + DaysToRoam.ToString() + "|" +
                success.ToString() + "|" + errMsg);

            return success;
        }

        /// <summary>
        /// Returns a roamed licence early: under RLM_ROAM=-1 the application is checked out again
        /// and, when its status is 0, checked in. Success rests only on rlm_checkin not throwing;
        /// the status read after it is just logged. Version lookup and error reporting work as in
        /// CheckOutRoamingLicense.
        /// </summary>
        public bool CheckInRoamingLicense(string AppToCheckIn, out string errMsg)
        {
            Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString(), AppToCheckIn ?? "");

            bool success = false;
            errMsg = "";

            if (!handleSet)
            {
                handleOk = SetHandle();
                handleSet = true;
            }

            if (handleOk)
            {
                if (ReprisePutEnv("RLM_ROAM=-1") == 0)
                {
                    IntPtr lic = new IntPtr();
                    int stat = -999;
                    bool error = false;
                    string appVer = GetAppVersion(AppToCheckIn);
                    if (appVer != "")
                    {
                        try
                        {
                            lic = RLM.rlm_checkout(Handle, AppToCheckIn, appVer, 1);
                        }
                        catch (Exception ex)
                        {
                            error = true;
                            Log.WriteError(ex, "Exception rlm_checkout", this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                        }

                        if (!error)
                        {
                            // make sure the roaming license is active.
                            stat = RLM.rlm_license_stat(lic);
                            Log.WriteDebug("After returning roaming license stat is: " + stat.ToString(), this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());

                            if (stat == 0)
                            {
                                try
                                {
                                    // Hands the roamed licence back; a throw here marks the call
                                    // as failed.
                                    RLM.rlm_checkin(lic);
                                }
                                catch (Exception ex)
                                {
                                    error = true;
                                    Log.WriteError(ex, "Exception rlm_checkin", this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                                }

                                if (!error)
                                {
                                    stat = RLM.rlm_license_stat(lic);
                                    Log.WriteDebug("After check-in license stat is: " + stat.ToString(), this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                                    success = true;
                                }
                            }
                            else
                            {
                                Log.WriteError("Unable to get roaming license for application " + AppToCheckIn +
                                    ": " + stat.ToString(), this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                                errMsg = RLM.marshalToString(RLM.rlm_errstring(lic, Handle, new Byte[512]));
                            }
                        }
                    }
                    else
                    {
                        Log.WriteError("Unable to get roaming license for application " + AppToCheckIn +
                            ": Unable to determine application version", this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                        errMsg = "Unable to determine application version.";
                    }
                }
                else
                {
                    errMsg = "Unable to set RLM_ROAM";
                }

                // Cleared on every path once the handle is good, as in CheckOutRoamingLicense.
                ReprisePutEnv("RLM_ROAM=");
            }
            else
            {
                errMsg = handleErrMsg;
            }

            Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString(), AppToCheckIn + "|" + success.ToString() + "|" + errMsg);

            return success;
        }

        /// <summary>
        /// Builds a new list of the RoamingApplications whose licence roams on this machine. Under
        /// RLM_ROAM=0 each one is checked out, kept when its status is 0 and rlm_license_roaming
        /// returns 1, and then checked in again. A missing version or an exception for one
        /// application is logged at debug level and the loop goes on. With no handle, or when
        /// RLM_ROAM cannot be set, the list is empty.
        /// </summary>
        public List<string> GetCurrentlyRoamingApplications()     // a list of currently roaming apps
        {
            Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());

            List<string> roamingApps = new List<string>();

            if (!handleSet)
            {
                handleOk = SetHandle();
                handleSet = true;
            }

            if (handleOk)
            {
                if (ReprisePutEnv("RLM_ROAM=0") == 0)
                {
                    foreach (string app in RoamingApplications)
                    {
                        string AppVer = GetAppVersion(app);
                        if (AppVer != "")
                        {
                            try
                            {
                                Log.WriteDebug("about to get roaming license for application: " + app + "|" + AppVer, this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                                IntPtr lic = RLM.rlm_checkout(Handle, app, AppVer, 1);
                                int stat = RLM.rlm_license_stat(lic);
                                Log.WriteDebug("Stat for roaming app: " + app + " = " + stat.ToString(), this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                                if (stat == 0)
                                {
                                    // Only exactly 1 counts as roaming; the licence is checked in
                                    // either way.
                                    int iRoam = RLM.rlm_license_roaming(lic);
                                    Log.WriteDebug("iRoam for roaming app: " + app + " = " + iRoam.ToString(), this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                                    if (iRoam == 1)
                                    {
                                        roamingApps.Add(app);
                                    }
                                    // Reached only when the status was 0, so only a successful
                                    // checkout is checked back in.
                                    RLM.rlm_checkin(lic);
                                }
                            }
                            catch (Exception ex)
                            {
                                Log.WriteDebug("Unable to get roaming license " + app + ": " + ex.Message, this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                            }
                        }
                        else
                        {
                            Log.WriteDebug("Unable to get roaming license " + app + ": Unable to get app version", this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                        }
                    }
                    // Reset only in this branch, since RLM_ROAM was set only when the outer putenv
                    // returned 0.
                    ReprisePutEnv("RLM_ROAM=");
                }
                else
                {
                    Log.WriteError("Unable to set RLM_ROAM=0", this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                }
            }

            Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString(), roamingApps.Count.ToString());

            return roamingApps;
        }

        /// <summary>
        /// Reads the expiry of the license field, so it describes the last checkout from
        /// GetTheLicense and must follow one.
        /// </summary>
        public string GetRoamingExpiration()
        {
            return RLM.marshalToString(RLM.rlm_license_exp(license));
        }

        /// <summary>
        /// Checks the product out and tries other roam settings on failure. With roaming enabled
        /// the tries are RLM_ROAM=0, then -1, then cleared; without it there is one try under the
        /// current setting, then one with it cleared. DaysToExpire comes from the try that
        /// succeeds, while licStatus, licType and rlmStat reflect the last try made. For example,
        /// with roaming on, a first try failing with stat -14 and a second one succeeding gives
        /// true and the second try's days.
        /// </summary>
        public bool GetTheLicense(bool enableRoamingLicenses, out GarvarenLicenseStatus licStatus, out GarvarenLicenseType licType,
            out int DaysToExpire, out string errMsg, out int rlmStat)
        {
            Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());

            bool success = false;
            licStatus = GarvarenLicenseStatus.Undefined;
            licType = GarvarenLicenseType.Undefined;
            errMsg = "";
            DaysToExpire = -1;
            rlmStat = -999;

            if (!handleSet)
            {
                handleOk = SetHandle();
                handleSet = true;
            }

            if (handleOk)
            {
                if (enableRoamingLicenses)
                {
                    // Set before the first try only; its return value is not checked.
                    ReprisePutEnv("RLM_ROAM=0");
                }

                int days;
                if (!GetRepriseLicense(out licStatus, out licType, out days, out rlmStat))
                {
                    if (enableRoamingLicenses)
                    {
                        // Attempt to get roaming license
                        ReprisePutEnv("RLM_ROAM=-1");
                        int days2;
                        if (!GetRepriseLicense(out licStatus, out licType, out days2, out rlmStat))
                        {
                            // We've failed completely.. Disable it..
                            ReprisePutEnv("RLM_ROAM=");
                            int days3;
                            if (GetRepriseLicense(out licStatus, out licType, out days3, out rlmStat))
                            {
                                success = true;
                                DaysToExpire = days3;
                            }
                        }
                        else
                        {
                            success = true;
                            DaysToExpire = days2;
                        }
                    }
                    else
                    {
                        ReprisePutEnv("RLM_ROAM=");
                        int days3;
                        if (GetRepriseLicense(out licStatus, out licType, out days3, out rlmStat))
                        {
                            success = true;
                            DaysToExpire = days3;
                        }
                    }
                }
                else
                {
                    success = true;
                    DaysToExpire = days;
                }

                // Clears RLM_ROAM whichever try won, so the next call starts from an empty
                // setting.
                ReprisePutEnv("RLM_ROAM=");
            }
            else
            {
                // No checkout is tried without a handle. The status becomes NoLicenseFile when
                // handleErrMsg reads NO FOLDER in any letter case or the file at LfPath is
                // missing, and otherwise stays Undefined.
                errMsg = handleErrMsg;
                if (handleErrMsg.ToUpper() == "NO FOLDER" || !File.Exists(LfPath))
                {
                    licStatus = GarvarenLicenseStatus.NoLicenseFile;
                }
            }

            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), success.ToString() + "|" +
                licStatus.ToString() + "|" + licType.ToString());

            return success;
        }

        /// <summary>
        /// Checks the product licence in and closes the handle; clearing handleSet makes the next
        /// call run SetHandle again. An exception from any of these RLM calls gives false, with
        /// errMsg left empty.
        /// </summary>
        public bool ReleaseLicense(out string errMsg)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());

            bool success = false;
            errMsg = "";

            try
            {
                RLM.rlm_checkin(license);
                int stat = RLM.rlm_license_stat(license);
                Log.WriteDebug("After check-in license stat is: " + stat.ToString(), GetType().FullName, MethodBase.GetCurrentMethod().ToString());

                RLM.rlm_close(Handle);
                handleSet = false;
                success = true;
            }
            catch (Exception ex)
            {
                Log.WriteError(ex, "Unable to check in license", GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            }

            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), success.ToString());

            return success;
        }

        /// <summary>
        /// Asks RLM for the health of the checked-out product licence and returns true only when
        /// the call does not throw and returns 0. After an exception stat is still 0 while the
        /// result is false, so callers must go by the return value.
        /// </summary>
        public bool HeartbeatCheckThisLicense(out int stat)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());

            bool success = false;
            stat = 0;

            bool error = false;

            try
            {
                stat = RLM.rlm_get_attr_health(license);
            }
            catch (Exception ex)
            {
                error = true;
                Log.WriteError(ex, "Unable to run rlm_get_attr_health", GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            }

            if (!error && stat == 0)
            {
                success = true;
            }

            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), new object[] { success, stat });

            return success;
        }

        /// <summary>
        /// Makes one checkout through SetLicense and turns it into a status and type. A success is
        /// RLM_Roaming when rlm_license_roaming returns 1 and RLM_Floating otherwise, and a
        /// floating checkout also sends user, machine, location and time-zone text to the server
        /// through rlm_log. A failure maps a few RLM codes to statuses through the switch and
        /// leaves Undefined for the rest.
        /// </summary>
        private bool GetRepriseLicense(out GarvarenLicenseStatus licStatus, out GarvarenLicenseType licType, out int daysToExp,
            out int rlmStat)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());

            bool success = false;
            licStatus = GarvarenLicenseStatus.Undefined;
            licType = GarvarenLicenseType.Undefined;
            string errMsg = "";
            daysToExp = -1;

            int stat;
            int daysToExpire;
            if (SetLicense(out stat, out daysToExpire, out errMsg))
            {
                success = true;
                licStatus = GarvarenLicenseStatus.Activated;
                daysToExp = daysToExpire;
                if (RLM.rlm_license_roaming(license) == 1)
                {
                    licType = GarvarenLicenseType.RLM_Roaming;
                    //License will get checked back in when application closes'
                    string exp = RLM.marshalToString(RLM.rlm_license_exp(license));
                    Log.WriteInfo("Roaming License Expires: " + exp);
                }
                else
                {
                    IntPtr serverPtr = RLM.rlm_license_server(license);
                    licType = GarvarenLicenseType.RLM_Floating;

                    string country = RegionAndLanguageHelper.GetMachineCurrentLocation(9);
                    string TimeZone = TimeZoneInfo.Local.ToString();
                    string IsDaylightSavings = TimeZoneInfo.Local.IsDaylightSavingTime(DateTime.Now).ToString();
                    string userName = Environment.UserName;
                    string computerName = Environment.MachineName;
                    string userInfo = "user: " + userName + "   computer name: " + computerName +
                        "   country: " + country + "   TimeZone2: " + TimeZone +
                        "   Is Daylight Savings: " + IsDaylightSavings;
                    RLM.rlm_log(Handle, userInfo);
                    Log.WriteInfo("Floating License: " + userInfo);
                    Log.WriteInfo("Server ID: " + serverPtr.ToString());
                }
            }
            else
            {
                // License not OK..  Determine reason
                switch (stat)
                {
                    case -14:
                    case -22:
                        licStatus = GarvarenLicenseStatus.NoMoreLicenses;
                        break;

                    case -6:
                    case -3:
                        licStatus = GarvarenLicenseStatus.InvalidLicense;
                        break;

                    case -31:
                        licStatus = GarvarenLicenseStatus.TooManyRoaming;
                        break;
                }
                // rlm_errstring takes the handle, so the text is read only when handleOk is true.
                if (handleOk)
                {
                    errMsg = RLM.marshalToString(RLM.rlm_errstring(license, Handle, new byte[512]));
                }
            }

            // A missing .lic overrides any status the switch chose; stat -14 with no file gives
            // NoLicenseFile rather than NoMoreLicenses.
            if (!success && !File.Exists(LfPath))
            {
                licStatus = GarvarenLicenseStatus.NoLicenseFile;
            }

            // Raw SetLicense status, which is -999 when the checkout threw or no handle existed.
            rlmStat = stat;

            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), success.ToString() + "|" +
                licStatus.ToString() + "|" + licType.ToString());

            return success;
        }

        /// <summary>
        /// This does a rlm_putenv then returns the result
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        private int ReprisePutEnv(string str)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), str);

            // Returned when rlm_putenv throws; callers compare the result with 0, so it reads as
            // failure.
            int success = -1;

            try
            {
                success = RLM.rlm_putenv(str);
            }
            catch (Exception ex)
            {
                Log.WriteError(ex, "rlm_putenv error", GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            }

            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), str + "|" + success.ToString());

            return success;
        }

        private string GetAppVersion(string appName)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), appName ?? "");

            var ver = "";
            var ext = ".dll";   // harmonics projects are dlls

            var fqPath = Path.Combine(General_Library.GetDaldeRioSharedFolder(), appName + ext);
            if (!File.Exists(fqPath))
            {
                ext = ".exe";   // we don't fall back on a re-do.. So if it's here it will exist..
                fqPath = Path.Combine(General_Library.GetDaldeRioSharedFolder(), appName + ext);
            }

            if (File.Exists(fqPath))
            {
                Assembly appAssy = null;
                try
                {
                    appAssy = Assembly.LoadFrom(fqPath);
                }
                catch (Exception ex)
                {
                    appAssy = null;
                    Log.WriteError(ex, "Exception Assembly.LoadFrom(" + fqPath + ")", GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                }

                if (appAssy != null)
                {
                    // Build and revision are dropped, so the version asked of RLM changes only
                    // when major or minor does.
                    ver = (appAssy.GetName().Version.Major).ToString() + "." + (appAssy.GetName().Version.Minor).ToString();
                }
            }
            else
            {
                Log.WriteError("Application not found: " + fqPath, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            }

            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), appName + "|" + ver);

            return ver;
        }

        /// <summary>
        /// Opens the RLM handle from LicenseFile and returns true only when the file exists,
        /// rlm_init does not throw and rlm_stat on the handle is 0. Each failure leaves its reason
        /// in handleErrMsg, e.g. "NO LICENSE FILE" when the file is absent.
        /// </summary>
        private bool SetHandle()
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());

            bool success = true;

            // Dim license As New rlm_handle   no way to get a license from a handle, nor is there a way to create a handle from a license

                if (File.Exists(LicenseFile))
                {
                    try
                    {
                        Log.WriteDebug("about to attempt to set the handle: " + LicenseFile);
                        _handle = RLM.rlm_init(LicenseFile, ProgPath, null);
                    }
                    catch (Exception ex)
                    {
                        success = false;
                        handleErrMsg = ex.Message;
                        Log.WriteFatal(ex, "Unable to initialize connection to license manager: " + LicenseFolder, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                    }

                    if (success)
                    {
                        int stat = RLM.rlm_stat(_handle);
                        if (stat != 0)
                        {
                            success = false;
                            handleErrMsg = RLM.marshalToString(_handle);
                            Log.WriteError("rlm_init returns: " + stat.ToString(), GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                        }
                        else
                        {
                            success = true;
                        }
                    }
                }
                else
                {
                    success = false;
                    handleErrMsg = "NO LICENSE FILE";
                }

            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), success.ToString());

            return success;
        }

        /// <summary>
        /// Checks out Prod at Ver, count licences at a time, into the license field, replacing what
        /// it held, and reads the days to expiry. Success means rlm_license_stat returned 0. An
        /// exception resets stat to -999, the same value left when there is no handle, and errMsg
        /// is filled only in that no-handle case.
        /// </summary>
        private bool SetLicense(out int stat, out int daysToExpire, out string errMsg)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), Prod + "|" + Ver + "|" + count.ToString());

            bool success = false;
            stat = -999;
            errMsg = "";
            daysToExpire = -1;

            if (!handleSet)
            {
                handleOk = SetHandle();
                handleSet = true;
            }

            if (handleOk)
            {
                try
                {

                    Log.WriteDebug("About to call rlm_checkout..", GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                    // Overwrites license even when this checkout fails, so a failed retry in
                    // GetTheLicense leaves that failed handle in the field.
                    license = RLM.rlm_checkout(Handle, Prod, Ver, count);
                    Log.WriteDebug("About to call rlm_license_stat..", GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                    stat = RLM.rlm_license_stat(license);
                    Log.WriteDebug("About to get days to license exp");
                    // Read even when stat is non-zero; GetRepriseLicense passes it on only after a
                    // success.
                    daysToExpire = RLM.rlm_license_exp_days(license);

                    Log.WriteDebug("Done with RLM calls...", GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                }
                catch (Exception ex)
                {
                    stat = -999;
                    Log.WriteError(ex, "Exception during RLM checkout  " + Prod + "|" + Ver + "|" + count.ToString(), GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                }
                if (stat != 0)
                {
                    success = false;

                    // These two codes skip the error-string lookup and are logged at debug level
                    // only.
                    if (stat == -34 || stat == -28)
                    {
                        Log.WriteDebug("rlm_checkout status: " + stat.ToString() + ": this usually happens on the intial license checkout");
                    }
                    else
                    {
                        var msg = RLM.marshalToString(RLM.rlm_errstring(license, Handle, new byte[512]));
                        // A message containing this phrase, in any letter case, is logged as
                        // roaming disabled rather than as a failed checkout.
                        if (msg.ToUpper().IndexOf("ROAM DATA READ ERROR") > 0)
                        {
                            Log.WriteWarn("Roaming Licenses Disabled", GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                        }
                        else
                        {
                            Log.WriteWarn("rlm_checkout failed: stat: " + stat.ToString() + "  msg: " + msg, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                        }
                    }
                }
                else
                {
                    success = true;
                }
            }
            else
            {
                errMsg = handleErrMsg;
            }

            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), Prod + "|" + Ver + "|" +
                count.ToString() + "|" + success.ToString() + "|" + stat.ToString());

            return success;
        }

        #endregion Methods
    }
}
