/*
 * Stand-in for QlmLicenseLib's enumerations: only the members the add-in names. A value that means
 * success is never the default (0), so an unset value reads as a failure.
 */
using System;

namespace QlmLicenseLib
{
    public enum ELicenseBinding
    {
        UserDefined,
    }

    public enum ELicenseEngineLibrary
    {
        elPro,
    }

    public enum EStoreKeysTo
    {
        enLocalMachineDirectory,
    }

    public enum EStoreKeysOptions
    {
        ekAutoDetect,
    }

    public enum EServerErrorCode
    {
        ecGeneralError_KeyNotFound,
        ecInvalidActivationKey,
        ecNoServerError,
    }

    public enum ReturnStatus
    {
        rsError,
        rsOK,
    }

    public enum QlmActivationStatus
    {
        asActivationFailed,
        asActivatedOk,
        asReactivatedOk,
    }

    public enum ELicenseType
    {
        eLicenseTypeNone,
        eLicenseTypeTrialByComputer,
        eLicenseTypeTrialByUser,
        eLicenseTypeTrialByIP,
        eLicenseTypeTrialByBrowser,
        eLicenseTypeTrialGeneric,
        eLicenseTypeTrialStart,
        eLicenseTypeTrialPerpetual,
        eLicenseTypeTrialOnServer,
    }

    /// <summary>Result of the last local validation (QlmLicense.GetStatus), as flags.</summary>
    [Flags]
    public enum ELicenseStatus
    {
        EKeyInvalid = 1,
        EKeyProductInvalid = 2,
        EKeyVersionInvalid = 4,
        EKeyExpired = 8,
        EKeyPermanent = 16,
    }
}
