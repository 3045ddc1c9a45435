// A new project chosen in the view-model's folder dialog (driven under Xvfb), checked, and registered.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using PCBA.ViewModel.NewProject;
using Xunit;

namespace PCBA.Tests
{
    [Collection("host")]
    public class NewProjectTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets a fresh view-model and
        /// message list.
        /// </summary>
        private readonly NewProjectViewModel vm = new NewProjectViewModel();
        private readonly List<string> messages = new List<string>();
        private bool closed;
        /// <summary>
        /// The completion handler sets this flag, and Run's pumping loop reads it.
        /// </summary>
        private volatile bool ended;

        public NewProjectTests()
        {
            // Other test classes rewrite the options file, so it is reset here to Host's defaults.
            Host.WriteOptions();
            vm.ShowMessage += (sender, e) => messages.Add(e.Message);
            vm.CancelClicked += (sender, e) => closed = true;
            vm.MyBackgroundProcessor.BackgroundWorker_Completed += (sender, e) => ended = true;
        }

        /// <summary>A project folder named after the number with its folders and files, less the ones left out.</summary>
        private static string NewProjectFolder(string number, params string[] leftOut)
        {
            string folder = Host.NewFolder(number);
            // For number NP1A2B3C this writes NP1A2B3C.PrjPcb, NP1A2B3C_DSN/PCB-NP1A2B3C.PcbDoc,
            // NP1A2B3C_DSN/SCH-NP1A2B3C_01.SchDoc, NP1A2B3C_GBR/top.gbr and
            // NP1A2B3C_SMT/place.txt. Left-out names must match these strings exactly, and
            // Host.Write creates the subfolders.
            foreach (string name in new[] { number + ".PrjPcb", number + "_DSN/PCB-" + number + ".PcbDoc", number + "_DSN/SCH-" + number + "_01.SchDoc", number + "_GBR/top.gbr", number + "_SMT/place.txt" }.Except(leftOut))
            {
                Host.Write(folder, name);
            }
            return folder;
        }

        /// <summary>Runs the job's work and pumps this thread's messages (the worker's completion is posted here) until it has ended.</summary>
        private void Run(Action start)
        {
            // The flag is cleared before starting, so a completion from earlier work cannot end
            // this wait.
            ended = false;
            start();
            DateTime deadline = DateTime.Now.AddSeconds(60);
            while (!ended && DateTime.Now < deadline)
            {
                // DoEvents pumps this thread's message queue, which lets the posted completion
                // handler run and set ended.
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(20);
            }
            Assert.True(ended, "the background work did not end");
        }

        /// <summary>Clicks Select, picks the folder in the folder dialog's tree as a user does, clicks OK and waits for the check.</summary>
        private void ChooseFolder(string folder)
        {
            // The helper thread starts before the select command. If the folder dialog runs
            // modally inside Run's start(), this thread is blocked until the dialog closes, so
            // only another thread can answer it.
            new Thread(() =>
            {
                Form dialog = null;
                // The loop polls up to 300 times at 100 ms, about 30 seconds, and takes the first
                // open form as the dialog.
                for (int i = 0; i < 300 && dialog == null; i++)
                {
                    Thread.Sleep(100);
                    dialog = System.Windows.Forms.Application.OpenForms.Cast<Form>().FirstOrDefault();
                }
                dialog.Invoke((Action)(() =>
                {
                    // Single expects exactly one TreeView and exactly one button labelled OK on
                    // the dialog.
                    TreeView tree = dialog.Controls.OfType<TreeView>().Single();
                    tree.SelectedNode = FindNode(tree.Nodes, folder);
                    dialog.Controls.OfType<Button>().Single(b => b.Text == "OK").PerformClick();
                }));
            }) { IsBackground = true }.Start();
            Run(() => vm.CmdSelectFolder.Execute(null));
        }

