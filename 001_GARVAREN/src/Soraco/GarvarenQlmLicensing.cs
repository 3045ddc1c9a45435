/*
 * Gets a license for an add-in tool on this machine and gives it back when done. GetTheLicense
 * first refuses to run while any of several host processes has more than one instance. It then
 * fetches or creates a cached validator and validates the key read from the license file's first
 * line, or starts a trial when validation reports that no key exists. It shows message boxes for
 * trial, soon-expiring, expired or failed licenses. Validators live in the shared AllLicenses
 * dictionary, keyed by machine, product and application, so check-out, check-in, key deletion and
 * release all act on the same object.
 */
using Microsoft.Win32;
using QlmLicenseLib;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;

namespace GARVAREN.Soraco
{
    #region "--------------------| GarvarenQlmLicensing |--------------------"

    /// <summary>
    /// Sequential layout with fixed-size inline strings lets the record be marshaled as one flat
    /// block; a ByValTStr field holds at most SizeConst minus one characters, so a longer key is
    /// cut short.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LICENSERECORD
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 200)]
        public string licenseKey;
        public int daysRemaining;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string licenseKeyHash;
    }

    /// <summary>
    /// Same flat layout as the record above; the bool fields marshal as four-byte Win32 BOOL values
    /// by default, which matters to any native code reading the block.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct GARVARENLicenseStruct
    {
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 200)]
        public string productName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 200)]
        public string licenseFile;
        public bool ValidationSuccessful;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 200)]
        public string ValidationMessage;
        public bool IsTrialLicense;
        public int TrialRemainingDays;
        public int LastTrialInstalledFlag;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string LastTrialDate;
    }

    public static class GarvarenQlmLicensing
    {
        #region "--------------------| Locals ... |--------------------"

        /// <summary>
        /// Process-wide cache holding one validator per key; keys are stored upper-case and every
        /// lookup upper-cases its key too, so lookups ignore case.
        /// </summary>
        internal static Dictionary<string, GarvarenQlmLicenseValidator> AllLicenses = new Dictionary<string, GarvarenQlmLicenseValidator>();

        /// <summary>
        /// A non-trial license with fewer than this many days left triggers the expiry warning;
        /// exactly 30 days does not.
        /// </summary>
        private const int daysForExpireSoon = 30;

        /// <summary>
        /// Get license validation object if it exists, otherwise return null.
        /// </summary>
        /// <param name="lvKey"></param>
        /// <returns></returns>
        private static GarvarenQlmLicenseValidator GetLicenseValidator(string lvKey)
        {
            // Returns null rather than throwing when the key is absent, which the creating
            // overload relies on to decide whether to build a validator.
            GarvarenQlmLicenseValidator lv = null;
            if ((AllLicenses.ContainsKey(lvKey.ToUpper())))
            {
                lv = AllLicenses[lvKey.ToUpper()];
            }

            return lv;
        }

        /// <summary>
        /// Get license validation object if it exists, otherwise create it.
        /// </summary>		
        private static GarvarenQlmLicenseValidator GetLicenseValidator(ProductDefinition prodDefinition, string application, string licenseFile)
        {
            // Example: machine PC1, product Tool and application App give "PC1@Tool@App", stored
            // as "PC1@TOOL@APP". Once cached, later calls with the same triple get the same
            // validator even if they pass a different licenseFile.
            string lvKey = Environment.MachineName + "@" + prodDefinition.ProductName + "@" + application;
            GarvarenQlmLicenseValidator lv = GetLicenseValidator(lvKey);

            if (lv == null)
            {
                lv = new GarvarenQlmLicenseValidator(new QlmGarvarenProductInfo(prodDefinition), application, licenseFile);
                lv.QlmLicenseObject.ValidateOnServer = true; // If you only want to use this for non-time based features

                AllLicenses.Add(lvKey.ToUpper(), lv);
            }

            return lv;
        }

        /// <summary>
        /// Why do we need this function?  OnPremise floating license is same thing as Cloud floating license, except
        /// that it uses a local License Server instead of hitting the Reprise license server in the cloud.
        /// </summary>
        /// <param name="application"></param>
        internal static void ReleaseAllLicenses(string application)
        {
            List<string> licenseKeys = new List<string>();
            foreach (KeyValuePair<string, GarvarenQlmLicenseValidator> license in AllLicenses)
            {
                // Application names compare case-insensitively, so every product registered for
                // this application is released.
                if (license.Value.AppName.ToUpper() == application.ToUpper())
                {
                    GarvarenQlmLicenseValidator lv = license.Value;
                    if (lv.IsCloudBasedFloatingLicense())
                    {
                        lv.CheckinFloatingLicense(out string errMsg);
                    }
                    else if (lv.IsOnPremiseFloatingLicense())
                    {
                        lv.CheckInOnPremiseLicense(out string errMsg);
                    }
                    licenseKeys.Add(license.Key);    // Can't update the dictionary inside a foreach loop

                    // A disposed validator stays in the dictionary only until the loop below
                    // removes it; the next GetLicenseValidator call for the same key then builds a
                    // fresh one.
                    lv.QlmLicenseObject.Dispose();
                }
            }

            // Remove dictionary entries
            foreach (string licenseKey in licenseKeys)
            {
                AllLicenses.Remove(licenseKey);
            }
        }

        #endregion

        #region "--------------------| Callbacks ... |--------------------"

        #endregion

        #region "--------------------| Local functions ... |--------------------"

        /// <summary>
        /// For On Premise floating licenses.
        /// </summary>
        /// <param name="licFile"></param>
        /// <param name="application"></param>
        /// <param name="cId"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public static bool CheckOutOnPremise(string licFile, ProductDefinition prodDefinition, string application, string cId, out string errMsg)
        {
            errMsg = "";
            GarvarenQlmLicenseValidator lv = GetLicenseValidator(prodDefinition, application, licFile);

            // The check-out user is formed as "UserName, UserDomain" from LicenseInitInfo, which
            // fills blank values with fixed defaults.
            string userId = lv.InitInfo.UserName + ", " + lv.InitInfo.UserDomain;
            return lv.CheckOutOnPremiseLicense(cId, userId, out errMsg);
        }

        /// <summary>
        /// If NonConnected license, deletes all keys in the eos.li file.
        /// </summary>
        /// <param name="licFile"></param>
        public static void DeleteAllKeys(ProductDefinition prodDefinition, string application, string licFile)
        {
            // Creates and caches a validator if none exists yet for this machine, product and
            // application.
            GarvarenQlmLicenseValidator licValidator = GetLicenseValidator(prodDefinition, application, licFile);
            licValidator.DeleteAllKeys();	// Only useful for Non-Connected (Logfile based) licenses
        }

        /// <summary>
        /// Returns true when at least one listed process name has two or more running instances.
        /// Every such name is added to processes, so the caller can list them all in one message.
        /// </summary>
        public static bool TwoIdenticalProcessesRunning(out List<string> processes)
        {
            bool foundDuplicate = false;

            processes = new List<string>();

            if (TwoOfThisProcess("DBWALONE64"))
            {
                foundDuplicate = true;
                processes.Add("DBWALONE64");
            }

            if (TwoOfThisProcess("DBWALONE"))
            {
                foundDuplicate = true;
                processes.Add("DBWALONE");
            }

            if (TwoOfThisProcess("SLDWORKS"))
            {
                foundDuplicate = true;
                processes.Add("SLDWORKS");
            }

            if (TwoOfThisProcess("INVENTOR"))
            {
                foundDuplicate = true;
                processes.Add("INVENTOR");
            }

            if (TwoOfThisProcess("EDGE"))
            {
                foundDuplicate = true;
                processes.Add("EDGE");
            }

            return foundDuplicate;
        }

        private static bool TwoOfThisProcess(string processName)
        {
            bool found = false;

            // One running instance, or none, counts as no duplicate; the name is given without the
            // .exe extension.
            if (Process.GetProcessesByName(processName).Length > 1)
            {
                found = true;
            }

            return found;
        }

        public static bool GetTheLicense(string licenseFile, string application, ProductDefinition prodDefinition, out string errMsg)
        {
            bool success = false;
            errMsg = "";

            //Filter double instances.
            if (TwoIdenticalProcessesRunning(out List<string> processes))
            {
                errMsg = "You have multiple instances of MechWorks PDM running. Please exit MechWorks PDM, then " +
                    "use the Windows Task Manager to end any remaining instances of the following processes: " +
                    Environment.NewLine + Environment.NewLine +
                    string.Join(Environment.NewLine, processes) +
                    Environment.NewLine + Environment.NewLine +
                    "Then restart MechWorks PDM to use this tool.";

                return success;
            }


            GarvarenQlmLicenseValidator lv = GetLicenseValidator(prodDefinition, application, licenseFile);
            string msg = string.Empty;
            bool licDropped = false;
            // A missing or unreadable file, an empty file and a blank first line all yield an
            // empty or null code, which sends validation down the stored-key path instead of the
            // explicit-key path.
            string licCode = GetLicenseCode(licenseFile);
            if ((string.IsNullOrEmpty(licCode)) || (string.IsNullOrWhiteSpace(licCode)))
            {
                success = lv.ValidateLicenseAtStartup(ELicenseBinding.UserDefined, ref licDropped, ref msg);
                // A trial starts only on this exact message; any other failure, such as an invalid
                // key, falls through to the error handling below without a trial. If the validator
                // reports a missing key with different text, no trial is generated.
                if ((!success) && (msg == "No license key was found."))
                {
                    // Valid license key not found, generate a trial license
                    success = lv.GenerateTrialLicense(lv.ProductInfo, out string errorMsg);
                    if (success)
                    {
                        // Validation runs again because success here only reflects trial
                        // generation, so the new trial key itself is validated before success is
                        // reported.
                        success = lv.ValidateLicenseAtStartup(ELicenseBinding.UserDefined, ref licDropped, ref msg);
                    }
                    else
                    {
                        // On generation failure the trial error replaces msg, so it reaches the
                        // generic error box below unless the license is reported as expired.
                        msg = errorMsg;
                    }
                }
            }
            else
            {
                success = lv.ValidateLicenseAtStartup(licCode, ref licDropped, ref msg);
            }

            // Example: a trial with 10 days left shows the evaluation box, a non-trial license
            // with 12 days left shows the expiry warning, and one with 45 days left shows nothing.
            // In every success case errMsg stays empty.
            if (success)
            {
                if (lv.IsTrialLicense)
                {
                    MessageBox.Show(string.Format("Thank you for evaluating {0}!  Your trial ends in {1} days.", prodDefinition.ProductAlias, lv.EvaluationRemainingDays), prodDefinition.ProductAlias + " Trial License", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else if (lv.EvaluationRemainingDays < daysForExpireSoon)
                {
                    MessageBox.Show(string.Format("Warning! Your license for {0} will expire in {1} days.  Please contact sales@vendor.example to purchase an extension.", prodDefinition.ProductAlias, lv.EvaluationRemainingDays), prodDefinition.ProductAlias + " License Expiring Soon", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            else if (lv.LicenseExpired)
            {
                if (lv.IsTrialLicense)
                {
                    errMsg = "Your trial license for " + prodDefinition.ProductAlias + " has expired.  Please contact sales@vendor.example to purchase a license.";
                    MessageBox.Show(errMsg, prodDefinition.ProductAlias + " Trial License Expired", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    errMsg = "Your license for " + prodDefinition.ProductAlias + " has expired.  Please contact sales@vendor.example to renew your license.";
                    MessageBox.Show(errMsg, prodDefinition.ProductAlias + " License Expired", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else if ((!string.IsNullOrEmpty(msg)) && (!string.IsNullOrWhiteSpace(msg)))
            {

                errMsg = msg;
                MessageBox.Show(msg, prodDefinition.ProductAlias + " License Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return success;
        }

        /// <summary>
        /// Uses the cached validator, creating one if absent. Licenses that are not floating are
        /// left alone, and check-in errors are discarded. Unlike ReleaseAllLicenses, the validator
        /// stays cached for reuse.
        /// </summary>
        public static void CheckInTheLicense(string licenseFile, string application, ProductDefinition prodDefinition)
        {
            GarvarenQlmLicenseValidator lv = GetLicenseValidator(prodDefinition, application, licenseFile);
            if (lv.IsCloudBasedFloatingLicense())
            {
                lv.CheckinFloatingLicense(out _);
            }
            else if (lv.IsOnPremiseFloatingLicense())
            {
                lv.CheckInOnPremiseLicense(out _);
            }
        }

        /// <summary>
        /// Only the first line of the file is read; any later lines are ignored.
        /// </summary>
        private static string GetLicenseCode(string licenseFile)
        {
            string licCode = "";

            // A missing file, or any read error swallowed below, leaves the result empty; an empty
            // file makes ReadLine return null, which the caller also treats as no code.
            if (File.Exists(licenseFile))
            {
                try
                {
                    using (StreamReader reader = new StreamReader(licenseFile))
                    {
                        licCode = reader.ReadLine();
                        reader.Close();
                    }
                }
                catch (Exception)
                {
                }
            }

            return licCode;
        }

        #endregion
    }   // End of class

    /// <summary>
    /// Supplies the computer and user identity for on-premise check-out, filling each blank field
    /// lazily on first read.
    /// </summary>
    internal class LicenseInitInfo
    {
        private string computerId = string.Empty;
        private string computerName = string.Empty;
        private string userName = string.Empty;
        private string userDomain = string.Empty;

        internal string ComputerId
        {
            get
            {
                // ComputerId can be set from outside; assigning null or an empty string makes the
                // next read fall back to the machine name again.
                if (string.IsNullOrEmpty(computerId))
                    computerId = Environment.MachineName;

                return computerId;
            }
            set
            {
                computerId = value;
            }
        }
        internal string ComputerName
        {
            get
            {
                if (string.IsNullOrEmpty(computerName))
                    computerName = Environment.MachineName;

                return computerName;
            }
        }
        /// <summary>
        /// UserName and UserDomain have no setters, so within this class they are filled only by
        /// these fixed defaults on first read.
        /// </summary>
        internal string UserName
        {
            get
            {
                if (string.IsNullOrEmpty(userName))
                    userName = @"janedoe@test";

                return userName;
            }
        }
        internal string UserDomain
        {
            get
            {
                if (string.IsNullOrEmpty(userDomain))
                    userDomain = @"testdomain";

                return userDomain;
            }
        }

        public override string ToString()
        {
            // Joins the four values with ", " in the order ComputerId, ComputerName, UserName,
            // UserDomain; each read applies the lazy default above.
            return ComputerId + ", " + ComputerName + ", " + UserName + ", " + UserDomain;
        }
    }
    #endregion  // End of GarvarenQlmLicensing
}
