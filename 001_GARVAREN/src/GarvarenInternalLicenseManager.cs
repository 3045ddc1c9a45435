/*
 * Manages one application's license session. The constructor reads the application's .lic file for
 * roaming permission and a parameter file for heartbeat and roaming settings, both found in the
 * folder reported by a lazily created license manager. RetrieveLicense asks that manager for a
 * license; for a floating license it starts a repeating timer whose ticks count consecutive failed
 * heartbeats and log a warning past the limit. ReleaseLicense returns a floating license and
 * clears the stored status and type. SaveSettings writes settings back in the same KEY value form
 * that the loader parses.
 */
using Reprise;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Timers;

namespace GARVAREN
{
    internal class GarvarenInternalLicenseManager
    {
        private ILicenseManager _licenseManager;
        /// <summary>
        /// Created on first access from AsmName and Ver, so those two fields must be set before
        /// anything touches this property. The constructor assigns them before loading files for
        /// that reason.
        /// </summary>
        private ILicenseManager MyLicenseManager
        {
            get
            {
                if (_licenseManager == null)
                {
                    _licenseManager = new GarvarenRepriseManager(AsmName, Ver);
                }
                return _licenseManager;
            }
        }
        #region constants
        private const bool EnableLicenseCheck = true;
        private const bool EnableExpirationCheck = false;
        private const string ExpirationDate = "10/31/2020";
        private const bool enableHeartBeats = true;
        private const bool allowAdminControlHeartBeatInterval = true;
        private const bool allowAdminControlMaxMissedHeartBeats = true;
        /// <summary>
        /// Default and upper bound for MAX_MISSED_HEART_BEATS. The loader accepts
        /// minMaxMissedHeartBeats..maxMaxMissedHeartBeats and otherwise keeps the default.
        /// </summary>
        private const int defaultMaxMissedHeartBeats = 3;
        /// <summary>
        /// Serves both as the default HEART_BEAT_INTERVAL and as the minutes-to-seconds multiplier
        /// when the heartbeat timer is built.
        /// </summary>
        private const int defaultHeartBeatInterval = 60;
        private const int minMaxMissedHeartBeats = 1;
        private const int maxMaxMissedHeartBeats = 10;
        private const bool enableRoamingLicenses = false;
        private const bool allowAdminControlMaxRoamingDays = true;
        /// <summary>
        /// Default for MAX_ROAMING_DAYS. The loader accepts 1..maxMaxRoamingDays and otherwise
        /// keeps this default.
        /// </summary>
        private const int defaultMaxRoamingDays = 14;
        private const int maxMaxRoamingDays = 30;
        #endregion constants
        /// <summary>
        /// Created only when RetrieveLicense gets a floating license; it stays null for every other
        /// license type.
        /// </summary>
        private System.Timers.Timer HeartBeatTimer;
        /// <summary>
        /// Counts consecutive failed heartbeats. It is reset to zero on any successful heartbeat
        /// and is written from the timer's callback thread.
        /// </summary>
        private int MissedHeartBeats;
        /// <summary>
        /// Only logs a warning. The license, the timer and the counter are left as they are, so the
        /// warning repeats on every further failed tick.
        /// </summary>
        private void MaxMissedHeartBeatsReached()
        {
            SharedCode.Log.WriteWarn("MAX NUMBER OF MISSED HEARTBEATS REACHED!!!", this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }
        private string AsmName = "";
        private string Ver = "";

        private const string GlobalParFileName = "GARVAREN_Licenses.PAR";
        private bool LicenseParametersLoaded = false;
        private GarvarenLicenseStatus _lstatus = GarvarenLicenseStatus.Undefined;
        private GarvarenLicenseType _lType = GarvarenLicenseType.Undefined;
        private int _maxMissedHeartBeats;
        /// <summary>
        /// Only these HEART_BEAT_INTERVAL values are accepted from the parameter file. Any other
        /// integer is logged along with this list, and the default is kept.
        /// </summary>
        private readonly List<int> okHbs = new List<int>() { 5, 7, 10, 30, 60, 120, 180, 240 };
        private int _hbInterval;
        private int _maxRoamingDays;
        /// <summary>
        /// Set to true by LoadLicenses when any RLM_ROAM token appears in the license file, and
        /// never set back to false.
        /// </summary>
        private bool _allowRaom = false;
        /// <summary>
        /// Stays 30 unless the license file enables roaming and carries a positive MAX_ROAM value.
        /// </summary>
        private int _maxRoamDaysInLicense = 30;
        private string _licenseParFile;

        internal readonly string ContactName = "The GARVAREN Sales Department";
        internal readonly string ContactEmail = "sales@vendor.example";
        /// <summary>
        /// LoadLicenses runs before LoadLicenseParFile. Both create the inner manager through
        /// MyLicenseManager, which is why AsmName and Ver are assigned first.
        /// </summary>
        public GarvarenInternalLicenseManager(string appName, string ver)
        {
            AsmName = appName;
            Ver = ver;
            LoadLicenses();
            LoadLicenseParFile();
        }

        internal GarvarenLicenseStatus LicenseStatus
        {
            get
            {
                return _lstatus;
            }
        }

        internal GarvarenLicenseType LicenseType
        {
            get
            {
                return _lType;
            }
        }

        internal int MaxMissedHeartBeats
        {
            get
            {
                // The constructor has already loaded the parameters, so this reload normally never
                // runs; it only guards reads made before that load.
                if (!LicenseParametersLoaded)
                {
                    LoadLicenseParFile();
                }
                return _maxMissedHeartBeats;
            }
        }

        internal int HeartBeatInterval
        {
            get
            {
                if (!LicenseParametersLoaded)
                {
                    LoadLicenseParFile();
                }
                return _hbInterval;
            }
            // Sets the in-memory value only, without the okHbs check the loader applies.
            // SaveSettings is what persists it.
            set
            {
                _hbInterval = value;
            }
        }

        internal int MaxRoamingDays
        {
            get
            {
                if (!LicenseParametersLoaded)
                {
                    LoadLicenseParFile();
                }
                return _maxRoamingDays;
            }
            // Sets the in-memory value without the 1..maxMaxRoamingDays check. SaveSettings writes
            // it only when roaming is allowed.
            set
            {
                _maxRoamingDays = value;
            }
        }

        internal string RoamingExp
        {
            get
            {
                // "NA" is returned for every type except RLM_Roaming, so callers can show it
                // directly.
                string rez = "NA";
                if (LicenseType == GarvarenLicenseType.RLM_Roaming)
                {
                    rez = MyLicenseManager.GetRoamingExpiration();
                }
                return rez;
            }
        }

        internal bool AllowRoam
        {
            get
            {
                return _allowRaom;
            }
        }

        internal int MaxRoamDaysInLicense
        {
            get
            {
                return _maxRoamDaysInLicense;
            }
        }

        #region methods
        /// <summary>
        /// The path is built once, as the manager's LicenseFolder plus GARVAREN_Licenses.PAR, and
        /// cached for later reads and writes.
        /// </summary>
        private string LicenseParFile
        {
            get
            {
                if ((string.IsNullOrEmpty(_licenseParFile)) || (string.IsNullOrWhiteSpace(_licenseParFile)))
                {
                    SharedCode.Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                    _licenseParFile = Path.Combine(MyLicenseManager.LicenseFolder, GlobalParFileName);
                    SharedCode.Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                }
                return _licenseParFile;
            }
        }
        /// <summary>
        /// Gets a license from the inner manager. It returns true when that succeeds and passes
        /// back the days to expiry and the raw status code. Status and type are stored in fields,
        /// so LicenseType and ReleaseLicense reflect this call.
        /// </summary>
        internal bool RetrieveLicense(out int daysTillExpires, out int stat)
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            bool hasLic = false;
            // The status is reset first, so a failed attempt never leaves an earlier success
            // visible.
            _lstatus = GarvarenLicenseStatus.Undefined;
            daysTillExpires = -1;
            string errMsg = "";
            stat = 0;

            int temp;
            int temp2;
            // The manager writes the status and type straight into the fields. LicenseType, read
            // below, therefore already reflects this attempt.
            bool worked = MyLicenseManager.GetTheLicense(false, out _lstatus, out _lType, out temp, out errMsg, out temp2);

            daysTillExpires = temp;
            stat = temp2;

            if (worked)
            {
                hasLic = true;
                if (LicenseType == GarvarenLicenseType.RLM_Floating)
                {
                    HeartBeatTimer = new System.Timers.Timer();
                    // The file value counts as minutes. The default of 60 gives 60 * 60 * 1000 =
                    // 3,600,000 ms (one hour), and a setting of 5 gives 300,000 ms.
                    HeartBeatTimer.Interval = HeartBeatInterval * defaultHeartBeatInterval * 1000;
                    HeartBeatTimer.Elapsed += LicenseHeartBeatCheck;
                    // With AutoReset the timer keeps firing. Elapsed runs on a thread-pool thread,
                    // separate from the caller.
                    HeartBeatTimer.AutoReset = true;
                    HeartBeatTimer.Enabled = true;
                }
            }
            else
            {
                // Chooses a user-facing text for four known failure statuses; for any other status
                // the text from the manager is kept.
                switch (LicenseStatus)
                {
                    case GarvarenLicenseStatus.NoLicenseFile:
                        errMsg = "You do not have a valid license to run this software.  Please contact " + ContactName + " at " + ContactEmail + " in regards to getting a trial license.";
                        break;
                    case GarvarenLicenseStatus.NoMoreLicenses:
                        errMsg = "There are no more available floating licenses for this application.  Please try again later.";
                        break;
                    case GarvarenLicenseStatus.OfflineLicenseExpired:
                        errMsg = "The roaming period has expired.  Please connect to the floating license server to get a floating license or check out a roaming license.";
                        break;
                    case GarvarenLicenseStatus.TooManyRoaming:
                        errMsg = "There are no more roaming licenses available.";
                        break;
                }
            }
            SharedCode.Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString(), hasLic.ToString() + "|" + _lstatus.ToString());
            return hasLic;
        }

