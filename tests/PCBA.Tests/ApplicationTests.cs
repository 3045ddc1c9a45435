// The host's calls through PCBA.Application are refused by the licence check, and
// releasing the licence afterwards holds nothing.
using System.IO;
using System.IO.Compression;
using Xunit;

namespace PCBA.Tests
{
    /// <summary>
    /// Shares the "host" collection so the licence file written below cannot affect tests that run
    /// in parallel.
    /// </summary>
    [Collection("host")]
    public class ApplicationTests
    {
        [Fact]
        public void AJobWithAnUnknownLicenceKeyIsRefusedAndTouchesNothing()
        {
            // A licence file holding a key the check does not recognise, so every licensed call
            // below is refused.
            File.WriteAllText(Path.Combine(Host.Root, "global", "LICENSES", "ZenlaBex.lic"), "UNKNOWN-KEY-0000");
            string folder = Host.NewFolder("L1");
            string source = Host.NewFolder("L1src");
            Host.Write(source, "L1.PrjPcb");
            ZipFile.CreateFromDirectory(source, Path.Combine(folder, "L1.ZIP"));
            long uid = Host.AddDocument(Path.Combine(folder, "L1.ZIP"));
            var app = new PCBA.Application();

            bool ok;
            // The title checks must stay inside this block because MessageBoxes gathers the boxes
            // shown while it is open.
            using (var boxes = new MessageBoxes())
            {
                ok = app.UnzipFile(uid, true, out string msg);
                Assert.False(app.OnBeforeCheckOut(uid));
                Assert.Contains("ZenlaBex License Error", boxes.Titles);
                Assert.Contains("ZenlaBex: NO LICENSE", boxes.Titles);
            }

            Assert.False(ok);
            // The folder still holds only the zip: the refused unzip extracted nothing.
            Assert.Equal(new[] { Path.Combine(folder, "L1.ZIP") }, Directory.GetFiles(folder));
            // Releasing after the refused calls, both through the project's Application and the
            // library's ReleaseAllLicenses, must not throw.
            app.ReleaseLicense();
            new GARVAREN.Application().ReleaseAllLicenses("TestHost");
        }
    }
}
