/*
 * Wraps one editable string for a list item, keeping the value it started with next to the current
 * text, along with focus and delete-availability flags that a view can bind to. CmdDelete raises
 * DeleteClicked for the owner to handle; CanDelete starts false for a blank starting value and is
 * not wired into the command's can-execute.
 */
using System;
using System.ComponentModel;

namespace PCBA.ViewModel
{
    public class VMStringValue : INotifyPropertyChanged
    {
        private string _startingValue;
        private string _strValue;
        private bool hasFocus;
        private RelayCommand cmdDelete;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Internal rather than private, so other classes in the same assembly can raise change
        /// notifications for this item.
        /// </summary>
        internal void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public string StartingValue
        {
            get
            {
                return this._startingValue;
            }
            set
            {
                this._startingValue = value;
                this.OnPropertyChanged("StartingValue");
            }
        }

        public string StrValue
        {
            get
            {
                return this._strValue;
            }
            set
            {
                this._strValue = value;
                this.OnPropertyChanged("StrValue");
            }
        }

        /// <summary>
        /// Raises a notification only on a real change; it is not used by CmdDelete, which can
        /// always execute.
        /// </summary>
        public bool CanDelete
        {
            get
            {
                return this.canDelete;
            }
            set
            {
                if (this.canDelete != value)
                {
                    this.canDelete = value;
                    this.OnPropertyChanged("CanDelete");
                }
            }
        }

        public bool HasFocus
        {
            get
            {
                return this.hasFocus;
            }
            set
            {
                if (this.hasFocus != value)
                {
                    this.hasFocus = value;
                    this.OnPropertyChanged("HasFocus");
                }
            }
        }

        public event EventHandler<EventArgs> DeleteClicked;

        private void OnDeleteClicked()
        {
            EventHandler<EventArgs> handler = this.DeleteClicked;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public RelayCommand CmdDelete
        {
            get
            {
                if (this.cmdDelete == null)
                {
                    this.cmdDelete = new RelayCommand(() => this.OnDeleteClicked());
                }
                return cmdDelete;
            }
        }

        /// <summary>
        /// Defaults to true; only the constructor turns it off.
        /// </summary>
        private bool canDelete = true;

        /// <summary>
        /// Sets the backing fields directly, so no notifications fire during construction. A null,
        /// empty or white-space value such as "  " starts with canDelete false; any other text
        /// keeps it true.
        /// </summary>
        public VMStringValue(string startingValue)
        {
            this._strValue = startingValue;
            this._startingValue = startingValue;
            if (string.IsNullOrWhiteSpace(this._startingValue))
            {
                this.canDelete = false;
            }
        }
    }
}
