/*
 * Wraps a StandardDialog view model in a user control and re-raises its OK and Cancel clicks as
 * the control's own events, with the control as sender and empty arguments. One constructor sets
 * the buttons with an OK-only flag, and the other uses explicit button captions. Both bind the
 * view model as data context and subscribe to its events. Hosts therefore subscribe to this
 * control rather than to the view model.
 */
using PCBA.Data.Dialogs;
using System;
using System.Windows;
using System.Windows.Controls;

namespace PCBA.View.Dialogs
{
    /// <summary>
    /// Interaction logic for MessageBox.xaml
    /// </summary>
    public partial class MessageBox : UserControl
    {
        #region Events
        public event EventHandler<EventArgs> CancelClicked;
        public event EventHandler<EventArgs> OkClicked;
        #endregion

        #region Properties and Constructor
        public StandardDialog ViewModel { get; set; }

        public MessageBox(
            string title,
            string message,
            bool OkOnly)
        {
            InitializeComponent();
            
            ViewModel = new StandardDialog(
                title,
                message,
                OkOnly);
            this.DataContext = ViewModel;

            // Forwarding here lets the host see the MessageBox itself as the sender instead of the
            // inner view model.
            ViewModel.OkClicked += OnOkClicked;
            ViewModel.CancelClicked += OnCancelClicked;
        }

        public MessageBox(
            string title,
            string message,
            string okString, 
            string cancelString)
        {
            InitializeComponent();

            ViewModel = new StandardDialog(
                title,
                message,
                okString,
                cancelString);
            this.DataContext = ViewModel;

            ViewModel.OkClicked += OnOkClicked;
            ViewModel.CancelClicked += OnCancelClicked;
        }
        #endregion

        #region Events Methods
        private void OnCancelClicked(object sender, EventArgs e)
        {
            // With no subscriber the click is simply dropped.
            if (CancelClicked != null)
            {
                CancelClicked(this, EventArgs.Empty);
            }
        }
        private void OnOkClicked(object sender, EventArgs e)
        {
            if (OkClicked != null)
            {
                OkClicked(this, EventArgs.Empty);
            }
        }
        #endregion
    }
}
