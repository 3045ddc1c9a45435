/*
 * Deletes the entries marked in the clean-up tree on a background worker, going depth first
 * through each top-level item of the tool's Items list. Each file or folder whose DeleteMe is set
 * is removed from disk. A failure clears AllOk, records the path in Results and logs the
 * exception, and the walk then carries on with the next entry. The main progress bar advances once
 * per top-level item, against the total set in GetInitialValues. Results is created on first use,
 * and the tool reads it after completion to build its message.
 */
using System;
using System.IO;
using System.Reflection;
using GARVAREN.Common.Logging;
using PCBA.Data.BackgroundMethods;
using PCBA.Data.Localization;
using PCBA.Data.Logging;

namespace PCBA.ViewModel.CleanUpLocalCache {
    public class BMCleanUp : BackgroundMethod {

        #region ----------------- Variables

        private VMCleanUpTool vm;
        private VMCleanUpResults results;

        #endregion // Variables

        #region ----------------- Properties

        #region Shared Code Properties

        private AppLocalization Localizer { get { return AppLocalization.Instance; } }
        private ILogger Log { get { return AppLogger.Instance.Logger; } }

        #endregion // Shared Code Properties

        /// <summary>
        /// Created on first access, so the tool's completion handler can call SetMessage on it even
        /// when nothing failed and no list was touched.
        /// </summary>
        public VMCleanUpResults Results {
            get {
                if (results == null)
                    results = new VMCleanUpResults();
                return results;
            }
        }

        #endregion // Properties

        #region ----------------- Constructors

        public BMCleanUp(VMCleanUpTool viewmodel) {
            vm = viewmodel;
        }

        #endregion // Constructors

        #region ----------------- Methods

        public override void DoWork(BackgroundProcessing backgroundProcessing) {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().Name);

            // Each value is reported before its item is processed. With 3 top-level items the bar
            // shows 1, 2 and 3 out of the total of 4 set in GetInitialValues.
            int progress = 1;
            foreach (VMDeleteItem di in vm.Items) {
                if (backgroundProcessing != null)
                    backgroundProcessing.UpdateMainProgressBar(progress);
                ProcessThisItem(di);
                progress++;
            }

            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().Name);
        }

        private void ProcessThisItem(VMDeleteItem di) {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().Name, di.FullPath);

            if (di is VMDeleteFile) {
                // This is a file. Just delete it.
                if (di.DeleteMe) {
                    try {
                        File.Delete(di.FullPath);
                    } catch (Exception e) {
                        base.AllOk = false;
                        Results.FilesICannotDelete.Add(di.FullPath);
                        Log.WriteError(e, "Error deleting file " + di.FullPath, this.GetType().FullName, MethodBase.GetCurrentMethod().Name);
                    }
                }

            } else if (di is VMDeleteFolder) {
                // This is a folder. First send all files and folders to our selves
                foreach (VMDeleteItem child in ((VMDeleteFolder)di).Children) {
                    // Children are handled before the folder itself, so each marked file or
                    // subfolder is deleted, or recorded as failed, on its own before any recursive
                    // delete of the parent.
                    ProcessThisItem(child);
                }// foreach child

                if (di.DeleteMe) {
                    try {
                        // Recursive delete removes whatever the folder still holds. A folder can
                        // only still be marked if no descendant was unmarked, because unmarking a
                        // child unmarks its parent.
                        Directory.Delete(di.FullPath, true);
                    } catch (Exception e) {
                        base.AllOk = false;
                        Results.FoldersICannotDelete.Add(di.FullPath);
                        Log.WriteError(e, "Error deleting folder " + di.FullPath, this.GetType().FullName, MethodBase.GetCurrentMethod().Name);
                    }
                }
            }

            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().Name, di.FullPath);
        }

        public override BackgroundValues GetInitialValues() {
            BackgroundValues bv = new BackgroundValues();
            bv.title = Localizer.GetValue("DELETING FOLDERS");
            bv.msg = Localizer.GetValue("PLEASE WAIT...");
            // One more than the number of top-level items, so the last reported value,
            // Items.Count, stays one below the total.
            bv.totalMain = vm.Items.Count + 1;
            bv.labelMain = "";
            bv.totalSecondary = -2;
            bv.labelSecondary = "";
            return bv;
        }

        #endregion // Methods

    }
}
