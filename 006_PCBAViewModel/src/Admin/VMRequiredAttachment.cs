/*
 * Wraps one required-attachment record (a document extension plus six require flags) as a bindable
 * view model that also implements IRequiredAttachment. The record constructor copies an existing
 * record, and the string constructor starts a new entry with only an extension. Each flag setter
 * raises PropertyChanged and then IHaveChanged, but only when the value really changes. Setting
 * DocExt rebuilds all six tooltips, which embed the extension in a sample file name. The delete
 * command only raises DeleteClicked, so removing the entry is left to whoever subscribes.
 */
using System;
using System.ComponentModel;
using PCBA.Data.Interfaces;
using PCBA.Data.Localization;

namespace PCBA.ViewModel.Admin
{
    public class VMRequiredAttachment : INotifyPropertyChanged, IRequiredAttachment
    {
        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Copies the delegate before the null check, so a handler removed between the check and
        /// the call cannot cause a null invocation.
        /// </summary>
        private void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public AppLocalization Localizer
        {
            get
            {
                return (AppLocalization.Instance);
            }
        }

        private string _docExt = "";
        /// <summary>
        /// This setter has no equality guard, so every assignment notifies and rebuilds the
        /// tooltips. It does not raise IHaveChanged, unlike the flags.
        /// </summary>
        public string DocExt
        {
            get
            {
                return (_docExt);
            }
            set
            {
                _docExt = value;
                OnPropertyChanged("DocExt");
                UpdateTooltips();
            }
        }

        private bool _requirePcba = false;
        /// <summary>
        /// All six flag setters follow this pattern. Assigning the current value raises nothing. A
        /// real change raises PropertyChanged for the flag and then IHaveChanged, so one listener
        /// can track edits to any flag without watching six property names.
        /// </summary>
        public bool RequirePcba
        {
            get
            {
                return (_requirePcba);
            }
            set
            {
                if (_requirePcba != value)
                {
                    _requirePcba = value;
                    OnPropertyChanged("RequirePcba");
                    OnIHaveChanged();
                }
            }
        }

        private bool _requirePcb = false;
        public bool RequirePcb
        {
            get
            {
                return (_requirePcb);
            }
            set
            {
                if (_requirePcb != value)
                {
                    _requirePcb = value;
                    OnPropertyChanged("RequirePcb");
                    OnIHaveChanged();
                }
            }
        }

        private bool _requireSchema = false;
        public bool RequireSchema
        {
            get
            {
                return (_requireSchema);
            }
            set
            {
                if (_requireSchema != value)
                {
                    _requireSchema = value;
                    OnPropertyChanged("RequireSchema");
                    OnIHaveChanged();
                }
            }
        }

        private bool _requirePcbaBom = false;
        public bool RequirePcbaBom
        {
            get
            {
                return (_requirePcbaBom);
            }
            set
            {
                if (_requirePcbaBom != value)
                {
                    _requirePcbaBom = value;
                    OnPropertyChanged("RequirePcbaBom");
                    OnIHaveChanged();
                }
            }
        }

        private bool _requirePcbBom = false;
        public bool RequirePcbBom
        {
            get
            {
                return (_requirePcbBom);
            }
            set
            {
                if (_requirePcbBom != value)
                {
                    _requirePcbBom = value;
                    OnPropertyChanged("RequirePcbBom");
                    OnIHaveChanged();
                }
            }
        }

        private bool _requireSchemaBom = false;
        public bool RequireSchemaBom
        {
            get
            {
                return (_requireSchemaBom);
            }
            set
            {
                if (_requireSchemaBom != value)
                {
                    _requireSchemaBom = value;
                    OnPropertyChanged("RequireSchemaBom");
                    OnIHaveChanged();
                }
            }
        }

