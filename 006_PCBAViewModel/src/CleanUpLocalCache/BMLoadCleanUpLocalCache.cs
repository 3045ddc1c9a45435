/*
 * Builds the clean-up tree on a background worker from the local cache folder named by the global
 * options, looking only at its four fixed subfolders. Each subfolder that exists becomes a
 * VMDeleteFolder root. Its constructor reads the whole subtree from disk with every entry marked
 * for deletion, and the root is then appended to the tool's Items. Database lookups then unmark
 * what must stay: attachment files with no row in the attachments table, register folders with no
 * matching document, and checked-out folders still checked out to the current user, which are also
 * disabled. The main bar is moved after each of the first three subfolders, out of a total of 4.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using GARVAREN.Common.Logging;
using PCBA.Data.BackgroundMethods;
using PCBA.Data.Database;
using PCBA.Data.Localization;
using PCBA.Data.Logging;
using PCBA.Data.Options;

namespace PCBA.ViewModel.CleanUpLocalCache {
    internal class BMLoadCleanUpLocalCache : BackgroundMethod {
        #region ----------------- Variables

        private VMCleanUpTool vm;

        #endregion // Variables

        #region ----------------- Properties

        #region Shared Code Properties

        private AppLocalization Localizer { get { return AppLocalization.Instance; } }
        private GlobalOptions opts { get { return GlobalOptions.Instance; } }
        private IDatabaseConnection DBConnection { get { return PCBA.Data.Database.DBConnection.Instance.Database; } }
        private ILogger Log { get { return AppLogger.Instance.Logger; } }

        #endregion // Shared Code Properties

        #endregion // Properties

        #region ----------------- Constructors

        public BMLoadCleanUpLocalCache(VMCleanUpTool viewModel) {
            vm = viewModel;
        }

        #endregion // Constructors

        #region ----------------- Methods

        public override void DoWork(BackgroundProcessing backgroundProcessing) {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().Name);

            string localCacheFolder = opts.GetFullLocalCacheFolder();
            // If the cache folder is missing, Items stays empty, no progress is reported, and the
            // tool still gets its completion callback.
            if (Directory.Exists(localCacheFolder)) {
                string viewingFolder = Path.Combine(localCacheFolder, "Viewing");
                string attachmentFolder = Path.Combine(localCacheFolder, "Attachments");
                string registerFolder = Path.Combine(localCacheFolder, "Register");
                string checkedOutFolder = Path.Combine(localCacheFolder, "CheckedOut");

                if (Directory.Exists(viewingFolder)) {
                    VMDeleteFolder vmViewFolder = new VMDeleteFolder(viewingFolder);
                    // Unmarking a root does not reach its children, since only setting DeleteMe to
                    // true cascades downward, so the subtree keeps its default marks. The
                    // IWasUnChecked event this raises has no subscriber on a root.
                    vmViewFolder.DeleteMe = false;
                    vmViewFolder.IAmEnabled = false;
                    vmViewFolder.IAmVisible = false;
                    vmViewFolder.IsExpanded = true;
                    vm.Items.Add(vmViewFolder);
                }

                // Progress values 1 to 3 follow the first three subfolders. Nothing is reported
                // after the last one.
                if (backgroundProcessing != null)
                    backgroundProcessing.UpdateMainProgressBar(1);

                if (Directory.Exists(attachmentFolder)) {
                    VMDeleteFolder vmAttachFolder = new VMDeleteFolder(attachmentFolder);
                    vmAttachFolder.DeleteMe = false;
                    vmAttachFolder.IAmEnabled = false;
                    vmAttachFolder.IAmVisible = false;
                    vmAttachFolder.IsExpanded = true;
                    // Make sure all are attached
                    foreach (VMDeleteItem di in vmAttachFolder.Children)
                        CheckIfIsAttached(di);
                    vm.Items.Add(vmAttachFolder);
                }

                if (backgroundProcessing != null)
                    backgroundProcessing.UpdateMainProgressBar(2);

                if (Directory.Exists(registerFolder)) {
                    VMDeleteFolder vmRegisterFolder = new VMDeleteFolder(registerFolder);
                    vmRegisterFolder.DeleteMe = false;
                    vmRegisterFolder.IAmEnabled = false;
                    vmRegisterFolder.IAmVisible = false;
                    vmRegisterFolder.IsExpanded = true;
                    // Make sure all are Registred
                    foreach (VMDeleteItem item in vmRegisterFolder.Children) {
                        // Only folders directly under the register folder are looked up. Files
                        // lying there keep their mark.
                        VMDeleteFolder child = item as VMDeleteFolder;
                        if (child != null) {
                            CheckIfIsRegistered(child);
                        }
                    }
                    vm.Items.Add(vmRegisterFolder);
                }

                if (backgroundProcessing != null)
                    backgroundProcessing.UpdateMainProgressBar(3);

                if (Directory.Exists(checkedOutFolder)) {
                    VMDeleteFolder vmCheckedOutFolder = new VMDeleteFolder(checkedOutFolder);
                    vmCheckedOutFolder.DeleteMe = false;
                    vmCheckedOutFolder.IAmEnabled = false;
                    vmCheckedOutFolder.IAmVisible = false;
                    vmCheckedOutFolder.IsExpanded = true;
                    // Make sure are checked in
                    foreach (VMDeleteItem item in vmCheckedOutFolder.Children) {
                        // As with the register folder, only direct subfolders are checked, and
                        // files directly under the checked-out folder stay marked.
                        VMDeleteFolder child = item as VMDeleteFolder;
                        if (child != null) {
                            CheckIfCheckedOutToMe(child);
                        }
                    }
                    vm.Items.Add(vmCheckedOutFolder);
                }
            }

            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Looks for a document whose id field and PCBA field both equal the folder name, whose
        /// state is the checked-out value and whose check-out user is the current user. Single
        /// quotes in each value are doubled, so a name such as O'Neil is sent as O''Neil.
        /// </summary>
        private void CheckIfCheckedOutToMe(VMDeleteFolder folder) {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().Name, folder.FullPath);

            string query = "SELECT " + SharedCode.Localizer.UidField + " FROM " + SharedCode.Localizer.DocTable
                         + " WHERE " + SharedCode.Localizer.IdField + " = '" + folder.Name.Replace("'", "''") + "'"
                         + " AND " + opts.PcbaField + " = '" + folder.Name.Replace("'", "''") + "'"
                         + " AND " + SharedCode.Localizer.StateField + " = '" + SharedCode.Localizer.CheckedOutString.Replace("'", "''") + "'"
                         + " AND " + SharedCode.Localizer.CheckOutBy + " = '" + SharedCode.MyMwPdmApi.MyUserName.Replace("'", "''") + "'";

            // Must be deleted or checked in from within MWE
            if (DBConnection.GetValue(query) != "") {
                // A non-empty result means a matching row exists. The whole subtree is unmarked
                // and also has IAmEnabled cleared, while DeleteMe is left as just set.
                DeselectMeAndAllChildren(folder);
                DisableMeAndAllChildren(folder);
            }

            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().Name, folder.FullPath);
        }

        /// <summary>
        /// Walks the subtree and unmarks every file that has no attachment row. Folders are not
        /// looked up, but unmarking a file raises IWasUnChecked, which unmarks its parent folder,
        /// and that climbs to the root. A folder holding even one unattached file is therefore
        /// never deleted recursively.
        /// </summary>
        private void CheckIfIsAttached(VMDeleteItem di) {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().Name, di.FullPath);

            VMDeleteFile file = di as VMDeleteFile;
            if (file != null) {
                if (!IsAttached(file))
                    file.DeleteMe = false;
            } else {
                VMDeleteFolder folder = di as VMDeleteFolder;
                if (folder != null) {
                    foreach (VMDeleteItem child in folder.Children) {
                        CheckIfIsAttached(child);
                    }// foreach child
                }
            }

            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().Name, di.FullPath);
        }

        /// <summary>
        /// Matches by file name only, not by path. For ...\Attachments\A\b.pdf the query asks for
        /// b.pdf, so a same-named row anywhere counts as attached. Any non-empty value returned
        /// means attached.
        /// </summary>
        private bool IsAttached(VMDeleteFile file) {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().Name, file.FullPath);

            bool isAttached = false;
            string query = "SELECT " + SharedCode.Localizer.DocUidField + " FROM DBW_ATTACHMENTS " +
                           "WHERE " + SharedCode.Localizer.FileNameField + " = '" + Path.GetFileName(file.FullPath).Replace("'", "''") + "'";
            if (DBConnection.GetValue(query) != "")
                isAttached = true;

            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().Name, file.FullPath);
            return isAttached;
        }

        /// <summary>
        /// Uses the same id and PCBA field match as the checked-out lookup, but without the state
        /// or user conditions. An empty result unmarks the subtree without disabling it, unlike
        /// checked-out folders.
        /// </summary>
        private void CheckIfIsRegistered(VMDeleteFolder folder) {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().Name, folder.FullPath);

            string query = "SELECT " + SharedCode.Localizer.UidField + " FROM " + SharedCode.Localizer.DocTable
                         + " WHERE " + SharedCode.Localizer.IdField + " = '" + folder.Name.Replace("'", "''") + "'"
                         + " AND " + opts.PcbaField + " = '" + folder.Name.Replace("'", "''") + "'";

            if (DBConnection.GetValue(query) == "") {
                DeselectMeAndAllChildren(folder);
            }

            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().Name, folder.FullPath);
        }

        /// <summary>
        /// The node is unmarked before its children. Each child's unmarking then raises
        /// IWasUnChecked to a parent that is already false, so the guarded setter stops any further
        /// climb.
        /// </summary>
        private void DeselectMeAndAllChildren(VMDeleteItem di) {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().Name, di.FullPath);

            di.DeleteMe = false;
            VMDeleteFolder folder = di as VMDeleteFolder;
            if (folder != null) {
                foreach (VMDeleteItem child in folder.Children)
                    DeselectMeAndAllChildren(child);
            }

            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().Name, di.FullPath);
        }

        /// <summary>
        /// Touches only IAmEnabled across the subtree. Marks are left as they are, which is why the
        /// checked-out case calls DeselectMeAndAllChildren first.
        /// </summary>
        private void DisableMeAndAllChildren(VMDeleteItem di) {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().Name, di.FullPath);

            di.IAmEnabled = false;
            VMDeleteFolder folder = di as VMDeleteFolder;
            if (folder != null) {
                foreach (VMDeleteItem child in folder.Children)
                    DisableMeAndAllChildren(child);
            }

            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().Name, di.FullPath);
        }

        public override BackgroundValues GetInitialValues() {
            BackgroundValues bv = new BackgroundValues();
            bv.title = Localizer.GetValue("LOADING FOLDERS");
            bv.msg = Localizer.GetValue("PLEASE WAIT...");
            // One step per cache subfolder, while DoWork reports at most 3.
            bv.totalMain = 4;
            bv.labelMain = "";
            bv.totalSecondary = -2;
            bv.labelSecondary = "";
            return bv;
        }

        #endregion // Methods

    }
}