        /// <summary>Opens the tree (Desktop, My Computer, then each folder of the path) down to the folder's node.</summary>
        private static TreeNode FindNode(TreeNodeCollection nodes, string folder)
        {
            foreach (TreeNode node in nodes)
            {
                // RealPath is read by reflection from the node's runtime type. It is the path the
                // node stands for, and it is compared as a plain string with the folder.
                string path = (string)node.GetType().GetProperty("RealPath").GetValue(node);
                if (path == folder)
                {
                    return node;
                }
                if (node.Level == 0 || path == "MyComputer://" || folder.StartsWith(path.TrimEnd('/') + "/"))
                {
                    // The node is expanded, as a user would expand it, before its child nodes are
                    // searched.
                    node.Expand();
                    TreeNode found = FindNode(node.Nodes, folder);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        private static string NewNumber()
        {
            // Six upper-case hex characters from a new GUID keep each project number apart from
            // rows left in the shared database.
            return "NP" + Guid.NewGuid().ToString("N").Substring(0, 6).ToUpper();
        }

        private static string Failure(string reason)
        {
            // This is the full message text the tests expect the view-model to send when a check
            // fails.
            return "UNABLE TO REGISTER PROJECT:" + Environment.NewLine + Environment.NewLine + reason;
        }

        [Fact]
        public void CheckFindsTheNumbersAndRegisterWaitsForARevision()
        {
            string number = NewNumber();
            string folder = NewProjectFolder(number);

            ChooseFolder(folder);

            Assert.Empty(messages);
            Assert.Equal(folder, vm.ProjectFolder);
            Assert.Equal(new[] { number, "PCB-" + number, "SCH-" + number }, new[] { vm.PcbaNumber, vm.PcbNumber, vm.SchematicNumber });
            Assert.Equal($"{number}_DSN; {number}_GBR; {number}_SMT", vm.RequiredSubFolders);
            // Register is expected to stay disabled after a clean check until a starting revision
            // is given.
            Assert.False(vm.CmdRegisterFolder.CanExecute(null));
            vm.StartingRevision = "A";
            Assert.True(vm.CmdRegisterFolder.CanExecute(null));
        }

        [Fact]
        public void CheckNamesTheMissingPiecesAndRegisterStaysOff()
        {
            string number = NewNumber();
            // The revision is set first, so only the folder check can be what keeps Register off.
            vm.StartingRevision = "A";

            ChooseFolder(NewProjectFolder(number, number + "_GBR/top.gbr", number + "_SMT/place.txt"));

            // Leaving out the only file in the GBR and SMT folders means those folders are never
            // created, so the check is expected to name both.
            Assert.Equal(new[] { Failure("ONE OR MORE MISSING NECESSARY FOLDERS: " + number + "_GBR, " + number + "_SMT") }, messages);
            Assert.False(vm.CmdRegisterFolder.CanExecute(null));
            Assert.Equal(messages[0], vm.RegisterTooltip);

            messages.Clear();
            string folder = NewProjectFolder(number, number + "_DSN/SCH-" + number + "_01.SchDoc");
            // The schematic is named _A1 instead of _01, and the expected message then names only
            // the .SchDoc extension.
            Host.Write(folder, number + "_DSN/SCH-" + number + "_A1.SchDoc");
            ChooseFolder(folder);

            Assert.Equal(new[] { Failure("MISSING SCHEMATIC FILE: .SchDoc") }, messages);
            Assert.False(vm.CmdRegisterFolder.CanExecute(null));
        }

        [Fact]
        public void RegisterChecksOutTheZippedProjectAndItsNumberIsThenRefused()
        {
            long parent = Host.AddDocument(Path.Combine(Host.NewFolder("PARENT7"), "PARENT7.ZIP"));
            // The parent's UID is written as PARENT_PROJECT_UID, and the new row's PARENT_UID is
            // later expected to equal it.
            Host.WriteOptions("PARENT_PROJECT_UID=" + parent);
            string number = NewNumber();
            string folder = NewProjectFolder(number);
            ChooseFolder(folder);
            vm.StartingRevision = "B";

            // The job ends opening the folder (Process.Start), which throws Win32Exception under Mono;
            // the background worker catches it and the view-model, finding AllOk, closes the window.
            Run(() => vm.CmdRegisterFolder.Execute(null));

            Assert.Empty(messages);
            Assert.True(closed);
            string target = Path.Combine(Host.BrowseFolder, number);
            object[] row = Host.Query("SELECT UID, FILE_DIRECTORY, STATE, CHECK_OUT_BY, REVISION, PCBA_NUMBER, PCB_NUMBER, SCHEMATIC_NUMBER, PARENT_UID FROM DOCUMENTS WHERE FILE_NAME = @p0", number + ".ZIP").Single();
            // Skip(1) drops the UID, and Convert.ToString turns the numeric PARENT_UID into text.
            // FILE_DIRECTORY is expected to end with a directory separator.
            Assert.Equal(new[] { target + Path.DirectorySeparatorChar, "Checked Out", Host.User, "B", number, "PCB-" + number, "SCH-" + number, parent.ToString() }, row.Skip(1).Select(Convert.ToString));
            // The UID from the project row, row[0], picks out its REVISIONS row.
            Assert.Equal("B", Convert.ToString(Host.Query("SELECT REVISION FROM REVISIONS WHERE DOC_UID = @p0", row[0]).Single()[0]));
            // The browse folder is expected to hold every source file at the same relative path,
            // plus the new ZIP.
            Assert.Equal(Files(folder).Concat(new[] { number + ".ZIP" }).OrderBy(n => n, StringComparer.Ordinal), Files(target));

            messages.Clear();
            // A second folder with the same number must now be refused, because a row with that
            // number already exists.
            ChooseFolder(NewProjectFolder(number));

            Assert.Equal(new[] { Failure("DUPLICATE PROJECT ALREADY REGISTERED: " + number) }, messages);
        }

        private static IEnumerable<string> Files(string folder)
        {
            // Substring removes the folder and its separator, so the relative names from the
            // source folder and the target folder compare equal. Ordinal sort keeps the order
            // fixed.
            return Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(f => f.Substring(folder.Length + 1)).OrderBy(n => n, StringComparer.Ordinal);
        }
    }
}
