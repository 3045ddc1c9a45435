/*
 * Stand-in for QlmLicenseLib's floating-licence classes: QlmCloudFloatingLicenseHelper (seats from the
 * licence server) and QlmFloatingLicenseMgrDb (seats from an on-premise licence database). Neither
 * holds a seat, so every check-out is refused and there is nothing to check in.
 */
namespace QlmLicenseLib
{
    public class QlmCloudFloatingLicenseHelper
    {
        private const string NoSeat = "No floating license is checked out.";

        private readonly QlmLicense license;

        public string ActivationKey { get; set; }
        public string ComputerID { get; set; }
        public string ComputerKey { get; set; }

        public QlmCloudFloatingLicenseHelper(QlmLicense license, string activationKey, string computerID, string computerKey)
        {
            this.license = license;
            ActivationKey = activationKey;
            ComputerID = computerID;
            ComputerKey = computerKey;
        }

        /// <summary>Asks the server for a seat for ActivationKey on ComputerID.</summary>
        public ILicenseInfo CheckoutLicense(out string message)
        {
            ILicenseInfo licenseInfo = new LicenseInfo();
            license.ValidateLicenseOnServerEx2(license.DefaultWebServiceUrl, ActivationKey, ComputerKey, ComputerID, ComputerID, false,
                ref licenseInfo, out EServerErrorCode serverErrorCode, out message);
            return licenseInfo;
        }

        public bool CheckinLicense(out string message)
        {
            message = NoSeat;
            return false;
        }

        /// <summary>Asks the server for a seat to keep offline for period days.</summary>
        public bool GoOffline(int period, out string errorMessage)
        {
            CheckoutLicense(out errorMessage);
            return false;
        }

        /// <summary>Gives the offline seat back to the server.</summary>
        public bool GoOnline(bool testConnection, out string errorMessage)
        {
            errorMessage = NoSeat;
            return false;
        }

        /// <summary>Frees the seats of instances no longer running; no seat is held, so none is freed.</summary>
        public void ProcessOrphanedInstances(int numberOfRunningInstances)
        {
        }

        /// <summary>Frees the seats whose licence expired; no seat is held, so none is freed.</summary>
        public void DeactivateAllExpiredLicenses()
        {
        }
    }

    public class QlmFloatingLicenseMgrDb
    {
        /// <summary>Seats are asked for computerID; no database is ever reached, so nothing is kept.</summary>
        public QlmFloatingLicenseMgrDb(QlmLicense license, string computerID)
        {
        }

        public bool InitializeDb(string connectionString, string password, bool createTables, out bool databaseMsiPresent, out string errorMessage)
        {
            databaseMsiPresent = false;
            errorMessage = LicenseServer.DatabaseRefusal;
            return false;
        }

        public bool PublishFloatingLicenseLocation(string webServiceUrl, string activationKey, string connectionString, out string errorMessage)
        {
            errorMessage = LicenseServer.Refusal;
            return false;
        }

        public bool RegisterLicense(string activationKey, string computerKey, string computerID)
        {
            return false;
        }

        public bool ValidateLicenseLocation(string connectionString, bool updateLocation, out QlmActivationStatus status, out string errorMessage)
        {
            status = QlmActivationStatus.asActivationFailed;
            errorMessage = LicenseServer.DatabaseRefusal;
            return false;
        }

        public QlmActivationStatus ActivateFloatingLicense(string computerID, out string errorMessage)
        {
            errorMessage = LicenseServer.DatabaseRefusal;
            return QlmActivationStatus.asActivationFailed;
        }

        public bool ReleaseFloatingLicense(string computerID, out string errorMessage)
        {
            errorMessage = "No floating license is checked out for " + computerID + ".";
            return false;
        }
    }
}
