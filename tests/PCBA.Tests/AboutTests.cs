// The About view-model's information (AboutInfo) and its e-mail support package (AboutDialog -> MSOutlook).
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using PCBA.Data.Logging;
using PCBA.ViewModel.About;
using Xunit;

namespace PCBA.Tests
{
    /// <summary>
    /// Joining the "host" xUnit collection keeps these tests from running in parallel with the
    /// other classes in that collection, which write the same host folders, options and database.
    /// </summary>
    [Collection("host")]
    public class AboutTests
    {
        /// <summary>
        /// Today's log folder under the system temp path. The name comes from DateTime.Now each
        /// time it is read, formatted as yyyyMMdd, so the test and PutBack only agree on the folder
        /// while the date stays the same.
        /// </summary>
        private static string TodaysLogs => Path.Combine(Path.GetTempPath(), "MechWorks_PDM", "MWElectrical", DateTime.Now.ToString("yyyyMMdd"));

        /// <summary>
        /// xUnit makes a new instance for each test, so the scripts are rewritten before every
        /// test, whichever test happens to create the singleton first.
        /// </summary>
        public AboutTests()
        {
            // AboutInfo is a singleton that lists the scripts once, when first made.
            string lst = Path.Combine(Host.Root, "lst");
            // The tab-indented "'Version:" comment line is what the test below expects back as
            // this script's version, 2.5.
            Host.Write(lst, "PCBA.LIB", "' PCBA library\n\t'Version: 2.5\n");
            Host.Write(lst, "OnAddMWElectricalAttachment.LST");
            // This script sits in a PCBA sub-folder rather than at the top of lst. The test still
            // expects it among the main scripts, while the empty .LST file is the only custom
            // script.
            Host.Write(Path.Combine(lst, "PCBA"), "PCBA.VBS", "' PCBA script\n\t'Version: 3.1\n");
        }

        [Fact]
        public void AboutShowsTheParentProjectTheProjectCountAndTheScripts()
        {
            // The parent is an ordinary document with a DESCRIPTION field. Its uid goes into the
            // options, and the about name is built as the file name without extension plus the
            // description in parentheses.
            long parent = Host.AddDocument(Path.Combine(Host.NewFolder("PARENT"), "PARENT.ZIP"), "New", "DESCRIPTION=All boards");
            Host.WriteOptions("PARENT_PROJECT_UID=" + parent);
            // The shared database already holds projects from other tests, so the count is taken
            // before adding B1 and compared as before + 1 rather than as a fixed number.
            long before = new VMAbout().AboutInformation.NumberOfElectricalProjects;
            // B1 counts as an electrical project only because it has a PCBA_NUMBER. The following
            // checks require the count to equal the number of documents where that field is not
            // null.
            Host.AddDocument(Path.Combine(Host.NewFolder("B1"), "B1.ZIP"), "New", "PCBA_NUMBER=B1");

            var about = new VMAbout().AboutInformation;

            Assert.Equal("1.0.0", about.ThisAppVersion);
            Assert.Equal("PARENT (All boards)", about.ParentProjectName);
            Assert.Equal(before + 1, about.NumberOfElectricalProjects);
            // GetValue gives the count as a string, hence ToString on the property.
            Assert.Equal(Host.Db.GetValue("SELECT COUNT(*) FROM DOCUMENTS WHERE PCBA_NUMBER IS NOT NULL"), about.NumberOfElectricalProjects.ToString());
            Assert.Equal("2.5", about.MainScripts.Single(s => s.Alias == "PCBA.LIB").Version);
            Assert.Equal("3.1", about.MainScripts.Single(s => s.Alias == "PCBA.VBS").Version);
            Assert.Equal(new[] { "OnAddMWElectricalAttachment.LST" }, about.CustomScripts.Select(s => s.Alias));
        }

