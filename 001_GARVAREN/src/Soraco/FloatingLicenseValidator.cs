/*
 * Reserves and releases floating license seats through the QLM library, either from the cloud or
 * from an on-premise license database. Cloud operations go through a QlmCloudFloatingLicenseHelper
 * that Init builds from, or refreshes with, the base validator's license object and its current
 * activation key, computer ID and computer key. On-premise operations go through a
 * QlmFloatingLicenseMgrDb that InitOnPremise creates, using database details built from the
 * license file path. The on-premise check-out and check-in methods run InitOnPremise themselves
 * when no manager exists yet. The cloud check-out and check-in methods call Init first, so the
 * helper sees the latest keys.
 */
using System;
using QlmLicenseLib;
using System.Reflection;

namespace GARVAREN.Soraco
{
    using static SharedCode;

    internal class FloatingLicenseValidator : LicenseValidator
    {
        /// <summary>
        /// Cloud seat helper, created on the first Init call and afterwards only updated in place,
        /// unless it is replaced through the Helper setter.
        /// </summary>
        private QlmCloudFloatingLicenseHelper helper;
        private QlmFloatingLicenseMgrDb onPremiseMgr;
        /// <summary>
        /// Path handed to OnPremiseDatabaseInfo; only this class and its subclasses can set it,
        /// since the property has no setter.
        /// </summary>
        protected string licenseFile;
        private OnPremiseDatabaseInfo onPremiseDbInfo;

        /// <summary>
        /// Sent as both computer ID and computer name during activation, and used to reserve and
        /// release on-premise seats.
        /// </summary>
        protected string computerID = String.Empty;

        public QlmCloudFloatingLicenseHelper Helper { get => helper; set => helper = value; }
        public string LicenseFile { get => licenseFile; }
        /// <summary>
        /// Built on first read from whatever LicenseFile holds at that moment and then cached, so
        /// changing licenseFile afterwards does not change it.
        /// </summary>
        public OnPremiseDatabaseInfo OnPremiseDbInfo
        {
            get
            {
                if (onPremiseDbInfo == null)
                {
                    onPremiseDbInfo = new OnPremiseDatabaseInfo(this.LicenseFile);
                }
                return onPremiseDbInfo;
            }
        }
        public QlmFloatingLicenseMgrDb OnPremiseMgr { get => onPremiseMgr; }

