// The local cache clean-up tool through VMCleanUpTool as CleanUpToolWindow joins it, on a cache the tests make.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using PCBA.Data.Options;
using PCBA.ViewModel.CleanUpLocalCache;
using Xunit;

namespace PCBA.Tests
{
    /// <summary>
    /// In the "host" collection because it empties and refills the shared local cache.
    /// </summary>
    [Collection("host")]
    public class CleanUpTests
    {
        /// <summary>
        /// The cache root is read once; Item and Names build and strip paths against it.
        /// </summary>
        private static readonly string Cache = GlobalOptions.Instance.GetFullLocalCacheFolder();

        /// <summary>
        /// Every top-level cache folder is deleted before each test, so the loaded tree holds only
        /// what the test writes.
        /// </summary>
        public CleanUpTests()
        {
            Host.WriteOptions();
            foreach (string dir in Directory.GetDirectories(Cache))
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Starts the program directly without a shell, waits for it, and fails the test on any
        /// non-zero exit code.
        /// </summary>
        private static void Run(string file, string arguments)
        {
            using (Process process = Process.Start(new ProcessStartInfo(file, arguments) { UseShellExecute = false }))
            {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        private static string Item(string relativePath)
        {
            return Path.Combine(Cache, relativePath);
        }

        private static void MakeCache()
        {
            // CU_R1 is registered and checked in; CU_C1 is checked out by the current user, CU_C2
            // by someone else. Register/CU_R2 and Attachments/sub/loose.PDF match no document.
            long registered = Host.AddDocument(Path.Combine(Host.NewFolder("CU_R1"), "CU_R1.ZIP"), "Checked In", "PCBA_NUMBER=CU_R1");
            Host.AddDocument(Path.Combine(Host.NewFolder("CU_C1"), "CU_C1.ZIP"), "Checked Out", "PCBA_NUMBER=CU_C1", "CHECK_OUT_BY=" + Host.User);
            Host.AddDocument(Path.Combine(Host.NewFolder("CU_C2"), "CU_C2.ZIP"), "Checked Out", "PCBA_NUMBER=CU_C2", "CHECK_OUT_BY=other");
            foreach (string file in new[] { "Viewing/V1/a.txt", "Viewing/V1/c.txt", "Viewing/b.txt", "Attachments/CU_R1.A.PDF", "Attachments/sub/loose.PDF",
                                            "Register/CU_R1/x.txt", "Register/CU_R2/y.txt", "CheckedOut/CU_C1/z.txt", "CheckedOut/CU_C2/w.txt" })
            {
                Host.Write(Cache, file);
            }
            // Only CU_R1.A.PDF gets an attachment row, which is what marks it for deletion in the
            // loaded tree.
            Assert.True(global::SharedCode.MyMwPdmApi.CallCommandShell("AddAttachment", new[] { Item("Attachments/CU_R1.A.PDF"), registered.ToString() }));
        }

        /// <summary>Loads the tree as the window does when it opens.</summary>
        private static VMCleanUpTool Load()
        {
            VMCleanUpTool vm = new VMCleanUpTool();
            using (ManualResetEventSlim loaded = new ManualResetEventSlim())
            {
                // The handler is attached before Load so the event cannot be missed. The wait
                // fails the test after 30 seconds.
                vm.FinishedLoading += (sender, e) => loaded.Set();
                vm.Load();
                Assert.True(loaded.Wait(30000));
            }
            return vm;
        }

        /// <summary>Clicks Clean Up: the window starts the clean-up when the view-model says it started.</summary>
        private static void CleanUp(VMCleanUpTool vm)
        {
            using (ManualResetEventSlim cleaned = new ManualResetEventSlim())
            {
                // Both handlers go on before the command runs. StartedCleaning calls CleanUp as
                // the window does; without it the clean-up never starts and the wait times out.
                vm.StartedCleaning += (sender, e) => vm.CleanUp();
                vm.FinishedCleaning += (sender, e) => cleaned.Set();
                vm.CmdCleanUp.Execute(null);
                Assert.True(cleaned.Wait(30000));
            }
        }

        private static IEnumerable<VMDeleteItem> Tree(IEnumerable<VMDeleteItem> items)
        {
            // Flattens the tree depth-first: each item is followed by the whole subtree of a
            // folder's children.
            return items.SelectMany(i => new[] { i }.Concat(i is VMDeleteFolder folder ? Tree(folder.ChildrenObservable) : new VMDeleteItem[0]));
        }

        private static string[] Names(IEnumerable<string> fullPaths)
        {
            // Strips the cache root and one separator. Ordinal sorting puts upper case first, e.g.
            // "Viewing/V1" before "Viewing/b.txt" because 'V' < 'b'.
            return fullPaths.Select(p => p.Substring(Cache.Length + 1)).OrderBy(p => p, StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void LoadTicksViewingAttachedRegisteredAndNotMyCheckedOutItems()
        {
            MakeCache();

            VMCleanUpTool vm = Load();

            // The top folders are compared in the order the view-model builds them, not sorted.
            Assert.Equal(new[] { "Viewing", "Attachments", "Register", "CheckedOut" }, vm.ItemsObservable.Select(i => i.Name));
            Assert.All(vm.ItemsObservable, i => Assert.False(i.DeleteMe || i.IAmEnabled || i.IAmVisible));
            // Ticked: all Viewing content, the attached PDF, the registered CU_R1 folder and the
            // folder checked out by someone else. Not ticked: loose.PDF, the unregistered CU_R2
            // and the current user's CU_C1.
            Assert.Equal(new[] { "Attachments/CU_R1.A.PDF", "CheckedOut/CU_C2", "CheckedOut/CU_C2/w.txt", "Register/CU_R1", "Register/CU_R1/x.txt",
                                 "Viewing/V1", "Viewing/V1/a.txt", "Viewing/V1/c.txt", "Viewing/b.txt" },
                         Names(Tree(vm.ItemsObservable).Where(i => i.DeleteMe).Select(i => i.FullPath)));
            // Disabled, and so not selectable: the four top folders and the current user's
            // checked-out folder with its contents.
            Assert.Equal(new[] { "Attachments", "CheckedOut", "CheckedOut/CU_C1", "CheckedOut/CU_C1/z.txt", "Register", "Viewing" },
                         Names(Tree(vm.ItemsObservable).Where(i => !i.IAmEnabled).Select(i => i.FullPath)));
        }

        [Fact]
        public void CleanUpDeletesTheTickedItemsAndKeepsTheRest()
        {
            MakeCache();
            VMCleanUpTool vm = Load();
            Tree(vm.ItemsObservable).Single(i => i.FullPath == Item("Viewing/V1/a.txt")).DeleteMe = false;

            CleanUp(vm);

            Assert.True(vm.BPCleanUp.AllOk);
            Assert.Equal("", vm.BPCleanUp.Results.ListMessage);
            // The remaining entries: every unticked item, the folders holding them, and the top
            // folders.
            Assert.Equal(new[] { "Attachments", "Attachments/sub", "Attachments/sub/loose.PDF", "CheckedOut", "CheckedOut/CU_C1", "CheckedOut/CU_C1/z.txt",
                                 "Register", "Register/CU_R2", "Register/CU_R2/y.txt", "Viewing", "Viewing/V1", "Viewing/V1/a.txt" },
                         Names(Directory.GetFileSystemEntries(Cache, "*", SearchOption.AllDirectories)));
        }

        /// <summary>Cleans up with the given paths made immutable (chattr +i): not even root can delete them.</summary>
        private static VMCleanUpTool CleanUpWithLocked(params string[] locked)
        {
            // The tree is loaded before locking, so only the deletion meets the locked paths.
            VMCleanUpTool vm = Load();
            string paths = "'" + string.Join("' '", locked.Select(Path.GetFullPath)) + "'";
            Run("chattr", "+i " + paths);
            try
            {
                CleanUp(vm);
            }
            finally
            {
                // Unlocking in finally is required, or the next constructor could not empty the
                // cache.
                Run("chattr", "-i " + paths);
            }
            // Any path that cannot be deleted must make AllOk false.
            Assert.False(vm.BPCleanUp.AllOk);
            return vm;
        }

        [Fact]
        public void FilesThatCannotBeDeletedAreListedElseTheFolders()
        {
            // A locked file inside V1 and a free file beside it. The file should be listed, V1
            // counted as an undeletable folder, and the message list only the file.
            string lockedFile = Host.Write(Item("Viewing/V1"), "locked.txt");
            string freeFile = Host.Write(Item("Viewing"), "free.txt");

            VMCleanUpTool vm = CleanUpWithLocked(lockedFile);

            Assert.Equal(new[] { lockedFile }, vm.BPCleanUp.Results.FilesICannotDelete);
            Assert.Equal(new[] { Item("Viewing/V1") }, vm.BPCleanUp.Results.FoldersICannotDelete);
            Assert.Equal(lockedFile + Environment.NewLine, vm.BPCleanUp.Results.ListMessage);
            // A failed item does not stop the others: the free file is still deleted.
            Assert.False(File.Exists(freeFile));

            // Second round: an empty locked folder. With no file failing, the message lists the
            // folder instead.
            string lockedFolder = Item("Viewing/LockedFolder");
            Directory.CreateDirectory(lockedFolder);

            vm = CleanUpWithLocked(lockedFolder);

            Assert.Empty(vm.BPCleanUp.Results.FilesICannotDelete);
            Assert.Equal(lockedFolder + Environment.NewLine, vm.BPCleanUp.Results.ListMessage);
            // The first round's file, now unlocked, is deleted by this clean-up.
            Assert.False(File.Exists(lockedFile));
        }
    }
}
