/*
 * Backs the global-options admin window. LoadAll copies the attachment types and legacy document
 * types from the GlobalOptions singleton into two observable collections. Callers report each
 * typed value through the Added or Modified methods, which record the value and keep one blank row
 * at the end of each list. Every other IGlobalOptions member reads the singleton on each call,
 * while the two lists are filtered from the rows. SaveChanges hands this object to the admin logic
 * as IGlobalOptions; the Ok and Cancel commands only raise events, so their subscriber decides
 * when to save.
 */
using PCBA.Data.Enums;
using PCBA.Data.Interfaces;
using PCBA.Data.Localization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace PCBA.ViewModel.Admin
{
    /// <summary>
    /// View-model of the admin tool: the required attachment types and the legacy document types,
    /// each list ending with a blank row that becomes a new type once a value is typed in it.
    /// Everything else is saved as it was loaded.
    /// </summary>
    public class VMGlobalOptions : INotifyPropertyChanged, IGlobalOptions
    {
        #region Fields
        private RelayCommand cmdOk;
        private RelayCommand cmdCancel;
        #endregion Fields

        #region Properties
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public AppLocalization Localizer
        {
            get { return AppLocalization.Instance; }
        }

        /// <summary>
        /// Read anew on each access, so the pass-through members below return the singleton's
        /// values at the time of the call, for instance after SaveOptions reloads it.
        /// </summary>
        private Data.Options.GlobalOptions Options
        {
            get { return Data.Options.GlobalOptions.Instance; }
        }

        public string Title
        {
            get { return this.Localizer.GetValue("GLOBAL OPTIONS"); }
        }

        /// <summary>
        /// Get-only and created once: LoadAll clears and refills this same instance, so bindings to
        /// it stay valid.
        /// </summary>
        public ObservableCollection<VMRequiredAttachment> RequiredAttachments { get; } = new ObservableCollection<VMRequiredAttachment>();

        public ObservableCollection<VMStringValue> LegacyDocumentTypes { get; } = new ObservableCollection<VMStringValue>();

        public RelayCommand CmdOk
        {
            // Created on first read and then reused; it is built without a canExecute function, so
            // the command is always enabled.
            get { return this.cmdOk ?? (this.cmdOk = new RelayCommand(() => this.OnOkClicked())); }
        }

        public RelayCommand CmdCancel
        {
            get { return this.cmdCancel ?? (this.cmdCancel = new RelayCommand(() => this.OnCancelClicked())); }
        }
        #endregion Properties

        #region IGlobalOptions
        public bool AllowedToApproveWithoutAttachments { get { return Options.AllowedToApproveWithoutAttachments; } }
        public string ArchiveAttachmentsFolder { get { return Options.ArchiveAttachmentsFolder; } }
        public string AttachmentsFolder { get { return Options.AttachmentsFolder; } }
        public string BrowseFolder { get { return Options.BrowseFolder; } }
        public string LegacyPcbaField { get { return Options.LegacyPcbaField; } }
        public string LegacyPcbField { get { return Options.LegacyPcbField; } }
        public string LegacySchemaField { get { return Options.LegacySchemaField; } }
        public long ParentProjectUid { get { return Options.ParentProjectUid; } }
        public string PcbaField { get { return Options.PcbaField; } }
        public string PcbField { get { return Options.PcbField; } }
        public string SchemaField { get { return Options.SchemaField; } }
        public bool ShowConfirmationWhenAssociatingLegacyDocuments { get { return Options.ShowConfirmationWhenAssociatingLegacyDocuments; } }
        public bool UpdateDescriptionOfLegacyDocuments { get { return Options.UpdateDescriptionOfLegacyDocuments; } }
        public string LegacyDocumentDescriptionFormat { get { return Options.LegacyDocumentDescriptionFormat; } }
        public bool UseCS_OnAssociateLegacyDocuments { get { return Options.UseCS_OnAssociateLegacyDocuments; } }
        public AttachmentSubFolderOption AttachmentSubFolder { get { return Options.AttachmentSubFolder; } }
        public LocalViewingFolderOptions LocalViewingFolderOption { get { return Options.LocalViewingFolderOption; } }
        public bool LocalCheckoutMode { get { return Options.LocalCheckoutMode; } }
        public bool RequireAttachmentsToBeginWithProjectNumber { get { return Options.RequireAttachmentsToBeginWithProjectNumber; } }
        public bool RequireAttachmentsToEndWithRevision { get { return Options.RequireAttachmentsToEndWithRevision; } }

        List<IRequiredAttachment> IGlobalOptions.AttachmentFileTypes
        {
            // Rows whose extension is null or whitespace are left out, so the trailing blank row
            // is never saved; rows "pdf", "" and " " give a list of one.
            get { return this.RequiredAttachments.Where(ra => !string.IsNullOrWhiteSpace(ra.DocExt)).Cast<IRequiredAttachment>().ToList(); }
        }

        List<string> IGlobalOptions.LegacyDocumentTypes
        {
            // The same filter applied to the string values; duplicates and surrounding whitespace
            // are kept as typed.
            get { return this.LegacyDocumentTypes.Select(lt => lt.StrValue).Where(s => !string.IsNullOrWhiteSpace(s)).ToList(); }
        }
        #endregion IGlobalOptions

        #region Events
        /// <summary>
        /// Raised only through CmdOk; nothing in this class saves on OK, which is left to the
        /// handler.
        /// </summary>
        public event EventHandler<EventArgs> OkClicked;
        private void OnOkClicked()
        {
            EventHandler<EventArgs> handler = this.OkClicked;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public event EventHandler<EventArgs> CancelClicked;
        private void OnCancelClicked()
        {
            EventHandler<EventArgs> handler = this.CancelClicked;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        #endregion Events

        #region Methods
        public void LoadAll()
        {
            // Cleared first so that calling LoadAll again replaces the rows instead of appending
            // to them.
            this.RequiredAttachments.Clear();
            foreach (IRequiredAttachment ra in Options.AttachmentFileTypes)
            {
                this.AddRow(new VMRequiredAttachment(ra));
            }
            // The trailing blank row: two stored types give three rows, the last one empty.
            this.AddRow(new VMRequiredAttachment(""));

            this.LegacyDocumentTypes.Clear();
            foreach (string lt in Options.LegacyDocumentTypes)
            {
                this.AddRow(new VMStringValue(lt));
            }
            this.AddRow(new VMStringValue(""));
        }

        private void AddRow(VMRequiredAttachment row)
        {
            // The handler captures this row, so a delete removes only this row; removing a row
            // that is already gone leaves the collection unchanged.
            row.DeleteClicked += (s, e) => this.RequiredAttachments.Remove(row);
            this.RequiredAttachments.Add(row);
        }

        private void AddRow(VMStringValue row)
        {
            row.DeleteClicked += (s, e) => this.LegacyDocumentTypes.Remove(row);
            this.LegacyDocumentTypes.Add(row);
        }

        public void AllowedFileTypeAdded(VMRequiredAttachment row)
        {
            // The typed value becomes the row's starting value and the row becomes deletable; a
            // new blank row is appended so the list again ends with an empty row.
            row.StartingValue = row.DocExt;
            row.CanDelete = true;
            this.AddRow(new VMRequiredAttachment(""));
        }

        public void AllowedFileTypeModified(VMRequiredAttachment row)
        {
            // An edited row keeps its CanDelete setting and no row is added; only the starting
            // value follows the new text.
            row.StartingValue = row.DocExt;
        }

        public void LegacyFileTypeAdded(VMStringValue row)
        {
            // The same steps as AllowedFileTypeAdded, for the legacy list.
            row.StartingValue = row.StrValue;
            row.CanDelete = true;
            this.AddRow(new VMStringValue(""));
        }

        public void LegacyFileTypeModified(VMStringValue row)
        {
            row.StartingValue = row.StrValue;
        }

        /// <summary>
        /// Writes the options file through the admin logic, which then reloads the options.
        /// </summary>
        public bool SaveChanges()
        {
            // Passes this object as IGlobalOptions, so the admin logic gets the filtered lists
            // above and the singleton's other values as they stand.
            return Logic.Admin.GlobalOptions.SaveOptions(this);
        }
        #endregion Methods
    }
}