        public FloatingLicenseValidator() : base()
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        /// <summary>
        /// Stores the computer ID before Init so that the new helper is created with it.
        /// </summary>
        public FloatingLicenseValidator(string _computerID) : base()
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), _computerID);
            computerID = _computerID;
            Init();
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), _computerID);
        }

        public FloatingLicenseValidator(string _computerID, string settingsFile) : base(settingsFile)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), _computerID, settingsFile);
            Init();
            computerID = _computerID;
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), _computerID, settingsFile);
        }

        /// <summary>
        /// Activates activationKey for computerID on the default web service. When the response
        /// parses, the activation and computer keys returned by the server replace the stored ones.
        /// Otherwise errMsg carries the parser's message and false is returned.
        /// </summary>
        protected bool ActivateTheLicense(out string errMsg)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            bool ok = false;
            errMsg = "";
            string licenseResults;
            // Send activation request. 
            license.ActivateLicense(QlmLicenseObject.DefaultWebServiceUrl, activationKey, computerID, computerID, license.Version, "", out licenseResults);
            // Parse the response. 
            ILicenseInfo licInfo = new LicenseInfo();
            string errorMessage = string.Empty;
            // ParseResults fills licInfo and errorMessage from the raw server response, and its
            // result alone decides success.
            if (license.ParseResults(licenseResults, ref licInfo, ref errorMessage))
            {
                ok = true;
                activationKey = licInfo.ActivationKey;
                computerKey = licInfo.ComputerKey;
            }
            else
            {
                // Invalid activation key!
                errMsg = errorMessage;
            }
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), ok.ToString());
            return ok;
        }

        /// <summary>
        /// Keeps the helper in step with the validator. The first call constructs it, and later
        /// calls copy the current activation key, computer ID and computer key into it, so calls
        /// made after an activation or key change use the new values.
        /// </summary>
        protected void Init()
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            if (helper == null)
            {
                helper= new QlmCloudFloatingLicenseHelper(this.QlmLicenseObject, this.ActivationKey, this.computerID, this.ComputerKey);
            }
            else
            {
                helper.ActivationKey= this.ActivationKey;
                helper.ComputerID= this.computerID;
                helper.ComputerKey= this.ComputerKey;
            }
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        /// <summary>
        /// Connects to the on-premise floating license database and returns false, with errMsg set,
        /// at the first step that fails.
        /// </summary>
        public bool InitOnPremise(out string errMsg)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            bool ok = true;
            errMsg = "";
            if (OnPremiseDbInfo != null)
            {
                // The manager is stored in the field before any database step runs.
                onPremiseMgr = new QlmFloatingLicenseMgrDb(license, this.computerID);
                // Initialize connection with the license database.
                bool databaseMsiPresent;
                ok = onPremiseMgr.InitializeDb(OnPremiseDbInfo.ConnectionStr, OnPremiseDbInfo.SQLPassword, true, out databaseMsiPresent, out errMsg);
                // When InitializeDb reports no database MSI, the database location is published to
                // the web service for this activation key and the key is then registered in the
                // database. Each step runs only if the one before it succeeded.
                if (ok && !databaseMsiPresent)
                {
                    // Publish the database settings.
                    ok = onPremiseMgr.PublishFloatingLicenseLocation(QlmLicenseObject.DefaultWebServiceUrl, ActivationKey, OnPremiseDbInfo.ConnectionStr, out errMsg);
                    if (ok)
                    {
                        // Register the activation key on the database.
                        ok = onPremiseMgr.RegisterLicense(ActivationKey, "", this.computerID);
                        if (!ok)
                        {
                            errMsg = "Unable to register activation key on floating license database.";
                        }
                    }

                }
                if (ok)
                {
                    // Determine whether the system is pointing to the right database.
                    QlmActivationStatus status;
                    // Final check that the configured connection string is the location recorded
                    // for the license; its outcome becomes the method's result.
                    ok = onPremiseMgr.ValidateLicenseLocation(OnPremiseDbInfo.ConnectionStr, false, out status, out errMsg);
                }
            }
            else
            {
                ok = false;
                errMsg = "On premise database not found";
            }
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), ok.ToString());
            return ok;
        }

        // This function checks a user out from an on premise database
        public bool CheckOutOnPremiseLicense(string cId, string userData, out string errMsg)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), cId, userData);
            bool ok = true;
            errMsg = string.Empty;
            // Connects lazily on the first check-out; a connection failure returns false with
            // InitOnPremise's message.
            if (onPremiseMgr == null)
            {
                ok = InitOnPremise(out errMsg);
            }
            if (ok)
            {
                // Send a request to reserve a seat.
                QlmActivationStatus status = onPremiseMgr.ActivateFloatingLicense(cId, out errMsg);
                // Both a fresh activation and a reactivation of an existing seat count as a
                // successful check-out. Any other status returns false with the manager's message.
                if (status != QlmActivationStatus.asActivatedOk && status != QlmActivationStatus.asReactivatedOk)
                {
                    ok = false;
                }
            }
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), cId, userData, ok);
            return ok;
        }

        // This function checks a user into an on premise database
        public bool CheckInOnPremiseLicense(string cId, out string errMsg)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), cId);
            bool ok = true;
            errMsg = string.Empty;
            if (onPremiseMgr == null)
            {
                ok = InitOnPremise(out errMsg);
            }
            if (ok)
            {
                // This query tells the server that the user is no longer using the seat.
                ok = onPremiseMgr.ReleaseFloatingLicense(cId, out errMsg);
            }
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), cId, ok);
            return ok;
        }

        /// <summary>
        /// Releases the seat held under this validator's own computer ID.
        /// </summary>
        public bool CheckInOnPremiseLicense(out string errMsg)
        {
            return CheckInOnPremiseLicense(this.computerID, out errMsg);
        }

        // This function makes the license manager to work on offline mode.
        public virtual bool GoOffline(int period, out string errorMessage)
        {
            // Delegates to the cloud helper without calling Init, so the helper must already
            // exist.
            return Helper.GoOffline(period, out errorMessage);
        }

        // This function makes the license manager to work on online mode.
        public virtual bool GoOnline(bool testConnection, out string errorMessage)
        {
            return Helper.GoOnline(testConnection, out errorMessage);
        }

        // Checks out a floating lincense
        public virtual ILicenseInfo CheckoutLicense(out string message)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            // Refreshes the helper's keys before asking it for a seat.
            Init();
            ILicenseInfo result = Helper.CheckoutLicense(out message);
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), message);
            return result;
        }

        // Checks in a floating lincense
        public virtual bool CheckinLicense(out string message)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            Init();
            bool ok = Helper.CheckinLicense(out message);
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), ok, message);
            return ok;
        }
        // Cleans up orphaned instances in case an application that was open lost connection to the main
        // license server. Temporarily orphaned instances are reactivated when the communication is restored.
        public virtual void ProcessOrphanedInstances()
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            // Passes the license object's count of running instances on this machine to the
            // helper, which uses it when processing orphaned seats.
            int numRunningInstances = GetNumRunningInstances();
            Helper.ProcessOrphanedInstances(numRunningInstances);
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        // Deactivates all floating seats whose license date has expired
        public virtual void DeactivateAllExpiredLicenses()
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            Helper.DeactivateAllExpiredLicenses();
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
        }

        /// <summary>
        /// Virtual so that subclasses can supply their own instance count to
        /// ProcessOrphanedInstances.
        /// </summary>
        protected virtual int GetNumRunningInstances()
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().ToString());
            int result = this.QlmLicenseObject.GetNumberOfRunningInstances();
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().ToString(), result.ToString());
            return result;
        }

    }
}
