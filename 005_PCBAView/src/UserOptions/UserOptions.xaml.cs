/*
 * An options window that binds a VMUserOptions view model. Its OK saves the settings through the
 * view model and then closes the window, while Cancel closes it without saving. The handlers are
 * attached on load rather than in the constructor. The window position is restored on load and
 * saved after the window has closed.
 */
using PCBA.Data;
using PCBA.ViewModel.UserOptions;
using System;
using System.Windows;
using System.Windows.Controls;

namespace PCBA.View.UserOptions
{
    /// <summary>
    /// Interaction logic for UserOptions.xaml
    /// </summary>
    public partial class UserOptions : Window
    {
        public VMUserOptions ViewModel;
        public UserOptions()
        {
            InitializeComponent();
            this.ViewModel = new VMUserOptions();
            this.DataContext = ViewModel;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            SharedCode.WinPositions.SaveWindowPosition(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SharedCode.WinPositions.LoadWindowPosition(this);
            // Because the handlers are attached here, clicks raised before the window loads are
            // not handled.
            ViewModel.OkClicked += ViewModel_OkClicked;
            ViewModel.CancelClicked += ViewModel_CancelClicked;
        }

        private void ViewModel_OkClicked(object sender, EventArgs e)
        {
            // Settings are saved before closing, so a save happens only on OK.
            ViewModel.SaveSettings();
            this.Close();
        }

        private void ViewModel_CancelClicked(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
