/*
 * Collects the paths the clean-up could not delete and turns them into one text for display.
 * BMCleanUp fills the two lists, SetMessage builds ListMessage from them and raises
 * PropertyChanged, and CmdOk raises OKClicked for whoever shows the results.
 */
using PCBA.Data.Localization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;

namespace PCBA.ViewModel.CleanUpLocalCache {
    public class VMCleanUpResults : INotifyPropertyChanged {

        private RelayCommand cmdOK;
        private string listMessage = "";

        /// <summary>
        /// Public fields rather than properties, so adding to them raises no change notification.
        /// ListMessage changes only when SetMessage runs.
        /// </summary>
        public List<string> FilesICannotDelete = new List<string>();
        public List<string> FoldersICannotDelete = new List<string>();

        #region ----------------- Events

        //property changed event
        public event PropertyChangedEventHandler PropertyChanged;

        //method to invoke the property changed
        private void OnPropertyChanged(String name) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        } // OnPropertyChanged

        // OKClicked event
        public event EventHandler<EventArgs> OKClicked;

        private void OnOk() {
            if (OKClicked != null) OKClicked(this, EventArgs.Empty);
        } // OnOk

        #endregion // Events

        #region ----------------- Properties

        public RelayCommand CmdOk {
            get {
                if (cmdOK == null) {
                    cmdOK = new RelayCommand(() => this.OnOk());
                }
                return cmdOK;
            }// get
        }

        public string ListMessage { get { return listMessage; } }

        #endregion // Properties

        public VMCleanUpResults() {
        }

        public void SetMessage() {
            StringBuilder sb = new StringBuilder("");

            // Only one list goes into the message: if any file failed, folder failures are left
            // out. With 2 failed files and 1 failed folder, only the 2 file paths appear. With
            // both lists empty, the message is the empty string.
            if (FilesICannotDelete.Count > 0) {
                foreach (string s in FilesICannotDelete)
                    sb.AppendLine(s);
            } else {
                foreach (string s in FoldersICannotDelete)
                    sb.AppendLine(s);
            }

            // Every path ends with a line break from AppendLine.
            listMessage = sb.ToString();
            OnPropertyChanged("ListMessage");
        }
    }
}
