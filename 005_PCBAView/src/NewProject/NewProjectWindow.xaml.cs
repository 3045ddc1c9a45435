/*
 * Hosts a new-project view model and switches overlay grids as that view model raises events.
 * Background work fades and disables the main grid and shows the processing grid until the end
 * event restores the main grid. A ShowMessage event fades the main grid and places a new
 * MessageBox in the content presenter; either of its buttons hides the message and restores the
 * main grid. Cancel closes the window, and the window position is restored on load and saved while
 * closing.
 */
using PCBA.Data;
using PCBA.Data.BackgroundMethods;
using PCBA.Data.Dialogs;
using PCBA.ViewModel.NewProject;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace PCBA.View.NewProject
{
    /// <summary>
    /// Interaction logic for NewProjectWindow.xaml
    /// </summary>
    public partial class NewProjectWindow : Window
    {
        #region Properties and Constructor
        public NewProjectViewModel ViewModel { get; set; }
        public NewProjectWindow()
        {
            InitializeComponent();
            ViewModel = new NewProjectViewModel();
            this.DataContext = ViewModel;

            ViewModel.BackgroundProcessStarted += BackgroundProcessStarted;
            ViewModel.BackgroundProcessEnded += BackgroundProcessEnded;
            ViewModel.ShowMessage += VM_ShowMessage;
            ViewModel.CancelClicked += CancelClicked;
        }
        #endregion
        #region Events Methods
        private void CancelClicked(object sender, EventArgs e)
        {
            this.Close();
        }
      
        private void VM_ShowMessage(object sender, EventShowStandardDialog e)
        {
            // The fade comes first, so the form stays visible but disabled behind the message.
            FadeMainGrid();
            ShowMessage(e.Title, e.Message, e.OnlyOkButton);
        }
        private void BackgroundProcessEnded(object sender, EventArgs e)
        {
            HideBackgroundProcessingGrid();
            ShowMainGrid();
        }
        private void BackgroundProcessStarted(object sender, EventArgs e)
        {
            this.FadeMainGrid();
            this.ShowBackgroundProcessingGrid();
        }
        #endregion
        #region Helper Methods
        private void FadeMainGrid()
        {
            gridMain.IsEnabled = false;
            gridMain.Visibility = Visibility.Visible;
            // Unlike hiding, fading leaves the main grid in view at half opacity while it cannot
            // be used.
            gridMain.Opacity = 0.5;
        }
        private void ShowMainGrid()
        {
            gridMain.IsEnabled = true;
            gridMain.Visibility = Visibility.Visible;
            // Opacity is reset to 1 because both FadeMainGrid and the message path lower it.
            gridMain.Opacity = 1;
        }
        private void ShowBackgroundProcessingGrid()
        {
            gridBackground.IsEnabled = true;
            gridBackground.Visibility = Visibility.Visible;
            // Opacity is set back to 1 on each show, since hiding the grid leaves its opacity
            // unchanged.
            gridBackground.Opacity = 1;
        }
        private void HideBackgroundProcessingGrid()
        {
            gridBackground.IsEnabled = false;
            gridBackground.Visibility = Visibility.Hidden;
        }
        private void ShowMessage(string title, string message, bool onlyOkButton)
        {
            // A new MessageBox is built for each message; assigning Content replaces any previous
            // one in the presenter.
            var msg = new Dialogs.MessageBox(title, message, onlyOkButton);
            msg.OkClicked += Message_OkClicked;
            msg.CancelClicked += Message_CancelClicked;
            contentPresenter.Content = msg;
            gridContent.Visibility = Visibility.Visible;
            gridContent.IsEnabled = true;
        }
        private void HideMessage()
        {
            gridContent.Visibility = Visibility.Hidden;
            gridContent.IsEnabled = false;
        }
        private void Message_CancelClicked(object sender, EventArgs e)
        {
            HideMessage();
            ShowMainGrid();
        }
        /// <summary>
        /// OK and Cancel behave identically here, and the choice is not passed back to the view
        /// model.
        /// </summary>
        private void Message_OkClicked(object sender, EventArgs e)
        {
            HideMessage();
            ShowMainGrid();
        }
        #endregion

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            SharedCode.WinPositions.SaveWindowPosition(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SharedCode.WinPositions.LoadWindowPosition(this);
        }
    }
}
