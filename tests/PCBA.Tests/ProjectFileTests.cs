// The jobs ApplicationStatic hands to PCBA.Logic, on document rows and files the tests make.
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using PCBA.Data.Options;
using PCBA.Logic.Utility;
using Xunit;

namespace PCBA.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection never run in parallel with each other, so these tests
    /// take turns using the folders and options file that Host manages.
    /// </summary>
    [Collection("host")]
    public class ProjectFileTests
    {
        /// <summary>
        /// Native mknod from libc, used to create a special file; it returns 0 on success, so this
        /// needs a platform that ships libc.
        /// </summary>
        [DllImport("libc")]
        private static extern int mknod(string path, uint mode, ulong dev);

        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts from the options
        /// Host.WriteOptions writes with no entries; tests that need options call it again.
        /// </summary>
        public ProjectFileTests()
        {
            Host.WriteOptions();
        }

        /// <summary>
        /// Writes each named file into a fresh "source" folder and zips that folder into
        /// folder/zipName, so the files sit at the archive root and the zip lands beside the
        /// project files.
        /// </summary>
        private static string Zip(string folder, string zipName, params string[] files)
        {
            string source = Host.NewFolder("source");
            foreach (string f in files)
            {
                Host.Write(source, f);
            }
            string zip = Path.Combine(folder, zipName);
            ZipFile.CreateFromDirectory(source, zip);
            return zip;
        }

        [Fact]
        public void UnzipExtractsBesideTheZipAndRefusesToOverwriteUnlessAsked()
        {
            string folder = Host.NewFolder("P1");
            long uid = Host.AddDocument(Zip(folder, "P1.ZIP", "P1.PrjPcb", "notes.txt"));

            // The second argument is false here and on the retry, and msg becomes the assertion
            // text if the call fails.
            Assert.True(Files.UnzipFile(uid, false, out string msg), msg);
            Assert.True(File.Exists(Path.Combine(folder, "P1.PrjPcb")));
            Assert.True(File.Exists(Path.Combine(folder, "notes.txt")));

            // The first run left both files beside the zip, so this run finds them and returns
            // false instead of overwriting them.
            Assert.False(Files.UnzipFile(uid, false, out msg));
            Assert.Contains("EXISTING FILES COULD BE OVERWRITTEN:", msg);
            // The message gives the whole path in upper case, so the expected path is upper-cased
            // the same way.
            Assert.Contains(Path.Combine(folder, "NOTES.TXT").ToUpper(), msg);
        }

        [Fact]
        public void UnzipRefusesARecordWhoseFileIsNotAZip()
        {
            string folder = Host.NewFolder("P1b");
            // The row points at a plain .PrjPcb file, which is not a zip archive.
            long uid = Host.AddDocument(Host.Write(folder, "P1b.PrjPcb"));

            Assert.False(Files.UnzipFile(uid, false, out string msg));
            Assert.StartsWith("NOT A VALID ZIP FILE:", msg);
        }

        [Fact]
        public void ZipHoldsTheFolderWithoutSystemFilesAndDeletesTheRest()
        {
            string folder = Host.NewFolder("P2");
            // P2.ZIP does not exist yet, and CreateZipFile builds it from the folder's contents.
            long uid = Host.AddDocument(Path.Combine(folder, "P2.ZIP"));
            Host.Write(folder, "P2.PrjPcb");
            Host.Write(folder, "P2_DSN/board.PcbDoc");
            // The .GZ, .TREE and __DBWUNCHK__ files must stay out of the archive; the asserts
            // below expect the first two still on disk.
            Host.Write(folder, "cache.GZ");
            Host.Write(folder, "view.TREE");
            Host.Write(folder, "__DBWUNCHK__P2");

            Assert.True(Files.CreateZipFile(uid, true, true, out string msg), msg);

            using (ZipArchive zip = ZipFile.OpenRead(Path.Combine(folder, "P2.ZIP")))
            {
                // Separators are turned into '/', directory entries are dropped and the names are
                // sorted, so only the set of file paths is compared.
                Assert.Equal(new[] { "P2.PrjPcb", "P2_DSN/board.PcbDoc" }, zip.Entries.Select(e => e.FullName.Replace('\\', '/')).Where(n => !n.EndsWith("/")).OrderBy(n => n));
            }
            Assert.False(File.Exists(Path.Combine(folder, "P2.PrjPcb")));
            Assert.False(Directory.Exists(Path.Combine(folder, "P2_DSN")));
            Assert.True(File.Exists(Path.Combine(folder, "cache.GZ")));
            Assert.True(File.Exists(Path.Combine(folder, "view.TREE")));
        }

        [Fact]
        public void ZipFailsAndKeepsTheFolderWhenANestedFileCannotBeCopied()
        {
            string folder = Host.NewFolder("P2c");
            long uid = Host.AddDocument(Path.Combine(folder, "P2c.ZIP"));
            Host.Write(folder, "P2c.PrjPcb");
            Host.Write(folder, "P2c_DSN/board.PcbDoc");
            // A file nobody can read, as one locked by another program is on Windows: here a socket.
            Assert.Equal(0, mknod(Path.Combine(folder, "P2c_DSN", "locked.PcbDoc"), 0xC1A4, 0));

            // The socket cannot be read, so copying the nested folder fails partway through.
            Assert.False(Files.CreateZipFile(uid, true, true, out string msg));

            // On failure no zip is left behind and the project files stay in place.
            Assert.False(File.Exists(Path.Combine(folder, "P2c.ZIP")));
            Assert.True(File.Exists(Path.Combine(folder, "P2c_DSN", "board.PcbDoc")));
        }

        [Fact]
        public void ApprovalNeedsEachRequiredAttachmentOnDisk()
        {
            Host.WriteOptions("ATTACHMENT_FILE_TYPES=.PDF,1,0,0,1,0,0");
            string folder = Host.NewFolder("P3");
            // With PCBA_NUMBER=P3 and REVISION=B the required names are P3.B.PDF and P3_BOM.B.PDF.
            long uid = Host.AddDocument(Path.Combine(folder, "P3.ZIP"), "Checked In", "PCBA_NUMBER=P3", "REVISION=B");

            Assert.False(LifeCycle.AllowedToApprove(uid, out string msg));
            // The missing names come one per line, and "\r" is stripped so either line ending
            // matches.
            Assert.Equal("P3.B.PDF\nP3_BOM.B.PDF", msg.Replace("\r", ""));

            foreach (string name in new[] { "P3.B.PDF", "P3_BOM.B.PDF" })
            {
                // Writes each file into the attachments folder, then attaches it to the row
                // through the command shell, passing the path and the uid.
                Assert.True(global::SharedCode.MyMwPdmApi.CallCommandShell("AddAttachment", new[] { Host.Write(Host.AttachmentsFolder, name), uid.ToString() }));
            }
            Assert.True(LifeCycle.AllowedToApprove(uid, out msg), msg);

            // The attachment record still exists, but the file is gone from disk, so only that
            // name is reported.
            File.Delete(Path.Combine(Host.AttachmentsFolder, "P3_BOM.B.PDF"));
            Assert.False(LifeCycle.AllowedToApprove(uid, out msg));
            Assert.Equal("P3_BOM.B.PDF", msg);
        }

        [Fact]
        public void ApprovalWithoutAttachmentsIsAllowedWhenTheOptionSaysSo()
        {
            // Here the .PDF entry has different flags and the allow option is set, so approval
            // passes with no attachments at all.
            Host.WriteOptions("ATTACHMENT_FILE_TYPES=.PDF,1,0,0,0,0,0", "ALLOWED_TO_APPROVE_WITHOUT_ATTACHMENTS=1");
            long uid = Host.AddDocument(Path.Combine(Host.NewFolder("P4"), "P4.ZIP"), "Checked In", "PCBA_NUMBER=P4", "REVISION=A");

            Assert.True(LifeCycle.AllowedToApprove(uid, out string msg), msg);
        }

        [Fact]
        public void SetParentProjectWritesTheOptionsFile()
        {
            long uid = Host.AddDocument(Path.Combine(Host.NewFolder("PARENT"), "PARENT.ZIP"));

            Assert.True(PCBA.Logic.Admin.GlobalOptions.SetParentProject(uid));

            Assert.Contains("PARENT_PROJECT_UID=" + uid, File.ReadAllLines(Path.Combine(Host.ParDir, "MWElectrical.par")));
            Assert.Contains("BROWSE_FOLDER=" + Host.BrowseFolder, File.ReadAllLines(Path.Combine(Host.ParDir, "MWElectrical.par")));
            // The loaded options instance reflects the new uid as well as the file.
            Assert.Equal(uid, GlobalOptions.Instance.ParentProjectUid);
        }
    }
}
