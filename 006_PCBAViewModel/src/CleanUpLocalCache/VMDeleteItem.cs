/*
 * Base of the clean-up tree nodes, holding the path, display name and state flags, each raising
 * PropertyChanged only when its value actually changes. DeleteMe is the deletion mark, and
 * changing it cascades. Setting it true marks the whole subtree through CheckAllChildren. Setting
 * it false raises IWasUnChecked, which a parent folder uses to unmark itself. Subclasses supply
 * the name, the subtree marking and the observable children.
 */
using System;
using System.ComponentModel;

namespace PCBA.ViewModel.CleanUpLocalCache {
    public abstract class VMDeleteItem : INotifyPropertyChanged {
        #region ----------------- Variables

        private bool _iAmVisible = true;
        private bool _isExpanded;
        private bool _iAmEnabled = true;
        private bool _iAmSelected;

        /// <summary>
        /// New nodes start marked, so a freshly loaded tree is fully selected until something
        /// unmarks parts of it.
        /// </summary>
        private bool _deleteMe = true;
        private string _fullPath = "";
        private string _name = "";

        #endregion // Variables

        #region ----------------- Events

        //property changed event
        public event PropertyChangedEventHandler PropertyChanged;

        //method to invoke the property changed
        private void OnPropertyChanged(String name) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        } // OnPropertyChanged

        // IWasUnChecked Event
        public event EventHandler<EventArgs> IWasUnChecked;
        private void OnIWasUnChecked() {
            if (IWasUnChecked != null) IWasUnChecked(this, new EventArgs());
        } // OnIWasUnChecked

        /// <summary>
        /// Downward cascade when a node is marked, handled by the subclass.
        /// </summary>
        private void OnIWasChecked() {
            CheckAllChildren();
        } // OnIWasChecked

        #endregion // Events

        #region ----------------- Properties

        public bool IAmVisible {
            get {
                return _iAmVisible;
            }
            set {
                if (_iAmVisible != value) {
                    _iAmVisible = value;
                    OnPropertyChanged("IAmVisible");
                }// if
            } // set
        } // IAmVisible

        public bool IsExpanded {
            get {
                return _isExpanded;
            }
            set {
                if (_isExpanded != value) {
                    _isExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }// if
            } // set
        } // IsExpanded

        public bool IAmSelected {
            get {
                return _iAmSelected;
            }
            set {
                if (_iAmSelected != value) {
                    _iAmSelected = value;
                    OnPropertyChanged("IAmSelected");
                }// if
            } // set
        } // IAmSelected

        public bool IAmEnabled {
            get {
                return _iAmEnabled;
            }
            set {
                if (_iAmEnabled != value) {
                    _iAmEnabled = value;
                    OnPropertyChanged("IAmEnabled");
                }// if
            } // set
        } // IAmEnabled

        public bool DeleteMe {
            get {
                return _deleteMe;
            }
            set {
                // The change guard limits both cascades. Setting a value a node already has raises
                // neither PropertyChanged nor the marking events.
                if (_deleteMe != value) {
                    _deleteMe = value;
                    OnPropertyChanged("DeleteMe");

                    // PropertyChanged fires before the cascade, so listeners see this node's new
                    // value before any child or parent changes.
                    if (_deleteMe)
                        OnIWasChecked();
                    else
                        OnIWasUnChecked();
                }// if
            } // set
        } // DeleteMe

        public string FullPath {
            get {
                return _fullPath;
            }
            set {
                if (_fullPath != value) {
                    _fullPath = value;
                    OnPropertyChanged("FullPath");
                }// if
            } // set
        } // FullPath

        public string Name {
            get {
                return _name;
            }
            set {
                if (_name != value) {
                    _name = value;
                    OnPropertyChanged("Name");
                }// if
            } // set
        } // Name

        #endregion // Properties

        #region ----------------- Constructors

        /// <summary>
        /// FullPath is set first because both SetName overrides test and read it.
        /// </summary>
        public VMDeleteItem(string fullPath) {
            FullPath = fullPath;
            SetName();
        }

        public VMDeleteItem(string fullPath, bool deleteMe) {
            FullPath = fullPath;
            // Set before the folder subclass loads its children, so passing true cannot mark a
            // subtree that does not exist yet. Passing false raises IWasUnChecked while nothing is
            // subscribed.
            DeleteMe = deleteMe;
            SetName();
        }

        #endregion // Constructors

        #region ----------------- Methods
        protected abstract void SetName();

        /// <summary>
        /// Returns the full path, so any display or log that falls back to ToString shows the path.
        /// </summary>
        public override string ToString() {
            return FullPath;
        }

        public abstract void LoadObservableChildren();
        public abstract void CheckAllChildren();

        #endregion // Methods

    }
}
