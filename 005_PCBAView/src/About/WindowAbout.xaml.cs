/*
 * Shows the About window bound to a new VMAbout, restoring its saved screen position when it loads
 * and storing it again as it closes.
 */
using System.Windows;

namespace PCBA.View.About
{
    /// <summary>
    /// Interaction logic for WindowAbout.xaml
    /// </summary>
    public partial class WindowAbout : Window
    {
        public ViewModel.About.VMAbout ViewModel { get; set; }

        public WindowAbout()
        {
            InitializeComponent();
            ViewModel = new ViewModel.About.VMAbout();
            DataContext = ViewModel;
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            SharedCode.WinPositions.SaveWindowPosition(this);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Restoring here rather than in the constructor applies the stored position once the
            // window is loaded.
            SharedCode.WinPositions.LoadWindowPosition(this);
        }
    }
}
