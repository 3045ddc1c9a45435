// Admin global options and user options, through the view-models as their windows use them.
using System.IO;
using System.Linq;
using GARVAREN.Common.Logging;
using PCBA.Data.Interfaces;
using PCBA.Data.Logging;
using PCBA.Data.Options;
using PCBA.ViewModel;
using PCBA.ViewModel.Admin;
using PCBA.ViewModel.UserOptions;
using Xunit;

namespace PCBA.Tests
{
    [Collection("host")]
    public class OptionsTests
    {
        private static string ParFile => Path.Combine(Host.ParDir, "MWElectrical.par");

        public OptionsTests()
        {
            // Each attachment entry is an extension followed by six 0/1 flags, or by none as for
            // .XLS. Flags below lists them in the same order, so ".PDF,1,0,0,0,0,0" reads back as
            // RequirePcba only.
            Host.WriteOptions("ATTACHMENT_FILE_TYPES=.PDF,1,0,0,0,0,0;.DOC,0,1,0,0,0,0;.XLS", "LEGACY_DOCUMENT_TYPES=.DWG;.DXF;.IDW");
        }

        // What UIAttachments / UILegacyDocuments do when a row's text box is left (or Return is pressed).
        private static void Type(VMGlobalOptions vm, VMRequiredAttachment row, string text)
        {
            // Values are trimmed before comparing. Because the compare ignores case, a change of
            // case alone is not counted as an edit. An empty StartingValue marks the blank last
            // row, so typing into it counts as an add.
            row.DocExt = text.Trim();
            if (row.StartingValue.ToUpper() != row.DocExt.ToUpper())
            {
                if (string.IsNullOrWhiteSpace(row.StartingValue)) vm.AllowedFileTypeAdded(row); else vm.AllowedFileTypeModified(row);
            }
        }

        private static void Type(VMGlobalOptions vm, VMStringValue row, string text)
        {
            row.StrValue = text.Trim();
            if (row.StartingValue.ToUpper() != row.StrValue.ToUpper())
            {
                if (string.IsNullOrWhiteSpace(row.StartingValue)) vm.LegacyFileTypeAdded(row); else vm.LegacyFileTypeModified(row);
            }
        }

        private static string Flags(IRequiredAttachment ra)
        {
            return string.Join(",", ra.DocExt, ra.RequirePcba, ra.RequirePcb, ra.RequireSchema, ra.RequirePcbaBom, ra.RequirePcbBom, ra.RequireSchemaBom);
        }

        [Fact]
        public void EditedAttachmentAndLegacyTypesAreSavedAndReadBack()
        {
            var vm = new VMGlobalOptions();
            vm.LoadAll();
            // A blank last row is expected for new entries, and it cannot be deleted.
            Assert.Equal(new[] { ".PDF", ".DOC", ".XLS", "" }, vm.RequiredAttachments.Select(r => r.DocExt));
            Assert.Equal(new[] { ".DWG", ".DXF", ".IDW", "" }, vm.LegacyDocumentTypes.Select(r => r.StrValue));
            Assert.False(vm.RequiredAttachments.Last().CanDelete);

            // In this trace .PDF gains SchemaBom, .DOC becomes docx, .XLS is deleted, and the
            // blank row becomes step with PcbaBom. The expected saved values add the dot and keep
            // the case the user typed.
            vm.RequiredAttachments[0].RequireSchemaBom = true;
            Type(vm, vm.RequiredAttachments[1], " docx ");
            vm.RequiredAttachments[2].CmdDelete.Execute(null);
            VMRequiredAttachment added = vm.RequiredAttachments.Last();
            Type(vm, added, "step");
            added.RequirePcbaBom = true;
            Assert.True(added.CanDelete);
            Assert.Equal("", vm.RequiredAttachments.Last().DocExt);

            // For the legacy list: .DXF becomes sch, .IDW is deleted, and .brd is typed into the
            // blank row. Each add leaves a new blank row last.
            Type(vm, vm.LegacyDocumentTypes[1], "sch");
            vm.LegacyDocumentTypes[2].CmdDelete.Execute(null);
            Type(vm, vm.LegacyDocumentTypes.Last(), ".brd");
            Assert.Equal("", vm.LegacyDocumentTypes.Last().StrValue);

            Assert.True(vm.SaveChanges());

            // Reloading from the file shows what SaveChanges actually wrote, not just the
            // view-model's state.
            GlobalOptions.Instance.LoadOptions();
            Assert.Equal(new[] { ".PDF,True,False,False,False,False,True", ".docx,False,True,False,False,False,False", ".step,False,False,False,True,False,False" },
                GlobalOptions.Instance.AttachmentFileTypes.Select(Flags));
            Assert.Equal(new[] { ".DWG", ".sch", ".brd" }, GlobalOptions.Instance.LegacyDocumentTypes);
            // The folder options, which were not edited, are expected to survive the save
            // unchanged.
            Assert.Equal(Host.BrowseFolder, GlobalOptions.Instance.BrowseFolder);
            Assert.Equal(Host.AttachmentsFolder, GlobalOptions.Instance.AttachmentsFolder);
        }