        private string _pcbaTooltip = "";
        /// <summary>
        /// The tooltip setters compare before notifying, so rebuilding tooltips with an unchanged
        /// DocExt raises no PropertyChanged for them.
        /// </summary>
        public string PcbaTooltip
        {
            get
            {
                return (_pcbaTooltip);
            }
            set
            {
                if (_pcbaTooltip != value)
                {
                    _pcbaTooltip = value;
                    OnPropertyChanged("PcbaTooltip");
                }
            }
        }

        private string _pcbTooltip = "";
        public string PcbTooltip
        {
            get
            {
                return (_pcbTooltip);
            }
            set
            {
                if (_pcbTooltip != value)
                {
                    _pcbTooltip = value;
                    OnPropertyChanged("PcbTooltip");
                }
            }
        }

        private string _schemaTooltip = "";
        public string SchemaTooltip
        {
            get
            {
                return (_schemaTooltip);
            }
            set
            {
                if (_schemaTooltip != value)
                {
                    _schemaTooltip = value;
                    OnPropertyChanged("SchemaTooltip");
                }
            }
        }

        private string _pcbaBomTooltip = "";
        public string PcbaBomTooltip
        {
            get
            {
                return (_pcbaBomTooltip);
            }
            set
            {
                if (_pcbaBomTooltip != value)
                {
                    _pcbaBomTooltip = value;
                    OnPropertyChanged("PcbaBomTooltip");
                }
            }
        }

        private string _pcbBomTooltip = "";
        public string PcbBomTooltip
        {
            get
            {
                return (_pcbBomTooltip);
            }
            set
            {
                if (_pcbBomTooltip != value)
                {
                    _pcbBomTooltip = value;
                    OnPropertyChanged("PcbBomTooltip");
                }
            }
        }

        private string _schemaBomTooltip = "";
        public string SchemaBomTooltip
        {
            get
            {
                return (_schemaBomTooltip);
            }
            set
            {
                if (_schemaBomTooltip != value)
                {
                    _schemaBomTooltip = value;
                    OnPropertyChanged("SchemaBomTooltip");
                }
            }
        }

        /// <summary>
        /// Holds the extension as it was when the record was loaded. Unlike DocExt, it is not
        /// updated by later edits, so the two can be compared.
        /// </summary>
        private string _startingValue = "";
        public string StartingValue
        {
            get
            {
                return (_startingValue);
            }
            set
            {
                _startingValue = value;
                OnPropertyChanged("StartingValue");
            }
        }

        /// <summary>
        /// Starts true. The record constructor clears it for a blank starting extension, and the
        /// string constructor always clears it.
        /// </summary>
        private bool canDelete = true;
        public bool CanDelete
        {
            get
            {
                return (canDelete);
            }
            set
            {
                if (canDelete != value)
                {
                    canDelete = value;
                    OnPropertyChanged("CanDelete");
                }
            }
        }

        private bool hasFocus = false;
        public bool HasFocus
        {
            get
            {
                return (hasFocus);
            }
            set
            {
                if (hasFocus != value)
                {
                    hasFocus = value;
                    OnPropertyChanged("HasFocus");
                }
            }
        }

