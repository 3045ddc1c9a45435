/*
 * Declares the license status and license type codes and the contract a license manager
 * implements. That contract covers getting, heartbeat-checking and releasing a license, and
 * checking roaming licenses out and back in. Methods report success as a bool and return details
 * through out parameters such as errMsg.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GARVAREN
{
    /// <summary>
    /// Status returned from the ShowAppAbout method.
    /// </summary>
    internal enum GarvarenLicenseStatus
    {
        Undefined = 0,// IPSTRL_UND,
        InvalidLicense = 1, // IPSTRL_INV,
        NoMoreLicenses = 2, // IPSTRL_NOM,
        NotActivated = 3, // IPSTRL_NOT,
        Activated = 4, // IPSTRL_ACT,
        OfflineLicenseExpired = 5, //IPSTRL_OFL,
        /// <summary>
        /// The members after this one get the next values in turn: NoLicenseFile 7,
        /// LicenseNotRequired 8, ApplicationNotYetExpired 9, TooManyRoaming 10.
        /// </summary>
        ApplicationExpired = 6,
        NoLicenseFile,
        LicenseNotRequired,
        ApplicationNotYetExpired,
        TooManyRoaming,
    }

    internal enum GarvarenLicenseType
    {
        Undefined,
        Expiration_Date,
        RLM_Node_Locked,
        RLM_Floating,
        RLM_Roaming,
    }

    internal interface ILicenseManager
    {
        string LicenseFolder { get; }
        List<string> RoamingApplications { get; }
        bool CheckOutRoamingLicense(string AppToCheckOut, Int32 DaysToRoam, out string errMsg);
        bool CheckInRoamingLicense(string AppToCheckIn, out string errMsg);
        string GetRoamingExpiration();
        List<string> GetCurrentlyRoamingApplications();
        bool HeartbeatCheckThisLicense(out int stat);
        bool GetTheLicense(bool enableRoamingLicenses, out GarvarenLicenseStatus licStatus, out GarvarenLicenseType licType, out int daysToExpire, out string errMsg, out int rlmStat);

        bool ReleaseLicense(out string errMsg);
    }
}
