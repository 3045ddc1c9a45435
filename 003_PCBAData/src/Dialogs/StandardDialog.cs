/*
 * Holds the text of a simple OK/Cancel dialog and exposes OK and Cancel commands that raise
 * OkClicked and CancelClicked. All values are fixed at construction and read through get-only
 * properties. Which constructor is used decides whether the button labels come from
 * AppLocalization or from the caller.
 */
using PCBA.Data.Localization;
using System;

namespace PCBA.Data.Dialogs
{
    public class StandardDialog
    {
        private string title = "";
        private string message = "";
        private bool onlyOk = false;
        /// <summary>
        /// The parameterless constructor uses these labels as given and leaves the title and
        /// message empty.
        /// </summary>
        private string okString = "OK";
        private string cancelString = "Cancel";
        private AppLocalization Localizer { get { return AppLocalization.Instance; } }

        #region Accessors
        public string Title { get { return title; } }
        public string Message { get { return message; } }
        public bool OnlyOk { get { return onlyOk; } }
        public string OkString { get { return okString; } }
        public string CancelString { get { return cancelString; } }

        #endregion Accessors

        private RelayCommand cmdOk;
        private RelayCommand cmdCancel;

        public StandardDialog()
        {
        }

        public StandardDialog(string title, string message, bool onlyOK)
        {
            // Looks up the keys OK and CANCEL; a missing key returns the key itself, so the labels
            // fall back to OK and CANCEL.
            okString = Localizer.GetValue("OK");
            cancelString = Localizer.GetValue("CANCEL");

            this.title = title;
            this.message = message;
            this.onlyOk = onlyOK;
        }

        /// <summary>
        /// Uses the caller's labels without localization and leaves OnlyOk false.
        /// </summary>
        public StandardDialog(string title, string message, string okString, string cancelString)
        {
            this.title = title;
            this.message = message;
            this.okString = okString;
            this.cancelString = cancelString;
        }

        public event EventHandler<EventArgs> CancelClicked;
        private void OnCancelClicked()
        {
            if (CancelClicked != null)
            {
                CancelClicked(this, new EventArgs());
            }
        }

        public event EventHandler<EventArgs> OkClicked;
        private void OnOkClicked()
        {
            if (OkClicked != null)
            {
                OkClicked(this, new EventArgs());
            }
        }

        public RelayCommand CmdOk
        {
            get
            {
                // Created on first read and cached, so every binding gets the same command object.
                return this.cmdOk ?? (this.cmdOk = new RelayCommand(() => OnOkClicked()));
            }
        }

        public RelayCommand CmdCancel
        {
            get
            {
                return this.cmdCancel ?? (this.cmdCancel = new RelayCommand(() => OnCancelClicked()));
            }
        }
    }
}
