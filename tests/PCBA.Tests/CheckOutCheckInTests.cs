// Open a project, before check-out and before check-in, in place and in local check-out mode,
// on a registered <n>.ZIP the tests make. Each job ends in Process.Start(folder), which throws here (no handler
// under Mono): those tests check what the job did before it.
using System;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using PCBA.Data.Options;
using PCBA.Logic.Utility;
using Xunit;

namespace PCBA.Tests
{
    /// <summary>
    /// In the "host" collection because the tests share the options, the cache folder and the
    /// document table.
    /// </summary>
    [Collection("host")]
    public class CheckOutCheckInTests : IDisposable
    {
        /// <summary>
        /// The host root's folder name from its twelfth character on; it is appended to every
        /// project name so different runs use different cache folders.
        /// </summary>
        private static readonly string Run = Path.GetFileName(Host.Root).Substring(11);
        /// <summary>
        /// The cache path for one project, e.g. sub "Viewing" and id "A3" plus Run gives
        /// &lt;cache&gt;/Viewing/A3&lt;Run&gt;.
        /// </summary>
        private static string Cache(string sub, string id) => Path.Combine(GlobalOptions.Instance.GetFullLocalCacheFolder(), sub, id);

        public CheckOutCheckInTests()
        {
            Host.WriteOptions();
        }

        /// <summary>
        /// The cache lies outside Host.Root, so each test's cache folders are removed here. Folders
        /// a test never made are skipped by the Exists filter.
        /// </summary>
        public void Dispose()
        {
            foreach (string sub in new[] { "CheckedOut", "Viewing" })
            {
                foreach (string dir in new[] { "A3", "A4L", "A5L" }.Select(n => Cache(sub, n + Run)).Where(Directory.Exists))
                {
                    Directory.Delete(dir, true);
                }
            }
        }

        // The project <n>\<n>.ZIP holding <n>.PrjPcb and notes.txt, registered in the given state.
        private static long Project(string n, out string folder, string state = "Checked In", params string[] fields)
        {
            // The suffix is added first so the folder, the zip and the .PrjPcb file all carry it.
            n += Run;
            folder = Host.NewFolder(n);
            string source = Host.NewFolder("source");
            Host.Write(source, n + ".PrjPcb", "v1");
            Host.Write(source, "notes.txt");
            // The zip holds the .PrjPcb with content "v1" and notes.txt with Host.Write's default
            // content, which the check-in test reads back as "x".
            ZipFile.CreateFromDirectory(source, Path.Combine(folder, n + ".ZIP"));
            return Host.AddDocument(Path.Combine(folder, n + ".ZIP"), state, fields);
        }

        private static string[] Entries(string zip)
        {
            using (ZipArchive archive = ZipFile.OpenRead(zip))
            {
                // Each entry as "name=content", sorted so the order inside the zip does not
                // matter. Names exclude folders, so a sub-folder's file shows as board.PcbDoc.
                return archive.Entries.Select(e => e.Name + "=" + new StreamReader(e.Open()).ReadToEnd()).OrderBy(e => e).ToArray();
            }
        }

        /// <summary>
        /// Top-level file names only, sorted; sub-folders are not listed.
        /// </summary>
        private static string[] Names(string folder) => Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(f => f).ToArray();

        [Fact]
        public void CheckOutUnzipsInPlaceAndRefusesWhenTheFilesArePresent()
        {
            long uid = Project("A4", out string folder);
            string n = "A4" + Run, msg = null;

            // The first check-out extracts beside the zip and then throws when it opens the
            // folder.
            Assert.Throws<Win32Exception>(() => LifeCycle.OnBeforeCheckOut(uid, out msg));
            Assert.Equal(new[] { n + ".PrjPcb", n + ".ZIP", "notes.txt" }, Names(folder));

            // A second check-out finds the extracted files and is refused, listing them in upper
            // case.
            Assert.False(LifeCycle.OnBeforeCheckOut(uid, out msg));
            Assert.Contains("EXISTING FILES COULD BE OVERWRITTEN:", msg);
            Assert.Contains(Path.Combine(folder, "NOTES.TXT").ToUpper(), msg);
        }

