/*
 * Stand-in for QlmLicenseLib's ILicenseInfo/LicenseInfo (what the licence server answers about a key)
 * and IQlmCustomerInfo/QlmCustomerInfo (the customer record sent with a trial).
 */
using System;

namespace QlmLicenseLib
{
    public interface ILicenseInfo
    {
        string ActivationKey { get; set; }
        string ComputerKey { get; set; }
        ReturnStatus Status { get; set; }
        EServerErrorCode ServerErrorCode { get; set; }
        /// <summary>New expiry date sent by the server; DateTime.MinValue when none.</summary>
        DateTime NewExpiryDate { get; }
        /// <summary>New features sent by the server; empty when none.</summary>
        string NewFeatures { get; }
        /// <summary>New number of floating seats sent by the server; -1 when none.</summary>
        int NewFloatingSeats { get; }
    }

    public class LicenseInfo : ILicenseInfo
    {
        public string ActivationKey { get; set; } = string.Empty;
        public string ComputerKey { get; set; } = string.Empty;
        public ReturnStatus Status { get; set; }
        public EServerErrorCode ServerErrorCode { get; set; }
        public DateTime NewExpiryDate { get; } = DateTime.MinValue;
        public string NewFeatures { get; } = string.Empty;
        public int NewFloatingSeats { get; } = -1;
    }

    public interface IQlmCustomerInfo
    {
        string Email { get; set; }
        string FullName { get; set; }
        string Company { get; set; }
    }

    public class QlmCustomerInfo : IQlmCustomerInfo
    {
        public string Email { get; set; } = string.Empty;
        public string FullName { get; set; } = string.Empty;
        public string Company { get; set; } = string.Empty;
    }
}