        [Fact]
        public void EmailDisplaysAMailToSupportWithTheInformationAndTodaysLogsZipped()
        {
            // Writing an error through the application logger makes sure today's log exists and
            // contains a known line, which must then appear in the zip's log entry.
            AppLogger.Instance.Logger.WriteError("AboutTests: a line for the support package");

            using (ZipArchive zip = Email(out string mail, out VMAbout vm))
            {
                Assert.Contains("To: support@helpdesk.example", mail);
                Assert.Contains("Subject: MWElectrical", mail);
                // The info file's name varies between its fixed prefix and the .TXT suffix. Single
                // fails if there is none or more than one.
                string text = new StreamReader(zip.Entries.Single(e => e.Name.StartsWith("About MWElectrical ") && e.Name.EndsWith(".TXT")).Open()).ReadToEnd();
                // Splitting into lines and trimming '\r' makes the parent line match as a whole
                // line, whatever line endings the text uses. The project count below is only
                // checked as a substring.
                Assert.Contains("Parent Project Name: " + vm.AboutInformation.ParentProjectName, text.Split('\n').Select(l => l.TrimEnd('\r')));
                Assert.Contains("Number of Electrical Projects: " + vm.AboutInformation.NumberOfElectricalProjects, text);
                Assert.Contains("AboutTests: a line for the support package", new StreamReader(zip.GetEntry("MWElectrical.log").Open()).ReadToEnd());
            }
        }

        [Fact]
        public void EmailWithoutALogFolderForTodayStillAttachesTheInformation()
        {
            // The folder is moved aside to a unique name ("N" gives 32 hex digits with no dashes),
            // so the mail is made as if nothing had been logged today.
            string aside = TodaysLogs + "-aside-" + Guid.NewGuid().ToString("N");
            if (Directory.Exists(TodaysLogs))
            {
                Directory.Move(TodaysLogs, aside);
            }
            try
            {
                // Only the info text file is required here; the mail text and view-model are
                // discarded.
                using (ZipArchive zip = Email(out _, out _))
                {
                    Assert.Contains(zip.Entries, e => e.Name.StartsWith("About MWElectrical ") && e.Name.EndsWith(".TXT"));
                }
            }
            finally
            {
                // PutBack runs in finally so the logs come back even when the assertion fails.
                PutBack(aside);
            }
        }

        /// <summary>Runs CmdEmail; gives the new mail's text and the zip it attaches.</summary>
        private static ZipArchive Email(out string mail, out VMAbout vm)
        {
            // The package's folder and zip are named to the second: start in a new one.
            Thread.Sleep(1000);
            // Snapshotting the folder first lets the new mail be found as the one file CmdEmail
            // adds. Single fails if none or several appear.
            string[] before = Directory.GetFiles(Host.OutlookDir);
            vm = new VMAbout();

            vm.CmdEmail.Execute(null);

            mail = File.ReadAllText(Directory.GetFiles(Host.OutlookDir).Except(before).Single());
            // The mail is read as header lines; the zip's path is whatever follows the
            // "Attachment: " prefix.
            string attachment = mail.Split('\n').Select(l => l.TrimEnd('\r')).Single(l => l.StartsWith("Attachment: ")).Substring("Attachment: ".Length);
            Assert.EndsWith(".zip", attachment);
            // The caller owns the returned archive and disposes it to release the zip file.
            return ZipFile.OpenRead(attachment);
        }

        /// <summary>Puts today's logs back; files logged meanwhile (by any run) are kept.</summary>
        private static void PutBack(string aside)
        {
            // Nothing was moved aside when today's folder did not exist when the test started.
            if (!Directory.Exists(aside))
            {
                return;
            }
            // If nothing was logged while the test ran, the whole folder simply moves back.
            if (!Directory.Exists(TodaysLogs))
            {
                Directory.Move(aside, TodaysLogs);
                return;
            }
            // Otherwise the files are merged. Each relative path is cut from the aside prefix,
            // e.g. "<logs>-aside-abc/app.log" becomes "<logs>/app.log". A file already there is
            // left as is, and its older copy stays in the aside folder.
            foreach (string file in Directory.GetFiles(aside, "*", SearchOption.AllDirectories))
            {
                string target = TodaysLogs + file.Substring(aside.Length);
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                if (!File.Exists(target))
                {
                    File.Move(file, target);
                }
            }
        }
    }
}