        [Fact]
        public void CheckInZipsTheFolderBackAndRemovesTheRest()
        {
            long uid = Project("A5", out string folder, "Checked Out", "CHECK_OUT_BY=" + Host.User);
            string n = "A5" + Run;
            // Extracting with false leaves the files in place as a checked-out user would. The
            // edits then change the .PrjPcb, add a file in a sub-folder and add a .GZ file.
            Assert.True(Files.UnzipFile(uid, false, out string msg), msg);
            Host.Write(folder, n + ".PrjPcb", "v2");
            Host.Write(folder, n + "_DSN/board.PcbDoc", "b");
            Host.Write(folder, "cache.GZ");

            Assert.True(LifeCycle.OnBeforeCheckIn(uid, out msg), msg);
            Assert.Equal("", msg);

            // The rebuilt zip holds the edited .PrjPcb, the sub-folder's file and the untouched
            // notes.txt, but not cache.GZ.
            Assert.Equal(new[] { n + ".PrjPcb=v2", "board.PcbDoc=b", "notes.txt=x" }, Entries(Path.Combine(folder, n + ".ZIP")));
            // Everything else extracted or added is deleted, sub-folder included; only the zip and
            // the .GZ remain.
            Assert.Equal(new[] { n + ".ZIP", "cache.GZ" }, Names(folder));
            Assert.Empty(Directory.GetDirectories(folder));
        }

        [Fact]
        public void LocalCheckOutUnzipsIntoTheCacheAndRefusesWhenTheFolderExists()
        {
            Host.WriteOptions("LOCAL_CHECKOUT_MODE=1");
            long uid = Project("A4L", out string folder);
            string n = "A4L" + Run, msg = null;

            // In local mode the files go to the cache's CheckedOut folder and the project folder
            // keeps only its zip.
            Assert.Throws<Win32Exception>(() => LifeCycle.OnBeforeCheckOut(uid, out msg));
            Assert.Equal(new[] { n + ".PrjPcb", "notes.txt" }, Names(Cache("CheckedOut", n)));
            Assert.Equal(new[] { n + ".ZIP" }, Names(folder));

            Assert.False(LifeCycle.OnBeforeCheckOut(uid, out msg));
            // The existing cache folder alone is enough to refuse, with this exact message.
            Assert.Equal("CHECKED OUT FOLDER ALREADY EXISTS: " + Cache("CheckedOut", n), msg);
        }

        [Fact]
        public void LocalCheckInWithoutTheCheckedOutFolderIsRefused()
        {
            // (The check-in of an existing cache folder is not run here: the cache path C:\Temp\... stays relative
            // under Mono, so CreateZipFile's compare with FileInfo.FullName never keeps the new zip.)
            Host.WriteOptions("LOCAL_CHECKOUT_MODE=1");
            long uid = Project("A5L", out string folder, "Checked Out", "CHECK_OUT_BY=" + Host.User);

            // With no cache folder to zip, check-in is refused before anything is touched.
            Assert.False(LifeCycle.OnBeforeCheckIn(uid, out string msg));
            Assert.Equal("CHECKED OUT FOLDER DOES NOT EXIST: " + Cache("CheckedOut", "A5L" + Run), msg);
        }

        [Fact]
        public void OpenProjectUsesMyCheckedOutFolderElseAViewingCopy()
        {
            long uid = Project("A3", out string folder, "Checked Out", "CHECK_OUT_BY=" + Host.User);
            string n = "A3" + Run, viewing = Cache("Viewing", n);

            // Checked out by the current user, the project opens from its own folder and no
            // Viewing copy is made.
            Assert.Throws<Win32Exception>(() => General.OpenProject(uid));
            Assert.False(Directory.Exists(viewing));

            Host.Set(uid, "STATE=Checked In", "CHECK_OUT_BY=");
            // Checked in, the zip is extracted into the Viewing copy.
            Assert.Throws<Win32Exception>(() => General.OpenProject(uid));
            Assert.Equal(new[] { n + ".PrjPcb", "notes.txt" }, Names(viewing));

            // Checked out by someone else: a copy of their folder, without the zip.
            Host.Set(uid, "STATE=Checked Out", "CHECK_OUT_BY=other");
            Host.Write(folder, n + ".PrjPcb", "v2");
            Assert.Throws<Win32Exception>(() => General.OpenProject(uid));
            // The copy takes the folder's files but not the zip. The earlier notes.txt is gone, so
            // the old Viewing copy is replaced rather than merged.
            Assert.Equal(new[] { n + ".PrjPcb" }, Names(viewing));
            Assert.Equal("v2", File.ReadAllText(Path.Combine(viewing, n + ".PrjPcb")));

            // Checked in with its zip missing: nothing to open.
            File.Delete(Path.Combine(folder, n + ".ZIP"));
            Host.Set(uid, "STATE=Checked In", "CHECK_OUT_BY=");
            // Does not throw, because nothing is opened, and the Viewing copy is left empty.
            General.OpenProject(uid);
            Assert.Empty(Names(viewing));
        }
    }
}
