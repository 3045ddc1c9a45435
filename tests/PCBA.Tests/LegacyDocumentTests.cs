// Legacy documents found, validated and associated through the view-models as the window
// joins them, and the project's associated legacy documents frozen through ApplicationStatic.
using System;
using System.IO;
using System.Threading;
using PCBA.ViewModel.LegacyDocuments;
using Xunit;

namespace PCBA.Tests
{
    /// <summary>
    /// The "host" collection gives these tests the shared Host fixture. Test parallelization is off
    /// for the assembly, so they run one after another against the same database and the same
    /// MWElectrical.par.
    /// </summary>
    [Collection("host")]
    public class LegacyDocumentTests
    {
        public LegacyDocumentTests()
        {
            // xUnit builds a new instance for each test, so the options file is rewritten before
            // every test. The template's tags are expected to take the project's values: project
            // PRJA with REVISION=B gives "Replaced by PRJA rev B" on the legacy row.
            Host.WriteOptions("LEGACY_DOCUMENT_DESCRIPTION_FORMAT=Replaced by <%ID%> rev <%REVISION%>");
        }

        private static string Value(long uid, string field)
        {
            return Host.Db.GetDocumentValue(uid, field);
        }

        /// <summary>The window's OK: the view-model starts the background method; waits for it to complete.</summary>
        private static void Associate(VMAssociateLegacy vm, bool allOk = true)
        {
            // The completion handler is attached before AssociateDocuments starts the work, so a
            // completion that comes quickly still sets the event. The 30-second wait fails the
            // test instead of blocking the run.
            using (var done = new ManualResetEventSlim())
            {
                vm.MyBackgroundProcessor.BackgroundWorker_Completed += (sender, method) => done.Set();
                vm.AssociateDocuments();
                Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            }
            // The background method's error message is passed as the assertion message, so a wrong
            // AllOk shows the reason.
            Assert.True(vm.BPMethod.AllOk == allOk, vm.BPMethod.ErrorMessage);
        }

        /// <summary>The find window's OK stays disabled; gives the validator's message.</summary>
        private static string Refusal(string id)
        {
            // The id goes in through the constructor, so the find window's validation has already
            // run when CmdOk is asked.
            var find = new VMFindLegacy("find", id);
            Assert.False(find.CmdOk.CanExecute(null));
            return find.ErrorMessage;
        }

        [Fact]
        public void AssociatingALegacyDocumentSetsTheFieldMovesItsAttachmentsAndFreezesIt()
        {
            string folder = Host.NewFolder("LGA");
            // Host.AddDocument sets STATE after the other fields, so the project is Checked Out
            // with revision B.
            long prj = Host.AddDocument(Path.Combine(folder, "PRJA.ZIP"), "Checked Out", "REVISION=B");
            long legacy = Host.AddDocument(Path.Combine(folder, "LGA1.DWG"), "Released");
            Host.AddDocument(Path.Combine(folder, "LGA2.DWG"), "New");
            Host.AddDocument(Path.Combine(folder, "LGA3.DWG"), "Obsolete");
            Host.AddDocument(Path.Combine(folder, "LGA4.PDF"), "Released");
            Assert.True(global::SharedCode.MyMwPdmApi.CallCommandShell("AddAttachment", new[] { Host.Write(folder, "LGA1.PDF"), legacy.ToString() }));

            var find = new VMFindLegacy("find", "LGA");
            find.UpdatePossibleValues();
            // The expected list keeps only the .DWG rows that are not Obsolete. LGA3 is Obsolete,
            // and LGA4 is a .PDF, which is outside LEGACY_DOCUMENT_TYPES=.DWG from Host's options.
            Assert.Equal(new[] { "LGA1", "LGA2" }, find.PossibleValues);
            find.SelectedValue = "LGA1";
            Assert.True(find.CmdOk.CanExecute(null), find.ErrorMessage);
            string chosen = null;
            // OKSelected is handled before CmdOk runs, and the id it gives is passed on to the
            // association view-model as the window would pass it.
            find.OKSelected += (sender, id) => chosen = id;
            find.CmdOk.Execute(null);

            var vm = new VMAssociateLegacy(prj);
            // OK is expected to stay disabled until a legacy id is set.
            Assert.False(vm.CmdOk.CanExecute(null));
            vm.LegacyPcbaFile = chosen;
            Assert.True(vm.CmdOk.CanExecute(null));
            Associate(vm);

            Assert.Equal("LGA1", Value(prj, "LEGACY_PCBA_NUMBER"));
            // The PDF attached to the legacy row is expected to end up on the project row, with
            // DOC_UID equal to prj.
            Assert.Equal(prj.ToString(), Host.Db.GetValue("SELECT DOC_UID FROM DBW_ATTACHMENTS WHERE FILE_NAME = 'LGA1.PDF'"));
            Assert.Equal("Obsolete", Value(legacy, "STATE"));
            Assert.Equal("Replaced by PRJA rev B", Value(legacy, "DESCRIPTION"));
        }

