/*
 * Moves a clean-up window through stages as its view model raises events. On load the window
 * restores its saved position and asks the view model to load, then swaps the loading grid for the
 * main grid when loading finishes. When cleaning starts, the main grid gives way to the cleaning
 * grid and CleanUp is called. When cleaning finishes, the window closes if BPCleanUp.AllOk is
 * true; otherwise the results grid is shown. Cancel and the results OK button both close the
 * window, and the window position is saved while closing.
 */
using PCBA.Data;
using PCBA.Data.BackgroundMethods;
using PCBA.Data.Dialogs;
using PCBA.Data.Localization;
using PCBA.View.Dialogs;
using PCBA.ViewModel.CleanUpLocalCache;
using System.ComponentModel;
using System.Windows;
using SharedCode;
using System;

namespace PCBA.View.CleanUpTool
{
    /// <summary>
    /// Interaction logic for CleanUpToolWindow.xaml
    /// </summary>
    public partial class CleanUpToolWindow : Window
    {
        #region Properties and Constructor
        public VMCleanUpTool ViewModel { get; set; }
        public CleanUpToolWindow()
        {
            InitializeComponent();
            ViewModel = new VMCleanUpTool();
            this.DataContext = ViewModel;

            // Every stage change is driven from these handlers, so the view model never touches
            // the grids directly.
            ViewModel.FinishedLoading += OnViewModelFinishedLoading;
            ViewModel.FinishedCleaning += OnViewModelFinishedCleaning;
            ViewModel.StartedCleaning += OnViewModelStartedCleaning;
            ViewModel.Cancel += OnViewModelCancel;
            // The results control's OK ends the tool rather than returning to an earlier stage.
            ViewModel.BPCleanUp.Results.OKClicked += OnResultsOkClicked;
        }
        #endregion

        #region Events Methods
        private void OnResultsOkClicked(object sender, System.EventArgs e)
        {
            this.Close();
        }

        private void HideLoadingGrid()
        {
            gridBackground.IsEnabled = false;
            // Hidden rather than Collapsed keeps the grid's layout space while it is out of view.
            gridBackground.Visibility = Visibility.Hidden;
        }
        private void ShowMainGrid()
        {
            gridMain.IsEnabled = true;
            gridMain.Visibility = Visibility.Visible;
        }
        private void HideMainGrid()
        {
            gridMain.IsEnabled = false;
            gridMain.Visibility = Visibility.Hidden;
        }
        private void ShowCleaningGrid()
        {
            gridCleanUp.IsEnabled = true;
            gridCleanUp.Visibility = Visibility.Visible;
        }
        private void HideCleaningGrid()
        {
            gridCleanUp.IsEnabled = false;
            gridCleanUp.Visibility = Visibility.Hidden;
        }
        private void ShowResultsGrid()
        {
            gridResults.IsEnabled = true;
            gridResults.Visibility = Visibility.Visible;
            // Making OK both default and cancel means Enter and Escape both press it, which closes
            // the window.
            localResults.btnOK.IsDefault = true;
            localResults.btnOK.IsCancel = true;
        }
        private void OnViewModelFinishedLoading(object sender, EventArgs e)
        {
            this.HideLoadingGrid();
            this.ShowMainGrid();
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The position is restored before loading starts, so the window is placed before the
            // view model does any work.
            SharedCode.WinPositions.LoadWindowPosition(this);
            ViewModel.Load();
        }

        private void OnViewModelFinishedCleaning(object sender, EventArgs e)
        {
            // A clean run skips the results stage entirely; the results are shown only when AllOk
            // is false.
            if (ViewModel.BPCleanUp.AllOk)
            {
                Close();
            }
            else
            {
                this.HideCleaningGrid();
                this.ShowResultsGrid();
            }
        }

        private void OnViewModelStartedCleaning(object sender, EventArgs e)
        {
            this.HideMainGrid();
            this.ShowCleaningGrid();
            // The grids are switched before CleanUp is called, so the cleaning grid is already
            // showing when the clean-up begins.
            this.ViewModel.CleanUp();
        }

        private void OnViewModelCancel(object sender, EventArgs e)
        {
            this.Close();
        }
        #endregion

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            SharedCode.WinPositions.SaveWindowPosition(this);
        }
    }
}
