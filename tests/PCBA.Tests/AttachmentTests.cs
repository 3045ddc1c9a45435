// Attachments picked in the WinForms open-file dialog (driven under Xvfb) are checked,
// moved and attached; attachments of older revisions are archived with their rows.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using PCBA.Logic.Attachments;
using Xunit;

namespace PCBA.Tests
{
    /// <summary>
    /// In the "host" collection because every test writes the shared options and attachment
    /// folders.
    /// </summary>
    [Collection("host")]
    public class AttachmentTests
    {
        /// <summary>
        /// Writes the options without extra keys before each test, so the ATTACHMENT_SUB_FOLDER
        /// setting from one test does not carry into the next.
        /// </summary>
        public AttachmentTests()
        {
            Host.WriteOptions();
        }

        /// <summary>Runs AddAttachment, picking the files in its open-file dialog; gives the titles of the message boxes it showed.</summary>
        private static List<string> AddPicking(long uid, params string[] files)
        {
            // The callback sees each form shown during AddAttachment. A form with an Open button
            // is taken as the file dialog, and it is filled only while visible. Its result tells
            // MessageBoxes whether the form was that dialog.
            using (var boxes = new MessageBoxes(form =>
            {
                List<Control> controls = All(form).ToList();
                Button open = controls.OfType<Button>().FirstOrDefault(b => b.Text == "Open");
                if (open != null && form.Visible)
                {
                    // the dialog's file name box takes several quoted full paths
                    controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = string.Join(" ", files.Select(f => "\"" + f + "\""));
                    open.PerformClick();
                }
                return open != null;
            }))
            {
                AttachmentManagement.AddAttachment(uid);
                return boxes.Titles;
            }
        }

        /// <summary>
        /// Depth-first walk: each control is followed by all of its descendants, so controls are
        /// found however deeply panels nest them.
        /// </summary>
        private static IEnumerable<Control> All(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        /// <summary>
        /// One "directory|file|revision" string per attachment row, ordered by file name so the
        /// expected arrays have a fixed order.
        /// </summary>
        private static string[] Rows(long uid)
        {
            return Host.Query("SELECT FILE_DIRECTORY, FILE_NAME, REVISION FROM DBW_ATTACHMENTS WHERE DOC_UID = @p0 ORDER BY FILE_NAME", uid)
                .Select(r => r[0] + "|" + r[1] + "|" + r[2]).ToArray();
        }

        /// <summary>
        /// A checked-out project whose PCBA, PCB and schematic numbers come from the id, e.g. "A6"
        /// gives A6, PCB-A6 and SCH-A6. The tests expect attachment names to start with one of
        /// these and to carry the project's revision.
        /// </summary>
        private static long Project(string id, string revision)
        {
            return Host.AddDocument(Path.Combine(Host.NewFolder(id), id + ".ZIP"), "Checked Out", "PCBA_NUMBER=" + id, "PCB_NUMBER=PCB-" + id, "SCHEMATIC_NUMBER=SCH-" + id, "REVISION=" + revision);
        }

        [Fact]
        public void AddMovesPickedFilesIntoTheAttachmentsFolderAndAttachesThem()
        {
            long uid = Project("A6", "B");
            string picked = Host.NewFolder("picked");

            // A6.B.PDF uses the PCBA number; SCH-A6_BOM.B.PDF uses the schematic number with a
            // suffix. Both carry revision B.
            List<string> titles = AddPicking(uid, Host.Write(picked, "A6.B.PDF"), Host.Write(picked, "SCH-A6_BOM.B.PDF"));

            // No message box at all means neither file was refused.
            Assert.Empty(titles);
            Assert.Empty(Directory.GetFiles(picked));
            Assert.True(File.Exists(Path.Combine(Host.AttachmentsFolder, "A6.B.PDF")));
            Assert.True(File.Exists(Path.Combine(Host.AttachmentsFolder, "SCH-A6_BOM.B.PDF")));
            string dir = Host.AttachmentsFolder + Path.DirectorySeparatorChar;
            // The stored directory ends with a separator.
            Assert.Equal(new[] { dir + "|A6.B.PDF|B", dir + "|SCH-A6_BOM.B.PDF|B" }, Rows(uid));
        }

        [Fact]
        public void AddRefusesAWrongPrefixOrRevisionAndLeavesTheFile()
        {
            long uid = Project("A6R", "B");
            string picked = Host.NewFolder("picked");
            // X6 matches none of the project's three numbers.
            string wrongPrefix = Host.Write(picked, "X6.B.PDF");
            // The prefix is right, but the revision A does not match the project's B.
            string wrongRevision = Host.Write(picked, "A6R.A.PDF");

            List<string> titles = AddPicking(uid, wrongPrefix, wrongRevision);

            // One ERROR box per refused file; neither file is moved and no row is written.
            Assert.Equal(new[] { "ERROR", "ERROR" }, titles);
            Assert.True(File.Exists(wrongPrefix));
            Assert.True(File.Exists(wrongRevision));
            Assert.Empty(Rows(uid));
        }

        [Fact]
        public void AddByPcbaNumberPutsTheFileInTheProjectsSubFolder()
        {
            // With the sub-folder option, the file goes into a folder named after the PCBA number.
            // A PCB-number prefix is accepted too.
            Host.WriteOptions("ATTACHMENT_SUB_FOLDER=1");
            long uid = Project("A6S", "C");

            AddPicking(uid, Host.Write(Host.NewFolder("picked"), "PCB-A6S.C.PDF"));

            string dir = Path.Combine(Host.AttachmentsFolder, "A6S");
            Assert.True(File.Exists(Path.Combine(dir, "PCB-A6S.C.PDF")));
            Assert.Equal(new[] { dir + Path.DirectorySeparatorChar + "|PCB-A6S.C.PDF|C" }, Rows(uid));
        }

        [Fact]
        public void ArchiveMovesOlderRevisionsAttachmentsAndTheirRows()
        {
            long uid = Project("A7", "A");
            // CallCommandShell attaches without the dialog. The revision is then raised to B
            // before the second file, so the A file becomes the older revision.
            Assert.True(global::SharedCode.MyMwPdmApi.CallCommandShell("AddAttachment", new[] { Host.Write(Host.AttachmentsFolder, "A7.A.PDF"), uid.ToString() }));
            Host.Set(uid, "REVISION=B");
            Assert.True(global::SharedCode.MyMwPdmApi.CallCommandShell("AddAttachment", new[] { Host.Write(Host.AttachmentsFolder, "A7.B.PDF"), uid.ToString() }));

            // Only the attachment whose revision differs from the current B is expected to move,
            // together with its row.
            AttachmentManagement.ArchiveAttachments(uid);

            Assert.False(File.Exists(Path.Combine(Host.AttachmentsFolder, "A7.A.PDF")));
            Assert.True(File.Exists(Path.Combine(Host.ArchiveFolder, "A7.A.PDF")));
            Assert.True(File.Exists(Path.Combine(Host.AttachmentsFolder, "A7.B.PDF")));
            // the code writes the archive folder with a Windows separator
            Assert.Equal(new[] { Host.ArchiveFolder + "\\|A7.A.PDF|A", Host.AttachmentsFolder + Path.DirectorySeparatorChar + "|A7.B.PDF|B" }, Rows(uid));
        }
    }
}
