/*
 * Code-behind for a user control that holds no logic of its own beyond loading its XAML layout.
 */
using PCBA.Data;
using PCBA.Data.Dialogs;
using System.Windows;
using System.Windows.Controls;

namespace PCBA.View.CleanUpTool
{
    /// <summary>
    /// Interaction logic for CleanUpResults.xaml
    /// </summary>
    public partial class CleanUpResults : UserControl
    {
        #region Constructor
        /// <summary>
        /// Builds the visual tree declared in the matching XAML.
        /// </summary>
        public CleanUpResults()
        {
            InitializeComponent();
        }
        #endregion
    }
}
