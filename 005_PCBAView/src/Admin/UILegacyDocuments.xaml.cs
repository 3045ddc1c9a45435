/*
 * Lets the user edit the list of legacy document file types. It follows the same pattern as the
 * attachment editor, but each row is bound to a VMStringValue. Return or losing focus trims the
 * text into StrValue. A case-insensitive comparison with StartingValue then decides whether
 * anything is reported to the shared VMGlobalOptions, and whether it is reported as a newly added
 * type or as a change to an existing one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PCBA.ViewModel.Admin;

namespace PCBA.View.Admin
{
    public partial class UILegacyDocuments : UserControl
    {
        private VMGlobalOptions myAppOptions;
        /// <summary>
        /// Resolved lazily from DataContext, which is not yet set while InitializeComponent runs in
        /// the constructor.
        /// </summary>
        private VMGlobalOptions MyAppOptions
        {
            get
            {
                if (myAppOptions == null)
                {
                    myAppOptions = (VMGlobalOptions)DataContext;
                }
                return myAppOptions;
            }
        }

        /// <summary>
        /// Allows Editing of the Legacy Document File Types.
        /// </summary>
        public UILegacyDocuments()
        {
            InitializeComponent();
        }

        private void LegacyDocuments_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                TextBox tBox = (TextBox)sender;
                if (tBox != null)
                {
                    ViewModel.VMStringValue vm = tBox.DataContext as ViewModel.VMStringValue;
                    if (vm != null)
                    {
                        vm.StrValue = tBox.Text.Trim();
                        LegacyDocument_TextChanged(tBox);
                    }
                }
            }
        }

        private void LegacyDocuments_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tBox = (TextBox)sender;
            if (tBox != null)
            {
                ViewModel.VMStringValue vm = tBox.DataContext as ViewModel.VMStringValue;
                if (vm != null)
                {
                    vm.StrValue = tBox.Text.Trim();
                    LegacyDocument_TextChanged(tBox);
                }
            }
        }

        private void LegacyDocument_TextChanged(TextBox tBox)
        {
            ViewModel.VMStringValue vm = (ViewModel.VMStringValue)tBox.DataContext;
            // Equal values, ignoring case, mean nothing is reported; for example "dwg" re-entered
            // as "DWG" is skipped.
            if (vm.StartingValue.ToUpper() != vm.StrValue.ToUpper())
            {
                // A row whose StartingValue is blank is treated as new, so its value goes to
                // LegacyFileTypeAdded instead of LegacyFileTypeModified.
                if (string.IsNullOrEmpty(vm.StartingValue) || string.IsNullOrWhiteSpace(vm.StartingValue))
                {
                    MyAppOptions.LegacyFileTypeAdded(vm);
                }
                else
                {
                    MyAppOptions.LegacyFileTypeModified(vm);
                }
            }
        }
    }
}