        [Fact]
        public void TheValidatorRefusesAnIdNotAmongTheLegacyTypesANonReleasedOneAndOneAlreadyAssociated()
        {
            string folder = Host.NewFolder("LGB");
            Host.AddDocument(Path.Combine(folder, "LGB1.PDF"), "Released");
            Host.AddDocument(Path.Combine(folder, "LGB2.DWG"), "Checked In");
            Host.AddDocument(Path.Combine(folder, "LGB3.DWG"), "Released");
            Host.AddDocument(Path.Combine(folder, "PRJB.ZIP"), "Checked Out", "LEGACY_SCHEMATIC_NUMBER=LGB3");

            // The three refusals are, in order: a PDF, which is not a legacy type and so is not
            // found; a Checked In row, whose state is wrong; and an id already named in PRJB's
            // LEGACY_SCHEMATIC_NUMBER.
            Assert.Equal("NO RECORD FOUND FOR ID: LGB1", Refusal("LGB1"));
            Assert.Equal("DOCUMENT LGB2 IS IN AN INAPPROPRIATE STATE: Checked In", Refusal("LGB2"));
            Assert.Equal("DOCUMENT LGB3 IS ALREADY ASSIGNED: PRJB", Refusal("LGB3"));
        }

        [Fact]
        public void ASecondAssociationLeavesTheDocumentAlreadyAssociated()
        {
            string folder = Host.NewFolder("LGC");
            long prj = Host.AddDocument(Path.Combine(folder, "PRJC.ZIP"), "Checked Out", "REVISION=A");
            long first = Host.AddDocument(Path.Combine(folder, "LGC1.DWG"), "Released");
            long second = Host.AddDocument(Path.Combine(folder, "LGC2.DWG"), "Released");
            var vm = new VMAssociateLegacy(prj);
            vm.LegacyPcbaFile = "LGC1";
            Associate(vm);
            // The description is changed after the first association, so the final check can show
            // that the second association leaves the first document alone.
            Host.Set(first, "DESCRIPTION=kept");

            var again = new VMAssociateLegacy(prj);
            // With the PCBA field already set, selecting a PCBA is disabled. OK stays off until
            // another field, here the PCB, is given.
            Assert.False(again.CmdSelectPcba.CanExecute(null));
            Assert.False(again.CmdOk.CanExecute(null));
            again.LegacyPcbFile = "LGC2";
            Associate(again);

            Assert.Equal("kept", Value(first, "DESCRIPTION"));
            Assert.Equal("LGC2", Value(prj, "LEGACY_PCB_NUMBER"));
            Assert.Equal("Obsolete", Value(second, "STATE"));
        }

        [Fact]
        public void ARevisionThatCannotBeFrozenIsReportedAndKeepsItsDescription()
        {
            // Each NewFolder call makes a fresh numbered parent folder, so the two LGE1.DWG rows
            // below live in different folders. The id LGE1 then matches one Released revision and
            // one Checked In revision.
            long prj = Host.AddDocument(Path.Combine(Host.NewFolder("LGE"), "PRJE.ZIP"), "Checked Out", "REVISION=A");
            long released = Host.AddDocument(Path.Combine(Host.NewFolder("LGE"), "LGE1.DWG"), "Released");
            long inWork = Host.AddDocument(Path.Combine(Host.NewFolder("LGE"), "LGE1.DWG"), "Checked In");
            var vm = new VMAssociateLegacy(prj);
            vm.LegacyPcbaFile = "LGE1";

            // The association is expected to report failure because one of the matching revisions
            // cannot be made Obsolete.
            Associate(vm, false);

            Assert.Equal("ERROR ASSOCIATING DOCUMENT: LGE1 - FAILED TO ASSOCIATE ALL DOCUMENTS", vm.BPMethod.ErrorMessage);
            Assert.Equal(new[] { "Obsolete", "Replaced by PRJE rev A" }, new[] { Value(released, "STATE"), Value(released, "DESCRIPTION") });
            // The Checked In revision is expected to keep its state and an empty description. The
            // Released one is still frozen.
            Assert.Equal(new[] { "Checked In", "" }, new[] { Value(inWork, "STATE"), Value(inWork, "DESCRIPTION") });
        }

        [Fact]
        public void ObsoleteLegacyDocumentsFreezesTheProjectsAssociatedDocumentsOnly()
        {
            string folder = Host.NewFolder("LGD");
            long pcba = Host.AddDocument(Path.Combine(folder, "LGD1.DWG"), "Released");
            long pcb = Host.AddDocument(Path.Combine(folder, "LGD2.DWG"), "Released");
            long schematic = Host.AddDocument(Path.Combine(folder, "LGD3.DWG"), "Released");
            long other = Host.AddDocument(Path.Combine(folder, "LGD4.DWG"), "Released");
            // PCB_NUMBER is not one of the three LEGACY_ fields, so LGD4 is expected to stay
            // Released.
            long prj = Host.AddDocument(Path.Combine(folder, "PRJD.ZIP"), "Released",
                "LEGACY_PCBA_NUMBER=LGD1", "LEGACY_PCB_NUMBER=LGD2", "LEGACY_SCHEMATIC_NUMBER=LGD3", "PCB_NUMBER=LGD4");

            // This is called directly, without any view-model, against the project's own fields.
            ApplicationStatic.ObsoleteLegacyDocuments(prj);

            Assert.Equal(new[] { "Obsolete", "Obsolete", "Obsolete", "Released" },
                new[] { Value(pcba, "STATE"), Value(pcb, "STATE"), Value(schematic, "STATE"), Value(other, "STATE") });
        }
    }
}
