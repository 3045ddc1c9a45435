using System.IO;

namespace PCBA.ViewModel.CleanUpLocalCache {
    public class VMDeleteFile : VMDeleteItem {
        #region ----------------- Constructor

        public VMDeleteFile(string fullPath) : base(fullPath) { }
        public VMDeleteFile(string fullPath, bool deleteMe) : base(fullPath, deleteMe) { }

        #endregion // Constructor

        #region ----------------- Methods

        protected override void SetName() {
            if (File.Exists(FullPath))
                Name = Path.GetFileName(FullPath);
            else
                Name = "File Not Found";
        }// SetName

        public override void LoadObservableChildren() {
            // No Children - You Must Override The ABSTRACT METHOD!!!
        }

        public override void CheckAllChildren() {
            // No Children - You Must Override The ABSTRACT METHOD!!!
        }

        #endregion // Methods
    }
}
