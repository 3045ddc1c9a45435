/*
 * Links up to three legacy documents (PCBA, PCB and schematic) to the project given by the
 * document id. The window stacks three layers: the main form, a content overlay whose presenter
 * hosts sub-dialogs, and a background-processing overlay. Selecting a slot opens a FindLegacy
 * picker, and the picked value is written back to that slot. OK can first ask for confirmation and
 * then calls AssociateDocuments on the view model. The window closes when the background processor
 * reports success. If every slot is already associated, only a closing message is shown.
 */
using PCBA.Data.Localization;
using System;
using System.Windows;

namespace PCBA.View.AssociateLegacy
{
    /// <summary>
    /// Interaction logic for AssociateDocuments.xaml
    /// </summary>
    public partial class AssociateDocuments : Window
    {
        /// <summary>
        /// Records which slot the open picker will fill. Its default of Pcba holds until a Select
        /// handler sets it.
        /// </summary>
        private enum FindLegacyEnum { Pcba = 0, Pcb = 1, Schema = 2 }

        private FindLegacyEnum CurrentFindLegacy;

        private AppLocalization Localizer
        {
            get
            {
                return AppLocalization.Instance;
            }
        }
        public ViewModel.LegacyDocuments.VMAssociateLegacy ViewModel { get; set; }
        public AssociateDocuments(long docUid)
        {
            InitializeComponent();
            ViewModel = new ViewModel.LegacyDocuments.VMAssociateLegacy(docUid);
            DataContext = ViewModel;
        }

        #region Load And Initialize

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SharedCode.WinPositions.LoadWindowPosition(this);
            Title = ViewModel.ProjectId;
            // When all three slots are disabled there is nothing to associate. In that case no
            // view-model events are subscribed, and the only way out is the final message.
            if (!ViewModel.LegacyPcbaEnabled && !ViewModel.LegacyPcbEnabled && !ViewModel.LegacySchematicEnabled)
            {
                ShowFinalMessage(Localizer.GetValue("ALL LEGACY DOCUMENTS ASSOCIATED"),
                                 Localizer.GetValue("ALL LEGACY DOCUMENTS ARE ALREADY ASSOCIATED WITH THIS PROJECT."));
            }
            else
            {
                SubscribeToAllEvents();
            }
        }

        private void SubscribeToAllEvents()
        {
            ViewModel.OKSelected += OKSelected;
            ViewModel.CancelSelected += CancelSelected;

            ViewModel.SelectPcba += PCBASelected;
            ViewModel.SelectPcb += PCBSelected;
            ViewModel.SelectSchematic += SchematicSelected;

            // The completion event is the only path that closes the window after an association or
            // shows its error.
            ViewModel.MyBackgroundProcessor.BackgroundWorker_Completed += BackgroundWorker_Completed;
        }

        #endregion

        #region Hide and Show Different Layers ( Main and Content )

