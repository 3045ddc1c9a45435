/*
 * View model for the clean-up dialog, which runs two background jobs over one shared Items list.
 * Load starts BMLoadCleanUpLocalCache, which fills Items. The completion handler then copies Items
 * into ItemsObservable, building each node's observable children, and raises FinishedLoading. The
 * clean-up command only raises StartedCleaning; CleanUp, called by its handler, runs BMCleanUp
 * over the same Items. That job's completion builds the results message and raises
 * FinishedCleaning. CleanUp relies on loading having completed, or Items may be empty or only
 * partly filled.
 */
using PCBA.Data.BackgroundMethods;
using PCBA.Data.Localization;
using PCBA.Data.Logging;
using PCBA.Data.Options;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace PCBA.ViewModel.CleanUpLocalCache {
    public class VMCleanUpTool : INotifyPropertyChanged {

        #region ----------------- Variables

        private string _title = "";

        private BackgroundMethodHandler bpLoading;
        private BackgroundMethodHandler bpCleaning;

        private BMLoadCleanUpLocalCache bpMethod;
        private BMCleanUp bpCleanUp;

        /// <summary>
        /// Filled by the loader on the worker. itemsObservable stays null until the loading
        /// completion handler builds it.
        /// </summary>
        private List<VMDeleteItem> items = new List<VMDeleteItem>();
        private ObservableCollection<VMDeleteItem> itemsObservable;

        #region Commands
        private RelayCommand cmdCleanUp;
        private RelayCommand cmdCancel;
        #endregion // Commands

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

        // FinishedLoading Event
        public event EventHandler<EventArgs> FinishedLoading;
        private void OnFinishedLoading() {
            if (FinishedLoading != null) FinishedLoading(this, EventArgs.Empty);
        } // OnFinishedLoading

        // FinishedCleaning Event
        public event EventHandler<EventArgs> FinishedCleaning;
        private void OnFinishedCleaning() {
            if (FinishedCleaning != null) FinishedCleaning(this, EventArgs.Empty);
        } // OnFinishedCleaning

        // Started Cleaning Event
        public event EventHandler<EventArgs> StartedCleaning;
        private void OnStartedCleaning() {
            if (StartedCleaning != null) StartedCleaning(this, EventArgs.Empty);
        } // OnStartedCleaning

        // Cancel Event
        public event EventHandler<EventArgs> Cancel;
        private void OnCancel() {
            if (Cancel != null) Cancel(this, EventArgs.Empty);
        } // OnCancel

        #endregion // Events

        #region ----------------- Properties

        public AppLocalization Localizer { get { return AppLocalization.Instance; } }
        public string Title {
            get {
                return _title;
            } // get
            set {
                if (_title != value) {
                    _title = value;
                    OnPropertyChanged("Title");
                }
            }// set
        } // Title

        public BackgroundMethodHandler BPLoading {
            get {
                if (bpLoading == null)
                    bpLoading = new BackgroundMethodHandler();
                return bpLoading;
            } // get
        } // BPLoading

        public BackgroundMethodHandler BPCleaning {
            get {
                if (bpCleaning == null)
                    bpCleaning = new BackgroundMethodHandler();
                return bpCleaning;
            } // get
        } // BPCleaning

        internal BMLoadCleanUpLocalCache BPMethod { get { return bpMethod; } }
        /// <summary>
        /// The completion handler reads results through this property while CleanUp runs the same
        /// field, so replacing it affects both.
        /// </summary>
        public BMCleanUp BPCleanUp { get { return bpCleanUp; } set { bpCleanUp = value; } }

        public List<VMDeleteItem> Items {
            get {
                return items;
            } // get
        } // Items

        public ObservableCollection<VMDeleteItem> ItemsObservable {
            get {
                return itemsObservable;
            } // get
        } // ItemsObservable

        #region Commands
        public RelayCommand CmdCleanUp {
            get {
                if (cmdCleanUp == null) {
                    // Only raises StartedCleaning. The deletion itself starts when a handler calls
                    // CleanUp.
                    cmdCleanUp = new RelayCommand(() => this.OnStartedCleaning());
                }
                return cmdCleanUp;
            }// get
        }

        public RelayCommand CmdCancel {
            get {
                if (cmdCancel == null) {
                    cmdCancel = new RelayCommand(() => this.OnCancel());
                }
                return cmdCancel;
            }// get
        }
        #endregion // Commands

        #endregion // Properties

        #region ----------------- Constructors

        /// <summary>
        /// Both background methods get this instance, so they work on the same Items. Completion
        /// handlers are attached here, before any Load or CleanUp can start.
        /// </summary>
        public VMCleanUpTool() {
            // ---------- Title
            Title = Localizer.GetValue("MWELECTRICAL CLEAN UP TOOL");

            // ---------- Loading Stuff
            bpMethod = new BMLoadCleanUpLocalCache(this);
            BPLoading.BackgroundWorker_Completed += Loading_BackgroundWorker_Completed;

            // ----------- Cleaning Stuff
            bpCleanUp = new BMCleanUp(this);
            BPCleaning.BackgroundWorker_Completed += Cleaning_BackgroundWorker_Completed;
        } // Constructor

        #endregion // Constructors

        #region ----------------- Methods

        /// <summary>
        /// Builds a fresh observable collection on every completion rather than adding to the
        /// earlier one.
        /// </summary>
        private void Loading_BackgroundWorker_Completed(object sender, BackgroundMethod e) {
            OnPropertyChanged("Items");
            // Make the observable list of items
            itemsObservable = new ObservableCollection<VMDeleteItem>();
            foreach (VMDeleteItem di in items) {
                // Each root's ChildrenObservable is built here, recursively, before the root is
                // exposed through ItemsObservable.
                di.LoadObservableChildren();
                itemsObservable.Add(di);
            }
            // Tell the view that we have added items to the observable collection
            OnPropertyChanged("ItemsObservable");

            OnFinishedLoading();
        } // Loading_BackgroundWorker_Completed

        public void Load() {
            BPLoading.StartABackgroundProcess(bpMethod);
        } // Load

        private void Cleaning_BackgroundWorker_Completed(object sender, BackgroundMethod e) {
            // Builds the message even when no failures were recorded, in which case ListMessage
            // becomes empty.
            BPCleanUp.Results.SetMessage();
            OnFinishedCleaning();
        }// Cleaning_BackgroundWorker_Completed

        public void CleanUp() {
            BPCleaning.StartABackgroundProcess(bpCleanUp);
        } // CleanUp

        #endregion // Methods
    }
}