        /// <summary>
        /// Raised only through CmdDelete. The event sends EventArgs.Empty, so a handler identifies
        /// the entry from the sender.
        /// </summary>
        public event EventHandler<EventArgs> DeleteClicked;
        private void OnDeleteClicked()
        {
            EventHandler<EventArgs> handler = DeleteClicked;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public event EventHandler<EventArgs> IHaveChanged;
        /// <summary>
        /// Same copy-then-check pattern as OnPropertyChanged.
        /// </summary>
        private void OnIHaveChanged()
        {
            EventHandler<EventArgs> handler = IHaveChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }


        private RelayCommand cmdDelete = null;
        /// <summary>
        /// Built lazily on the first get and then reused, with OnDeleteClicked as its action.
        /// </summary>
        public RelayCommand CmdDelete
        {
            get
            {
                if (cmdDelete == null)
                {
                    cmdDelete = new RelayCommand(OnDeleteClicked);
                }
                return (cmdDelete);
            }
        }


        /// <summary>
        /// Writes the backing fields directly instead of using the setters, so construction raises
        /// no PropertyChanged or IHaveChanged for the copied values.
        /// </summary>
        public VMRequiredAttachment(IRequiredAttachment ra)
        {
            _docExt = ra.DocExt;
            _requirePcba = ra.RequirePcba;
            _requirePcb = ra.RequirePcb;
            _requireSchema = ra.RequireSchema;
            _requirePcbaBom = ra.RequirePcbaBom;
            _requirePcbBom = ra.RequirePcbBom;
            _requireSchemaBom = ra.RequireSchemaBom;

            // Example: if ra.DocExt is "   ", IsNullOrWhiteSpace returns true and canDelete
            // becomes false. If it is ".pdf", canDelete stays true.
            _startingValue = _docExt;
            if (String.IsNullOrWhiteSpace(_startingValue))
            {
                canDelete = false;
            }

            // Tooltips are built last because they depend on the DocExt that was just copied. They
            // go through the tooltip setters, so PropertyChanged is raised for them while the
            // object is still being constructed.
            UpdateTooltips();
        }


        /// <summary>
        /// Sets only the extension. UpdateTooltips is not called, so the tooltips keep their
        /// initial values until DocExt is assigned. All flags stay false, and CanDelete is false
        /// whatever docExt holds.
        /// </summary>
        public VMRequiredAttachment(string docExt)
        {
            _docExt = docExt;
            canDelete = false;
        }


        /// <summary>
        /// Each tooltip is built as: localized "expected file name" label, a sample name, two line
        /// breaks, a space, then a localized explanation chosen for that document kind. Example
        /// with DocExt ".pdf": the sample becomes " 12345.A.pdf". The strings passed to GetValue
        /// are lookup keys, and what GetValue returns for them comes from AppLocalization.
        /// </summary>
        private void UpdateTooltips()
        {
            PcbaTooltip = Localizer.GetValue("EXPECTED FILE NAME:")
                + " 12345.A" + DocExt + Environment.NewLine
                + Environment.NewLine
                + " "
                + Localizer.GetValue("WHERE 12345 IS THE PCBA NUMBER AND A IS THE REVISION");

            PcbTooltip = Localizer.GetValue("EXPECTED FILE NAME:")
                + " 12345.A" + DocExt + Environment.NewLine
                + Environment.NewLine
                + " "
                + Localizer.GetValue("WHERE 12345 IS THE PCB NUMBER AND A IS THE REVISION");

            SchemaTooltip = Localizer.GetValue("EXPECTED FILE NAME:")
                + " 12345.A" + DocExt + Environment.NewLine
                + Environment.NewLine
                + " "
                + Localizer.GetValue("WHERE 12345 IS THE SCHEMATIC NUMBER AND A IS THE REVISION");

            // The three BOM tooltips insert "_BOM" between the number and the revision. With
            // ".pdf" the sample reads " 12345_BOM.A.pdf". Each one reuses the explanation of its
            // matching non-BOM tooltip.
            PcbaBomTooltip = Localizer.GetValue("EXPECTED FILE NAME:")
                + " 12345_BOM.A" + DocExt + Environment.NewLine
                + Environment.NewLine
                + " "
                + Localizer.GetValue("WHERE 12345 IS THE PCBA NUMBER AND A IS THE REVISION");

            PcbBomTooltip = Localizer.GetValue("EXPECTED FILE NAME:")
                + " 12345_BOM.A" + DocExt + Environment.NewLine
                + Environment.NewLine
                + " "
                + Localizer.GetValue("WHERE 12345 IS THE PCB NUMBER AND A IS THE REVISION");

            SchemaBomTooltip = Localizer.GetValue("EXPECTED FILE NAME:")
                + " 12345_BOM.A" + DocExt + Environment.NewLine
                + Environment.NewLine
                + " "
                + Localizer.GetValue("WHERE 12345 IS THE SCHEMATIC NUMBER AND A IS THE REVISION");
        }

    }
}
