/*
 * Backs a search dialog for picking a legacy document id, where SelectedValue is both the search
 * text and the final choice. UpdatePossibleValues refills PossibleValues with the ids of documents
 * that are not obsolete, that match the configured file-name filter and, when SelectedValue has
 * text, that contain it. CmdOk can execute only while the legacy document validator accepts
 * SelectedValue, and each check also refreshes ErrorMessage; OK raises OKSelected carrying the
 * chosen value.
 */
using PCBA.Data.Database;
using PCBA.Data.Options;
using PCBA.Logic.Validation.LegacyDocuments;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace PCBA.ViewModel.LegacyDocuments
{
    public class VMFindLegacy : INotifyPropertyChanged
    {
        #region Exposed Variables

        private string _title;
        private string _selectedValue;

        private RelayCommand cmdOk;
        private RelayCommand cmdCancel;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        private GlobalOptions opts
        {
            get
            {
                return GlobalOptions.Instance;
            }
        }

        /// <summary>
        /// Static, so every instance queries through the same shared database connection.
        /// </summary>
        internal static IDatabaseConnection DBConnection
        {
            get
            {
                return PCBA.Data.Database.DBConnection.Instance.Database;
            }
        }

        /// <summary>
        /// A condition fragment from the global options, placed as is inside parentheses in the
        /// WHERE clause of UpdatePossibleValues.
        /// </summary>
        private string FileNameFilter
        {
            get
            {
                return opts.FileNameFilter;
            }
        }

        #region Exposed Variables

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        /// <summary>
        /// Each assignment makes CmdOk re-query its can-execute state, which runs the validator and
        /// rewrites ErrorMessage.
        /// </summary>
        public string SelectedValue
        {
            get
            {
                return _selectedValue;
            }
            set
            {
                _selectedValue = value;
                OnPropertyChanged("SelectedValue");
                this.CmdOk.RaiseCanExecuteChanged();
            }
        }

        private string errorMessage = "";
        public string ErrorMessage
        {
            get
            {
                return errorMessage;
            }
            set
            {
                errorMessage = value;
                OnPropertyChanged("ErrorMessage");
            }
        }

        /// <summary>
        /// The constructor creates this collection; UpdatePossibleValues clears and refills that
        /// same instance, so a bound list sees the changes through the collection's own
        /// notifications.
        /// </summary>
        public ObservableCollection<string> PossibleValues { get; set; }

        #endregion

        #region Events

        public event EventHandler<string> OKSelected;
        public event EventHandler<EventArgs> CancelSelected;

        private void OnOk()
        {
            EventHandler<string> handler = this.OKSelected;
            if (handler != null)
            {
                handler(this, this.SelectedValue);
            }
        }

        private void OnCancel()
        {
            EventHandler<EventArgs> handler = this.CancelSelected;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Command Constructors


        public RelayCommand CmdOk
        {
            get
            {
                if (this.cmdOk == null)
                {
                    this.cmdOk = new RelayCommand(() => this.OnOk(), () => this.SelectedValueOk());
                }
                return cmdOk;
            }
        }

        public RelayCommand CmdCancel
        {
            get
            {
                if (this.cmdCancel == null)
                {
                    this.cmdCancel = new RelayCommand(() => this.OnCancel());
                }
                return cmdCancel;
            }
        }

        #endregion


        /// <summary>
        /// PossibleValues is created before SelectedValue is assigned and stays empty until
        /// UpdatePossibleValues is called.
        /// </summary>
        public VMFindLegacy(string title, string selectedValue)
        {
            this.PossibleValues = new ObservableCollection<string>();
            this.Title = title;
            this.SelectedValue = selectedValue; 
        }

        /// <summary>
        /// Has a side effect: ErrorMessage takes whatever message the validator returns, on success
        /// as well as on failure.
        /// </summary>
        private bool SelectedValueOk()
        {
            string s;
            bool ok = LegacyDocumentValidator.Instance.ValidationOk(this.SelectedValue, out s);
            this.ErrorMessage = s;
            return ok;
        }

        public void UpdatePossibleValues()
        {
            this.PossibleValues.Clear();

            // Single quotes in the obsolete state are doubled so it stays one SQL string literal.
            string sql = "SELECT " + SharedCode.Localizer.IdField + " FROM " + SharedCode.Localizer.DocTable + " WHERE " + SharedCode.Localizer.StateField + " <> '" + SharedCode.Localizer.ObsoleteState.Replace("'", "''") + "' AND (" + this.FileNameFilter + ")";
            // Text that is blank or only white space adds no filter, so every non-obsolete match
            // of the file filter is listed.
            if ((!string.IsNullOrEmpty(this.SelectedValue)) && (!string.IsNullOrWhiteSpace(this.SelectedValue)))
            {
                // Example: SelectedValue AB'1 adds LIKE '%AB''1%', which matches any id containing
                // AB'1.
                sql = sql + " AND " + SharedCode.Localizer.IdField + " LIKE '%" + this.SelectedValue.Replace("'", "''") + "%'";
            }
            sql = sql + " ORDER BY " + SharedCode.Localizer.IdField;

            foreach (string s in VMFindLegacy.DBConnection.GetAllValues(sql))
            {
                this.PossibleValues.Add(s);
            }
        }
    }
}
