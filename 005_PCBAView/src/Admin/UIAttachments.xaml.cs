/*
 * Lets the user edit the list of required attachment file types. Each row's TextBox is bound to a
 * VMRequiredAttachment. Pressing Return or leaving the box trims the text into DocExt and then
 * checks it against the row's StartingValue. A new row is reported to the shared VMGlobalOptions
 * as an addition, and an existing row as a modification.
 */
using PCBA.ViewModel.Admin;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PCBA.View.Admin
{
    public partial class UIAttachments : UserControl
    {
        private VMGlobalOptions myAppOptions;
        /// <summary>
        /// Caches the DataContext as VMGlobalOptions on first use. Later changes to DataContext are
        /// not picked up.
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
        /// Allows Editing of the Required Attachment File Types.
        /// </summary>
        public UIAttachments()
        {
            InitializeComponent();
        }

        private void FileType_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                TextBox tBox = (TextBox)sender;
                if (tBox != null)
                {
                    VMRequiredAttachment vm = tBox.DataContext as VMRequiredAttachment;
                    if (vm != null)
                    {
                        vm.DocExt = tBox.Text.Trim();
                        AllowedFile_TextChanged(tBox);
                    }
                }
            }
        }

        private void AllowedFile_TextChanged(TextBox tBox)
        {
            VMRequiredAttachment vm = (VMRequiredAttachment)tBox.DataContext;
            // The comparison ignores case, so changing "pdf" to "PDF" reports nothing; changing
            // "pdf" to "docx" does.
            if (vm.StartingValue.ToUpper() != vm.DocExt.ToUpper())
            {
                // A blank or whitespace StartingValue marks a row that had no type before, so a
                // value typed into it counts as an addition.
                if (string.IsNullOrEmpty(vm.StartingValue) || string.IsNullOrWhiteSpace(vm.StartingValue))
                {
                    MyAppOptions.AllowedFileTypeAdded(vm);
                }
                else
                {
                    MyAppOptions.AllowedFileTypeModified(vm);
                }
            }
        }

        private void FileType_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tBox = (TextBox)sender;
            if (tBox != null)
            {
                VMRequiredAttachment vm = tBox.DataContext as VMRequiredAttachment;
                if (vm != null)
                {
                    vm.DocExt = tBox.Text.Trim();
                    AllowedFile_TextChanged(tBox);
                }
            }
        }
    }
}
