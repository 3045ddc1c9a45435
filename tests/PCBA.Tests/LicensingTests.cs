// The licence checks refuse (the licensing stand-ins license nothing), and release holds nothing.
using System.IO;
using GARVAREN;
using GARVAREN.Soraco;
using Xunit;

namespace PCBA.Tests
{
    [Collection("host")]
    public class LicensingTests
    {
        [Fact]
        public void RlmLicenceIsRefusedWithTheMessageForItsStatus()
        {
            // The file goes into global/LICENSES under the GLOBAL_PARAMETERS_PATH that Host
            // writes, so the check finds a licence file for the product and is still expected to
            // refuse.
            File.WriteAllText(Path.Combine(Host.Root, "global", "LICENSES", "otherapp.lic"), "HOST localhost");

            bool ok = GarvarenLicenseManager.HasLicenseNoMessage("OtherApp", "Other App", out int days, out string msg);

            Assert.False(ok);
            Assert.Equal("You do not have a license to run Other App.  Please contact support@vendor.example to inquire about getting a trial license.", msg);
            // Both release calls run after the refusal and are only expected to return without
            // throwing.
            GarvarenLicenseManager.ReleaseThisLicense("OtherApp");
            GarvarenLicenseManager.ReleaseAllLicenses();
        }

        [Fact]
        public void QlmLicenceWithAnUnknownKeyIsRefusedWithTheServersMessage()
        {
            string licFile = Path.Combine(Host.Root, "unknown.lic");
            File.WriteAllText(licFile, "UNKNOWN-KEY-1234-5678");
            bool ok;
            string msg;
            // MessageBoxes closes any message box the check opens, so the call cannot wait on a
            // click. It is disposed before the assertions, which stops its polling thread.
            using (var boxes = new MessageBoxes())
            {
                ok = GarvarenQlmLicensing.GetTheLicense(licFile, "TestHost", new ProductDefinition("PcbTool", "PCB Tool", 1, 0), out msg);
            }

            Assert.False(ok);
            Assert.Contains("refused the key", msg);
            // All licences held for the "TestHost" application are released so that later tests
            // start clean.
            new GARVAREN.Application().ReleaseAllLicenses("TestHost");
        }
    }
}
