/*
 * Hosts the global options editor. The constructor creates VMGlobalOptions, takes its Title, loads
 * all settings and binds it as DataContext. Once loaded, the window restores its position and
 * listens for the view model's OK and Cancel events. OK closes the window only after a successful
 * save; Cancel closes it without saving. The window's position is stored on every close.
 */
using PCBA.Data.Localization;
using System;
using System.Windows;

namespace PCBA.View.Admin
{
    /// <summary>
    /// Interaction logic for WindowGlobalOptions.xaml
    /// </summary>
    public partial class WindowGlobalOptions : Window
    {
        private AppLocalization Localizer
        {
            get
            {
                return AppLocalization.Instance;
            }
        }
        public ViewModel.Admin.VMGlobalOptions ViewModel { get; set; }
        public WindowGlobalOptions()
        {
            InitializeComponent();
            ViewModel = new ViewModel.Admin.VMGlobalOptions();
            Title = ViewModel.Title;
            // Settings are loaded before DataContext is set, so bindings first read the loaded
            // values.
            ViewModel.LoadAll();
            DataContext = ViewModel;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SubscribeToEvents();
            SharedCode.WinPositions.LoadWindowPosition(this);
        }

        private void SubscribeToEvents()
        {
            ViewModel.OkClicked += ViewModel_OkClicked;
            ViewModel.CancelClicked += ViewModel_CancelClicked;
        }

        private void ViewModel_CancelClicked(object sender, EventArgs e)
        {
            Close();
        }

        private void ViewModel_OkClicked(object sender, EventArgs e)
        {
            // If SaveChanges returns false, the window stays open with the edits intact and shows
            // a localized error pointing to the log.
            if (ViewModel.SaveChanges())
            {
                Close();
            }
            else
            {
                MessageBox.Show(Localizer.GetValue("UNABLE TO SAVE CHANGES.") + " " + Localizer.GetValue("PLEASE SEE THE LOG FOR MORE DETAILS."), Localizer.GetValue("ERROR"),
                                MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            SharedCode.WinPositions.SaveWindowPosition(this);
        }
    }
}
