/*
 * Shows a legacy-file picker bound to the supplied VMFindLegacy, refreshing its choices each time
 * the drop-down opens.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace PCBA.View.AssociateLegacy
{
    /// <summary>
    /// Interaction logic for FindLegacy.xaml
    /// </summary>
    public partial class FindLegacy : UserControl
    {
        public ViewModel.LegacyDocuments.VMFindLegacy ViewModel { get; set; }
        public FindLegacy(ViewModel.LegacyDocuments.VMFindLegacy vm)
        {
            InitializeComponent();
            ViewModel = vm;
            DataContext = ViewModel;
        }

        private void ComboBox_DropDownOpened(object sender, EventArgs e)
        {
            // The list is rebuilt on every opening rather than once at construction.
            ViewModel.UpdatePossibleValues();
        }
    }
}