        /// <summary>
        /// Returns false only when a floating release fails. Every other path returns true after
        /// clearing the status and type.
        /// </summary>
        internal bool ReleaseLicense()
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            bool rez = true;
            //no need to release license if already released or if trial.
            if (this.LicenseType == GarvarenLicenseType.RLM_Floating)
            {
                //for floating release the license
                string errMsg;
                rez = ReleaseFloatingLicense(out errMsg);
                // On failure the type stays RLM_Floating, so heartbeat ticks keep checking the
                // license that is still held.
                if (!rez)
                {
                    SharedCode.Log.WriteError("Unable to release floating license: " + errMsg, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                }
                else
                {
                    _lstatus = GarvarenLicenseStatus.Undefined;
                    _lType = GarvarenLicenseType.Undefined;
                }
            }
            else //for other licenses no reason to release
            {
                _lstatus = GarvarenLicenseStatus.Undefined;
                _lType = GarvarenLicenseType.Undefined;
            }
            SharedCode.Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString(), rez.ToString());
            return rez;
        }

        /// <summary>
        /// Overwrites the parameter file with the current heartbeat interval and, if roaming is
        /// allowed, the roaming days. The "KEY value" lines match what LoadLicenseParFile parses
        /// back.
        /// </summary>
        internal void SaveSettings()
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            StreamWriter sw = null;
            try
            {
                // Passing false as the append argument truncates any existing file. A failure to
                // open it is logged, and nothing is written.
                sw = new StreamWriter(LicenseParFile, false, Encoding.ASCII);

            }
            catch (Exception exc)
            {
                sw = null;
                SharedCode.Log.WriteError(exc, "Unable to write to options file: " + LicenseParFile, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            }

            if (sw != null)
            {
                sw.WriteLine("HEART_BEAT_INTERVAL " + HeartBeatInterval.ToString());
                // AllowRoam comes from the license file. Without RLM_ROAM there, MAX_ROAMING_DAYS
                // is not saved, and a later load falls back to the default of 14.
                if (AllowRoam) //means user has permission for roaming
                {
                    sw.WriteLine("MAX_ROAMING_DAYS " + MaxRoamingDays.ToString());
                }

                // MAX_MISSED_HEART_BEATS is not written. After a save, the next load uses the
                // default of 3 for it.
                sw.Close();
            }
            SharedCode.Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        internal bool CheckOutRoamingLicense(string Application, int DaysToRoam, out string errMsg)
        {
            return MyLicenseManager.CheckOutRoamingLicense(Application, DaysToRoam, out errMsg);
        }

        internal bool CheckInRoamingLicense(string Application, out string errMsg)
        {
            return MyLicenseManager.CheckInRoamingLicense(Application, out errMsg);
        }

        internal List<string> GetApplicationsAllowedToRoam()
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            SharedCode.Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString(), MyLicenseManager.RoamingApplications.Count.ToString());
            // Returns the manager's RoamingApplications list, which LoadLicenses appends to for
            // each RLM_ROAM token.
            return MyLicenseManager.RoamingApplications;
        }

        internal List<string> GetCurrentlyRoamingApplications()
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            List<string> rez = MyLicenseManager.GetCurrentlyRoamingApplications();
            SharedCode.Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString(), rez.Count.ToString());
            return rez;
        }
        #endregion methods

        #region private methods

        /// <summary>
        /// Compares the current time with ExpirationDate. Network time is used when it can be read,
        /// and the local clock when it cannot. If ExpirationDate fails to parse, the result is not
        /// expired.
        /// </summary>
        private bool ApplicationExpired()
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            bool rez = false;
            DateTime theTime = DateTime.MinValue;
            if (!GetNistTime(ref theTime))
            {
                theTime = DateTime.Now;
            }

            DateTime expDate;

            if ((DateTime.TryParse(ExpirationDate, out expDate)) && (theTime > expDate))
            {
                SharedCode.Log.WriteDebug("Application Expired: Exp Date: " + ExpirationDate, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                rez = true;
            }

            SharedCode.Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString(), rez.ToString());
            return rez;
        }

        /// <summary>
        /// Reads a daytime-protocol reply over TCP port 13 and parses the 17 characters starting at
        /// index 7 as "yy-MM-dd HH:mm:ss" UTC. Any exception, such as no connection, a short reply
        /// or a bad format, is logged; the method then returns false with dTime at MinValue.
        /// </summary>
        private bool GetNistTime(ref DateTime dTime)
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            bool rez = false;
            dTime = DateTime.MinValue;
            string server = "time.nist.gov";
            try
            {
                TcpClient client = new TcpClient(server, 13);
                using (StreamReader sr = new StreamReader(client.GetStream()))
                {
                    string utcDateTimeString = sr.ReadToEnd().Substring(7, 17);
                    // With AssumeUniversal and no AdjustToUniversal, the parsed UTC value comes
                    // back converted to local time. It can therefore be compared with the
                    // DateTime.Now fallback.
                    dTime = DateTime.ParseExact(utcDateTimeString, "yy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
                    rez = true;
                }
            }
            catch (Exception exc)
            {
                SharedCode.Log.WriteError(exc, "Unable to get current date and time from internet: " + server, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            }

            SharedCode.Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString(), rez.ToString() + "|" + dTime.ToString());
            return rez;
        }

        private bool ReleaseFloatingLicense(out string message)
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            bool rez = MyLicenseManager.ReleaseLicense(out message);
            SharedCode.Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString(), rez.ToString());
            return rez;
        }

        /// <summary>
        /// Timer callback, run on a thread-pool thread each time the interval elapses.
        /// </summary>
        private void LicenseHeartBeatCheck(Object source, ElapsedEventArgs e)
        {
            CheckLicenseHeartBeat();
        }

        /// <summary>
        /// Sends one heartbeat only while a floating license is held, so ticks after a successful
        /// release do nothing. Any success resets the failure count.
        /// </summary>
        private void CheckLicenseHeartBeat()
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            if (LicenseType == GarvarenLicenseType.RLM_Floating)
            {
                int firstStat;
                if (!MyLicenseManager.HeartbeatCheckThisLicense(out firstStat)) //error on heart beat
                {
                    IncrementMissedHeartBeats();
                }
                else
                {
                    MissedHeartBeats = 0;
                }

                // Strict greater-than: with the default limit of 3, the warning first appears on
                // the fourth consecutive failure and again on each failure after that.
                if (MissedHeartBeats > MaxMissedHeartBeats)
                {
                    MaxMissedHeartBeatsReached();
                }
            }
            SharedCode.Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        private void IncrementMissedHeartBeats()
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            MissedHeartBeats += 1;
            SharedCode.Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        /// <summary>
        /// Scans the application's .lic file for space-separated tokens. Each RLM_ROAM token
        /// enables roaming and registers the application as roamable. The largest positive
        /// MAX_ROAM=n becomes the roaming cap. A missing folder or an unreadable file leaves the
        /// defaults unchanged.
        /// </summary>
        private void LoadLicenses()
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());

            if (Directory.Exists(MyLicenseManager.LicenseFolder))
            {
                int maxRoam = 0;
                // The search pattern is the exact AsmName plus .lic, so normally at most one file
                // is read.
                foreach (var ff in Directory.GetFiles(MyLicenseManager.LicenseFolder, AsmName + ".lic"))
                {
                    StreamReader sr = null;

                    try
                    {

                        sr = new StreamReader(ff, Encoding.ASCII);

                    }
                    catch (Exception exc)
                    {
                        SharedCode.Log.WriteError(exc, "Unable to read license file: " + ff, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                        sr = null;
                    }

                    if (sr != null)
                    {
                        while (sr.EndOfStream == false)
                        {
                            string lineToRead = sr.ReadLine();
                            if (lineToRead.Length > 0)
                            {
                                lineToRead = lineToRead.Trim();
                                if (lineToRead.Length > 0)
                                {
                                    string[] details = lineToRead.Split(' ');
                                    foreach (var item in details)
                                    {
                                        string data = item.Trim();
                                        if (data.Length > 0)
                                        {
                                            // Case-insensitive. The file's base name is appended
                                            // to RoamingApplications once for every RLM_ROAM token
                                            // found, so two tokens add it twice.
                                            if (data.ToUpper() == "RLM_ROAM")
                                            {
                                                _allowRaom = true;
                                                // For example, C:\Lic\app.lic becomes app.lic and
                                                // then app. A path with no backslash gives an empty
                                                // name.
                                                string appFile = GetFileNameNoExt(GetFileNameFromFullFileName(ff));
                                                MyLicenseManager.RoamingApplications.Add(appFile);
                                            }
                                            else
                                            {
                                                // Tokens without an equals sign yield a single
                                                // element and are skipped. For a=b=c, only a and b
                                                // are used.
                                                string[] vals = data.Split('=');
                                                if (vals.Length > 1)
                                                {
                                                    var param = vals[0];
                                                    var theVal = vals[1];


                                                    if (param.ToUpper() == "MAX_ROAM")
                                                    {
                                                        int iVal;
                                                        if ((int.TryParse(theVal, out iVal)))
                                                        {
                                                            // Keeps the maximum across all MAX_ROAM tokens.
                                                            // MAX_ROAM=7 followed by MAX_ROAM=21 gives 21, while
                                                            // zero, negative or non-numeric values are ignored.
                                                            if ((iVal > 0) && (iVal > maxRoam))
                                                            {
                                                                maxRoam = iVal;
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        sr.Close();
                    }
                }

                // A MAX_ROAM value only applies when RLM_ROAM also appears. Otherwise
                // _maxRoamDaysInLicense stays at 30.
                if ((AllowRoam) && (maxRoam > 0)) //allow roam but no ROAM = default value
                {
                    _maxRoamDaysInLicense = maxRoam;
                }
            }
            SharedCode.Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        /// <summary>
        /// Rebuilds the heartbeat and roaming settings from the parameter file. Every call starts
        /// from the defaults, and each valid line then overrides one setting. Unknown keys and
        /// lines without a space are ignored, and bad values are logged while the default is kept.
        /// </summary>
        private void LoadLicenseParFile()
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            // Resetting first means that a key removed from the file reverts to its default on the
            // next load.
            _maxMissedHeartBeats = defaultMaxMissedHeartBeats;
            _hbInterval = defaultHeartBeatInterval;
            _maxRoamingDays = defaultMaxRoamingDays;

            if (File.Exists(LicenseParFile))
            {
                StreamReader sr = null;

                try
                {

                    sr = new StreamReader(LicenseParFile, Encoding.ASCII);

                }
                catch (Exception exc)
                {
                    sr = null;
                    SharedCode.Log.WriteError(exc, "Unable to read license parameter file " + LicenseParFile, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                }

                if (sr != null)
                {
                    //Format PARM value
                    while (sr.EndOfStream == false)
                    {
                        string lineToRead = sr.ReadLine();
                        if (lineToRead.Length > 0)
                        {
                            // Tabs become spaces, so "heart_beat_interval<TAB>30" splits like
                            // "heart_beat_interval 30". The key is then upper-cased, making
                            // matching case-insensitive.
                            lineToRead = lineToRead.Replace("\t", " ");
                            lineToRead = lineToRead.Trim();
                            if (lineToRead.Length > 0)
                            {
                                // Lines whose first non-blank character is a semicolon are treated
                                // as comments.
                                if (lineToRead.Substring(0, 1) != ";")
                                {
                                    // The line is already trimmed, so spot is either -1 (no value)
                                    // or greater than 0. The key is everything before the first
                                    // space, and the value is the trimmed remainder.
                                    int spot = lineToRead.IndexOf(" ");
                                    if (spot > 0)
                                    {
                                        string lPar = lineToRead.Substring(0, spot);
                                        string lVal = lineToRead.Substring(spot);
                                        lPar = lPar.Trim().ToUpper();
                                        lVal = lVal.Trim();

                                        switch (lPar)
                                        {
                                            case "HEART_BEAT_INTERVAL":
                                                int tempInt;
                                                if (int.TryParse(lVal, out tempInt))
                                                {
                                                    bool goodHb = false;
                                                    // Gathers the allowed values only so they can be
                                                    // logged. On a miss the whole list ends up in the
                                                    // message, for example "5, 7, 10, 30, 60, 120, 180,
                                                    // 240".
                                                    StringBuilder sb = new StringBuilder("");
                                                    foreach (int g in okHbs)
                                                    {
                                                        if (g == tempInt)
                                                        {
                                                            goodHb = true;
                                                            break;
                                                        }
                                                        else
                                                        {
                                                            if (sb.ToString() == "")
                                                            {
                                                                sb.Append(g.ToString());
                                                            }
                                                            else
                                                            {
                                                                sb.Append(", " + g.ToString());
                                                            }
                                                        }
                                                    }

                                                    if (goodHb)
                                                    {
                                                        _hbInterval = tempInt;
                                                    }
                                                    else
                                                    {
                                                        SharedCode.Log.WriteError(lPar + " value is out of range: " + lVal, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                                                        SharedCode.Log.WriteError(lPar + " range is : " + sb.ToString(), GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                                                    }
                                                }
                                                else
                                                {
                                                    SharedCode.Log.WriteError(lPar + " value is not an integer: " + lVal, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                                                }
                                                break;
                                            case "MAX_MISSED_HEART_BEATS":
                                                int tst;
                                                if (int.TryParse(lVal, out tst))
                                                {
                                                    // Inclusive range: 1 and 10 are accepted, while 0 or
                                                    // 11 are logged and leave the default of 3.
                                                    if ((tst >= minMaxMissedHeartBeats) && (tst <= maxMaxMissedHeartBeats))
                                                    {
                                                        _maxMissedHeartBeats = tst;
                                                    }
                                                    else
                                                    {
                                                        SharedCode.Log.WriteError(lPar + " value is out of range: " + lVal, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                                                        SharedCode.Log.WriteError(string.Format("{0} range is : {1} - {2}", lPar, minMaxMissedHeartBeats, maxMaxMissedHeartBeats), GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                                                    }
                                                }
                                                else
                                                {
                                                    SharedCode.Log.WriteError(lPar + " value is not an integer: " + lVal, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                                                }
                                                break;
                                            case "MAX_ROAMING_DAYS":
                                                int tst2;
                                                if (int.TryParse(lVal, out tst2))
                                                {
                                                    // Inclusive range 1..maxMaxRoamingDays: 30 is
                                                    // accepted, while 31 is logged and leaves the
                                                    // default of 14.
                                                    if ((tst2 >= 1) && (tst2 <= maxMaxRoamingDays))
                                                    {
                                                        _maxRoamingDays = tst2;
                                                    }
                                                    else
                                                    {
                                                        SharedCode.Log.WriteError(lPar + " value is out of range: " + lVal, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                                                        SharedCode.Log.WriteError(string.Format("{0} range is : 1 - {1}", lPar, maxMaxRoamingDays), GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                                                    }
                                                }
                                                else
                                                {
                                                    SharedCode.Log.WriteError(lPar + " value is not an integer: " + lVal, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
                                                }
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    sr.Close();
                }
            }
            else
            {
                SharedCode.Log.WriteDebug("License Par File Does Not Exist " + LicenseParFile, GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            }
            // The flag must be set before the two log lines below. Their property getters would
            // otherwise call back into this method.
            LicenseParametersLoaded = true;
            SharedCode.Log.WriteInfo("License Heart Beat Interval: " + HeartBeatInterval.ToString(), GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            SharedCode.Log.WriteInfo("License Max Missed Heart Beats: " + MaxMissedHeartBeats.ToString(), GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            SharedCode.Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString());

        }

        /// <summary>
        /// Returns the text after the last backslash. C:\Lic\app.lic gives app.lic, while a
        /// trailing backslash or no backslash at all gives "".
        /// </summary>
        private string GetFileNameFromFullFileName(string fullFileName)
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString(), fullFileName);
            string rez = "";
            int spot = fullFileName.LastIndexOf("\\");
            if ((spot >= 0) && (spot < (fullFileName.Length - 1)))
            {
                rez = fullFileName.Substring(spot + 1);
            }
            SharedCode.Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString(), fullFileName + "|" + rez);
            return rez;
        }

        /// <summary>
        /// Drops the text from the last dot onward. app.lic gives app, app.v2.lic gives app.v2, and
        /// a name with no dot gives "".
        /// </summary>
        private string GetFileNameNoExt(string fileName)
        {
            SharedCode.Log.TraceStart(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString(), fileName);
            string rez = "";
            int spot = fileName.LastIndexOf(".");
            if ((spot >= 0))
            {
                rez = fileName.Substring(0, spot);
            }
            SharedCode.Log.TraceEnd(this.GetType().FullName, MethodBase.GetCurrentMethod().ToString(), fileName + "|" + rez);
            return rez;
        }
        #endregion  private methods
    }
}
