/*
 * Folder node of the clean-up tree that reads its whole subtree from disk when constructed,
 * subfolders first and then files, one node per entry. It subscribes to each child's
 * IWasUnChecked, so unmarking any descendant also unmarks this folder. CheckAllChildren pushes
 * marking down the tree. Children holds the tree for the background jobs, and ChildrenObservable
 * is built separately on request.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;

namespace PCBA.ViewModel.CleanUpLocalCache {
    public class VMDeleteFolder : VMDeleteItem {

        #region ----------------- Variables

        private ObservableCollection<VMDeleteItem> _childrenObservable;
        private List<VMDeleteItem> _children = new List<VMDeleteItem>();

        #endregion // Variables

        #region ----------------- Properties
        public List<VMDeleteItem> Children {
            get {
                return _children;
            }// get
        }// Children

        /// <summary>
        /// Null until LoadObservableChildren has run on this node.
        /// </summary>
        public ObservableCollection<VMDeleteItem> ChildrenObservable {
            get {
                return _childrenObservable;
            }// get
        }// ChildrenObservable

        #endregion // Properties

        #region ----------------- Constructor

        public VMDeleteFolder(string fullPath) : base(fullPath) {
            // Runs after the base constructor has set FullPath and called SetName.
            LoadChildren();
        }

        public VMDeleteFolder(string fullPath, bool deleteMe) : base(fullPath, deleteMe) {
            LoadChildren();
        }

        #endregion // Constructor

        #region ----------------- Methods

        private void LoadChildren() {
            // A folder that no longer exists gets no children, and its name is set to the
            // not-found text by SetName.
            if (Directory.Exists(FullPath)) {
                string[] directories = Directory.GetDirectories(FullPath);
                foreach (string dir in directories) {
                    VMDeleteFolder childFolder = new VMDeleteFolder(dir);
                    // Subscribed after the child is built, so nothing during the child's
                    // construction reaches this folder. Children use the one-argument constructor
                    // and so start marked.
                    childFolder.IWasUnChecked += ChildWasUnChecked;
                    Children.Add(childFolder);
                }
                string[] files = Directory.GetFiles(FullPath);
                foreach (string file in files) {
                    VMDeleteFile childFile = new VMDeleteFile(file);
                    childFile.IWasUnChecked += ChildWasUnChecked;
                    Children.Add(childFile);
                }
            }
        } // LoadChildren

        private void ChildWasUnChecked(object sender, EventArgs e) {
            // If this folder was marked, it raises its own IWasUnChecked, carrying the unmark one
            // level up. If it was already unmarked, the guarded setter raises nothing and the
            // climb stops.
            this.DeleteMe = false;
        } // ChildWasUnChecked

        protected override void SetName() {
            if (Directory.Exists(FullPath))
                Name = Path.GetFileName(FullPath);
            else
                Name = "Folder Not Found";
        } // SetName

        public override void LoadObservableChildren() {
            _childrenObservable = new ObservableCollection<VMDeleteItem>();
            foreach (VMDeleteItem c in Children) {
                c.LoadObservableChildren();
                _childrenObservable.Add(c);
            }
        }

        /// <summary>
        /// Setting a child to true already cascades into its own CheckAllChildren. The explicit
        /// call also covers a child that was already marked, whose setter raises nothing, so every
        /// descendant still ends up marked.
        /// </summary>
        public override void CheckAllChildren() {
            foreach (VMDeleteItem c in Children) {
                c.DeleteMe = true;
                c.CheckAllChildren();
            }
        }

        #endregion // Methods

    }
}