        /// <summary>
        /// This one is an exception, it hides the main grid, without having it shown first.
        /// </summary>
        private void HideMainGrid()
        {
            // The main grid is hidden outright rather than faded, so only the message is visible.
            gridMain.IsEnabled = false;
            gridMain.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Half opacity and disabled input keep the form in view but inactive while an overlay is
        /// on top.
        /// </summary>
        private void FadeMainGrid()
        {
            gridMain.IsEnabled = false;
            gridMain.Visibility = Visibility.Visible;
            gridMain.Opacity = 0.5;
        }

        private void ShowMainGrid()
        {
            gridMain.IsEnabled = true;
            gridMain.Visibility = Visibility.Visible;
            gridMain.Opacity = 1.0;
        }

        private void ShowContentGrid()
        {
            gridContent.IsEnabled = true;
            gridContent.Visibility = Visibility.Visible;
        }

        private void HideContentGrid()
        {
            gridContent.IsEnabled = false;
            gridContent.Visibility = Visibility.Hidden;
        }

        private void ShowBackgroundProcessingGrid()
        {
            gridBackground.IsEnabled = true;
            gridBackground.Visibility = Visibility.Visible;
        }

        private void HideBackgroundProcessingGrid()
        {
            gridBackground.IsEnabled = false;
            gridBackground.Visibility = Visibility.Hidden;
        }

        #endregion

        #region Find Legacy

        /// <summary>
        /// Each Select handler records the target slot, then opens the picker with a localized
        /// title and the slot's current value.
        /// </summary>
        private void SchematicSelected(object sender, string e)
        {
            CurrentFindLegacy = FindLegacyEnum.Schema;
            var fl = new ViewModel.LegacyDocuments.VMFindLegacy(Localizer.GetValue("SELECT LEGACY SCHEMATIC FILE"), ViewModel.LegacySchematicFile);
            ShowFindLegacy(fl);
        }

        private void PCBSelected(object sender, string e)
        {
            CurrentFindLegacy = FindLegacyEnum.Pcb;
            var fl = new ViewModel.LegacyDocuments.VMFindLegacy(Localizer.GetValue("SELECT LEGACY PCB FILE"), ViewModel.LegacyPcbFile);
            ShowFindLegacy(fl);
        }

        private void PCBASelected(object sender, string e)
        {
            CurrentFindLegacy = FindLegacyEnum.Pcba;
            var fl = new ViewModel.LegacyDocuments.VMFindLegacy(Localizer.GetValue("SELECT LEGACY PCBA FILE"), ViewModel.LegacyPcbaFile);
            ShowFindLegacy(fl);
        }

        private void ShowFindLegacy(ViewModel.LegacyDocuments.VMFindLegacy fl)
        {
            // Handlers are attached to the view model, not the control, because the picker's OK
            // and Cancel events come from VMFindLegacy.
            var flc = new FindLegacy(fl);
            fl.OKSelected += FindLegacyOkSelected;
            fl.CancelSelected += FindLegacyCancelSelected;
            contentPresenter.Content = flc;
            FadeMainGrid();
            ShowContentGrid();
        }

        #endregion

        private void ShowFinalMessage(string title, string message)
        {
            // Both buttons of the final message are wired to the same handler, so either one
            // closes the window.
            var fm = new Dialogs.MessageBox(title, message, true);
            fm.OkClicked += FinalMessage_OkClicked;
            fm.CancelClicked += FinalMessage_OkClicked;
            contentPresenter.Content = fm;
            HideMainGrid();
            ShowContentGrid();
        }

        private void FinalMessage_OkClicked(object sender, EventArgs e)
        {
            var fm = (Dialogs.MessageBox)sender;
            // Detaching before closing leaves the message box holding no reference to this window.
            fm.OkClicked -= FinalMessage_OkClicked;
            fm.CancelClicked -= FinalMessage_OkClicked;
            Close();
        }

        #region Find Legacy Stuff

        private void FindLegacyCancelSelected(object sender, EventArgs e)
        {
            var fl = (ViewModel.LegacyDocuments.VMFindLegacy)sender;
            // Cancel restores the form without changing any slot.
            fl.OKSelected -= FindLegacyOkSelected;
            fl.CancelSelected -= FindLegacyCancelSelected;
            HideContentGrid();
            ShowMainGrid();
        }

        private void FindLegacyOkSelected(object sender, string e)
        {
            var fl = (ViewModel.LegacyDocuments.VMFindLegacy)sender;
            fl.OKSelected -= FindLegacyOkSelected;
            fl.CancelSelected -= FindLegacyCancelSelected;
            HideContentGrid();
            ShowMainGrid();
            UpdateLegacy(e);
        }

        private void UpdateLegacy(string val)
        {
            // Routes the picked value by CurrentFindLegacy; for example, after PCBSelected the
            // value goes to LegacyPcbFile.
            switch (CurrentFindLegacy)
            {
                case FindLegacyEnum.Pcba:
                    ViewModel.LegacyPcbaFile = val;
                    break;

                case FindLegacyEnum.Pcb:
                    ViewModel.LegacyPcbFile = val;
                    break;

                case FindLegacyEnum.Schema:
                    ViewModel.LegacySchematicFile = val;
                    break;
            }
        }

        #endregion

        #region Associate Logic

        private void CancelSelected(object sender, EventArgs e)
        {
            Close();
        }

        private void OKSelected(object sender, EventArgs e)
        {
            // Confirmation is governed by a global option; when it is off, association starts at
            // once.
            if (PCBA.Data.Options.GlobalOptions.Instance.ShowConfirmationWhenAssociatingLegacyDocuments)
            {
                string msg;
                // The warning text also mentions updated descriptions only when the global option
                // to update legacy descriptions is on.
                if (PCBA.Data.Options.GlobalOptions.Instance.UpdateDescriptionOfLegacyDocuments)
                {
                    msg = Localizer.GetValue("ASSOCIATING THESE DOCUMENTS WILL MAKE THEM OBSOLETE, UPDATE THEIR DESCRIPTION AND MOVE THEIR ATTACHMENTS.") +
                          " " + Localizer.GetValue("THIS ACTION IS NON REVERSABLE.") + " " + Localizer.GetValue("ARE YOU SURE YOU WANT TO ASSOCIATE THESE DOCUMENTS?");
                }
                else
                {
                    msg = Localizer.GetValue("ASSOCIATING THESE DOCUMENTS WILL MAKE THEM OBSOLETE AND MOVE THEIR ATTACHMENTS.") +
                          " " + Localizer.GetValue("THIS ACTION IS NON REVERSABLE.") + " " + Localizer.GetValue("ARE YOU SURE YOU WANT TO ASSOCIATE THESE DOCUMENTS?");
                }

                var confirm = new PCBA.View.Dialogs.MessageBox(Localizer.GetValue("CONFIRM ASSOCIATE DOCUMENTS"), msg,
                    Localizer.GetValue("YES"), Localizer.GetValue("NO"));
                confirm.OkClicked += ConfirmMessage_OkClicked;
                confirm.CancelClicked += ConfirmMessage_CancelClicked;
                contentPresenter.Content = confirm;
                // Only the content overlay is switched on here; the main grid keeps its current
                // state underneath the confirmation.
                gridContent.Visibility = Visibility.Visible;
                gridContent.IsEnabled = true;
            }
            else
            {
                SaveChangesOnBackgroundThread();
            }
        }

        private void SaveChangesOnBackgroundThread()
        {
            FadeMainGrid();
            ShowBackgroundProcessingGrid();
            // The outcome arrives later through BackgroundWorker_Completed, which closes the
            // window or restores the form.
            ViewModel.AssociateDocuments();
        }

        private void ConfirmMessage_CancelClicked(object sender, EventArgs e)
        {
            var msg = (PCBA.View.Dialogs.MessageBox)sender;
            msg.OkClicked -= ConfirmMessage_OkClicked;
            msg.CancelClicked -= ConfirmMessage_CancelClicked;
            HideContentGrid();
            ShowMainGrid();
        }

        private void ConfirmMessage_OkClicked(object sender, EventArgs e)
        {
            var msg = (PCBA.View.Dialogs.MessageBox)sender;
            msg.OkClicked -= ConfirmMessage_OkClicked;
            msg.CancelClicked -= ConfirmMessage_CancelClicked;
            HideContentGrid();
            // The main grid is restored here and then faded again straight away by the save step,
            // which also shows the processing overlay.
            ShowMainGrid();
            //continue saving the changes.
            SaveChangesOnBackgroundThread();
        }

        private void BackgroundWorker_Completed(object sender, Data.BackgroundMethods.BackgroundMethod e)
        {
            // On success the processing overlay is left up because the window closes. On failure
            // it is hidden, the form is re-enabled and BPMethod.ErrorMessage is shown.
            if (ViewModel.BPMethod.AllOk)
            {
                Close(); //close all.
            }
            else
            {
                HideBackgroundProcessingGrid();
                ShowMainGrid();
                MessageBox.Show(ViewModel.BPMethod.ErrorMessage, Localizer.GetValue("ERROR"),
                                MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            SharedCode.WinPositions.SaveWindowPosition(this);
        }
    }
}