        [Fact]
        public void RequireFlagsAreNotSavedWhenApprovalWithoutAttachmentsIsAllowed()
        {
            // When approval without attachments is allowed, the PDF's require flag is expected to
            // be dropped on save, leaving the bare extension in the file.
            Host.WriteOptions("ATTACHMENT_FILE_TYPES=.PDF,1,0,0,0,0,0", "ALLOWED_TO_APPROVE_WITHOUT_ATTACHMENTS=1");
            var vm = new VMGlobalOptions();
            vm.LoadAll();

            Assert.True(vm.SaveChanges());

            Assert.Contains("ATTACHMENT_FILE_TYPES=.PDF", File.ReadAllLines(ParFile));
            Assert.Equal(".PDF,False,False,False,False,False,False", Flags(GlobalOptions.Instance.AttachmentFileTypes.Single()));
        }

        [Fact]
        public void SaveChangesFailsWhenTheOptionsFileCannotBeWritten()
        {
            var vm = new VMGlobalOptions();
            vm.LoadAll();
            // Putting a directory where the file was makes the write fail. The finally block
            // removes it and restores the options file for later tests.
            File.Delete(ParFile);
            Directory.CreateDirectory(ParFile);
            try
            {
                Assert.False(vm.SaveChanges());
            }
            finally
            {
                Directory.Delete(ParFile);
                Host.WriteOptions();
            }
        }

        [Fact]
        public void UserOptionsAreSavedThroughTheLogger()
        {
            // The logger is shared across tests, so its three settings are saved here and put back
            // in finally.
            ILogger logger = AppLogger.Instance.Logger;
            bool info = logger.IsInfoEnabled(), debug = logger.IsDebugEnabled();
            int days = logger.LogDays;
            try
            {
                var vm = new VMUserOptions();
                vm.LogInfo = true;
                vm.LogDebug = true;
                vm.MaxLogDays = 3;
                Assert.True(vm.CmdOk.CanExecute(null));
                vm.SaveSettings();
                Assert.True(logger.IsInfoEnabled());
                Assert.True(logger.IsDebugEnabled());
                Assert.Equal(3, logger.LogDays);
                // After a save, OK is expected to stay disabled until something changes again.
                Assert.False(vm.CmdOk.CanExecute(null));

                vm.LogInfo = false;
                // Turning info off is expected to turn debug off as well.
                Assert.False(vm.LogDebug);
                vm.MaxLogDays = 5;
                vm.SaveSettings();

                // A second logger made for the same name is expected to see the saved values,
                // which shows they were stored and not only set on the shared instance.
                var reread = new GARVAREN_Logger_NLOG("MWElectrical");
                Assert.False(reread.IsInfoEnabled());
                Assert.False(reread.IsDebugEnabled());
                Assert.Equal(5, reread.LogDays);
                Assert.False(logger.IsDebugEnabled());
            }
            finally
            {
                if (info) logger.EnableInfoAndWarningLogging(); else logger.DisableInfoAndWarningLogging();
                if (debug) logger.EnableDebugAndTraceLogging(); else logger.DisableDebugAndTraceLogging();
                logger.SetLogDays(days);
            }
        }
    }
}
