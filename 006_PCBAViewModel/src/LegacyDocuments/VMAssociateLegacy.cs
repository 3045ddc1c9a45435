/*
 * Loads the legacy PCBA, PCB and schematic file references and the project id stored on one
 * document row, lets the view choose new files through three select commands, and writes back only
 * the changed, non-empty references through a background method. The constructor reads the row,
 * turns off each select command whose file is already recorded, then clears every change flag so
 * that loading does not count as an edit. Each file setter raises both its own flag and
 * SomethingHasChanged, and SomethingHasChanged decides whether CmdOk can execute. CmdOk only
 * raises OKSelected; nothing is written until a caller runs AssociateDocuments, after which the
 * started method is exposed through BPMethod.
 */
using PCBA.Data.BackgroundMethods;
using PCBA.Logic.LegacyDocuments;
using SharedCode;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;

namespace PCBA.ViewModel.LegacyDocuments
{
    public class VMAssociateLegacy : INotifyPropertyChanged
    {
        /// <summary>
        /// Created on first use by MyBackgroundProcessor, so every background run started by this
        /// instance goes through the same handler.
        /// </summary>
        private BackgroundMethodHandler bp;
        /// <summary>
        /// Stays null until AssociateDocuments starts a run, and is replaced by a new method on
        /// each run that has something to write.
        /// </summary>
        private AssociateDocuments_BackgroundMethod bpMethod;

        /// <summary>
        /// Only written through SomethingHasChanged, so that CmdOk is told to re-query its
        /// can-execute state whenever the value flips.
        /// </summary>
        private bool somethingHasChanged;

        /// <summary>
        /// Per-file change flags read by AssociateDocuments to decide which columns to send.
        /// Setters set them even when the same path is assigned again, and the constructor resets
        /// them after its own assignments.
        /// </summary>
        public bool LegacyPcbaHasChanged;
        public bool LegacyPcbHasChanged;
        public bool LegacySchematicHasChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        /// <summary>
        /// Supplies the column names of the three legacy fields, used both in the constructor's
        /// SELECT and as the keys handed to the background method.
        /// </summary>
        PCBA.Data.Options.GlobalOptions opts
        {
            get
            {
                return PCBA.Data.Options.GlobalOptions.Instance;
            }
        }

        IDatabaseConnection DBConnection
        {
            get
            {
                return PCBA.Data.Database.DBConnection.Instance.Database;
            }
        }

        GARVAREN.Common.Logging.ILogger Log
        {
            get
            {
                return PCBA.Data.Logging.AppLogger.Instance.Logger;
            }
        }


        /// <summary>
        /// Row key for the constructor's query and for the update passed to the background method.
        /// </summary>
        private long docUid;

        #region Exposed Variables

        public BackgroundMethodHandler MyBackgroundProcessor
        {
            get
            {
                if (this.bp == null)
                {
                    this.bp = new BackgroundMethodHandler();
                }
                return bp;
            }
        }

        /// <summary>
        /// Null until AssociateDocuments has started a run; if no file changed, it keeps whatever
        /// an earlier run left.
        /// </summary>
        public AssociateDocuments_BackgroundMethod BPMethod
        {
            get
            {
                return bpMethod;
            }
        }

        private string prjId = "";
        /// <summary>
        /// Filled from the fourth column of the constructor's query and raises a notification only
        /// when the text actually differs.
        /// </summary>
        public string ProjectId
        {
            get
            {
                return prjId;
            }
            set
            {
                if (prjId != value)
                {
                    prjId = value;
                    this.OnPropertyChanged("ProjectId");
                }
            }
        }

        /// <summary>
        /// Private; the view binds to CmdOk rather than to this flag, so the setter pushes a
        /// CanExecuteChanged to CmdOk on every real change.
        /// </summary>
        private bool SomethingHasChanged
        {
            get
            {
                return somethingHasChanged;
            }
            set
            {
                if (somethingHasChanged != value)
                {
                    somethingHasChanged = value;
                    this.OnPropertyChanged("SomethingHasChanged");
                    this.CmdOk.RaiseCanExecuteChanged();
                }
            }
        }


        private string legacyPcbaFile = "";
        /// <summary>
        /// No equality check: assigning the same path still notifies and marks both this file and
        /// the whole dialog as changed.
        /// </summary>
        public string LegacyPcbaFile
        {
            get
            {
                return legacyPcbaFile;
            }
            set
            {
                legacyPcbaFile = value;
                this.OnPropertyChanged("LegacyPcbaFile");
                this.SomethingHasChanged = true;
                this.LegacyPcbaHasChanged = true;
            }
        }

        private string legacyPcbFile = "";
        public string LegacyPcbFile
        {
            get
            {
                return legacyPcbFile;
            }
            set
            {
                legacyPcbFile = value;
                this.OnPropertyChanged("LegacyPcbFile");
                this.SomethingHasChanged = true;
                this.LegacyPcbHasChanged = true;
            }
        }

        private string legacySchematicFile = "";
        public string LegacySchematicFile
        {
            get
            {
                return legacySchematicFile;
            }
            set
            {
                legacySchematicFile = value;
                this.OnPropertyChanged("LegacySchematicFile");
                this.SomethingHasChanged = true;
                this.LegacySchematicHasChanged = true;
            }
        }

        /// <summary>
        /// Starts true and is set false by the constructor when a PCBA file is already recorded;
        /// its setter refreshes CmdSelectPcba so the select command follows it.
        /// </summary>
        private bool legacyPcbaEnabled = true;
        public bool LegacyPcbaEnabled
        {
            get
            {
                return legacyPcbaEnabled;
            }
            set
            {
                if (legacyPcbaEnabled != value)
                {
                    legacyPcbaEnabled = value;
                    this.OnPropertyChanged("LegacyPcbaEnabled");
                    this.CmdSelectPcba.RaiseCanExecuteChanged();
                }
            }
        }

        private bool legacyPcbEnabled = true;
        public bool LegacyPcbEnabled
        {
            get
            {
                return legacyPcbEnabled;
            }
            set
            {
                if (legacyPcbEnabled != value)
                {
                    legacyPcbEnabled = value;
                    this.OnPropertyChanged("LegacyPcbEnabled");
                    this.CmdSelectPcb.RaiseCanExecuteChanged();
                }
            }
        }

        private bool legacySchematicEnabled = true;
        public bool LegacySchematicEnabled
        {
            get
            {
                return legacySchematicEnabled;
            }
            set
            {
                if (legacySchematicEnabled != value)
                {
                    legacySchematicEnabled = value;
                    this.OnPropertyChanged("LegacySchematicEnabled");
                    this.CmdSelectSchematic.RaiseCanExecuteChanged();
                }
            }
        }

        private RelayCommand cmdSelectPcba;
        private RelayCommand cmdSelectPcb;
        private RelayCommand cmdSelectSchematic;
        private RelayCommand cmdOk;
        private RelayCommand cmdCancel;


        #endregion

        #region Events

        /// <summary>
        /// Each select event passes the file currently held, so a handler can start from the
        /// existing path; it is expected to assign its choice back to the matching property.
        /// </summary>
        public event EventHandler<string> SelectPcba;
        public event EventHandler<string> SelectPcb;
        public event EventHandler<string> SelectSchematic;
        public event EventHandler<EventArgs> OKSelected;
        public event EventHandler<EventArgs> CancelSelected;

        private void OnSelectPcba()
        {
            EventHandler<string> handler = this.SelectPcba;
            if (handler != null)
            {
                handler(this, this.LegacyPcbaFile);
            }
        }

        private void OnSelectPcb()
        {
            EventHandler<string> handler = this.SelectPcb;
            if (handler != null)
            {
                handler(this, this.LegacyPcbFile);
            }
        }

        private void OnSelectSchematic()
        {
            EventHandler<string> handler = this.SelectSchematic;
            if (handler != null)
            {
                handler(this, this.LegacySchematicFile);
            }
        }

        private void OnOk()
        {
            EventHandler<EventArgs> handler = this.OKSelected;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void OnCancel()
        {
            EventHandler<EventArgs> handler = this.CancelSelected;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion

        #region Command Constructors

        /// <summary>
        /// Can-execute comes from LegacyPcbaEnabled; the three select commands follow the same
        /// pattern, each tied to its own enabled flag.
        /// </summary>
        public RelayCommand CmdSelectPcba
        {
            get
            {
                if(this.cmdSelectPcba ==null)
                {
                    this.cmdSelectPcba = new RelayCommand(() => this.OnSelectPcba(), () => this.IsPcbaEnabled());
                }
                return cmdSelectPcba;
            }
        }

        public RelayCommand CmdSelectPcb
        {
            get
            {
                if (this.cmdSelectPcb == null)
                {
                    this.cmdSelectPcb = new RelayCommand(() => this.OnSelectPcb(), () => this.IsPcbEnabled());
                }
                return cmdSelectPcb;
            }
        }

        public RelayCommand CmdSelectSchematic
        {
            get
            {
                if (this.cmdSelectSchematic == null)
                {
                    this.cmdSelectSchematic = new RelayCommand(() => this.OnSelectSchematic(), () => this.IsSchematicEnabled());
                }
                return cmdSelectSchematic;
            }
        }

        /// <summary>
        /// Executable only while SomethingHasChanged is true, so OK is unavailable right after
        /// loading until some file property is assigned.
        /// </summary>
        public RelayCommand CmdOk
        {
            get
            {
                if (this.cmdOk == null)
                {
                    this.cmdOk = new RelayCommand(() => this.OnOk(), () => this.OKEnabled());
                }
                return cmdOk;
            }
        }

        public RelayCommand CmdCancel
        {
            get
            {
                if (this.cmdCancel == null)
                {
                    this.cmdCancel = new RelayCommand(() => this.OnCancel());
                }
                return cmdCancel;
            }
        }

        #endregion


        /// <summary>
        /// Order matters: read the row, disable the select for each existing file, then clear the
        /// change flags that the property setters raised along the way.
        /// </summary>
        public VMAssociateLegacy(long dUid)
        {
            this.docUid = dUid;

            //Get the legacy files
            System.Data.DataTable dt = this.DBConnection.GetDataTable(string.Format("SELECT {0}, {1}, {2}, {3} FROM {4} WHERE {5} = {6}", this.opts.LegacyPcbaField, this.opts.LegacyPcbField, this.opts.LegacySchemaField, SharedCode.Localizer.IdField, SharedCode.Localizer.DocTable, SharedCode.Localizer.UidField, this.docUid));
            // When no row comes back the files stay empty, every select stays enabled and
            // ProjectId stays empty.
            if ((dt != null) && (dt.Rows.Count > 0))
            {
                // Columns are read by position in the SELECT order: 0 PCBA, 1 PCB, 2 schematic, 3
                // id. A database null gives DBNull, whose ToString is an empty string, so a null
                // column behaves like a missing file.
                DataRow dr = dt.Rows[0];
                this.LegacyPcbaFile = dr[0].ToString();
                this.LegacyPcbFile = dr[1].ToString();
                this.LegacySchematicFile = dr[2].ToString();
                this.ProjectId = dr[3].ToString();
            }

            // A file already on record cannot be chosen again here; only empty slots keep their
            // select command.
            if (this.LegacyPcbaFile != "")
            {
                this.LegacyPcbaEnabled = false;
            }
            if (this.LegacyPcbFile != "")
            {
                this.LegacyPcbEnabled = false;
            }
            if (this.LegacySchematicFile != "")
            {
                this.LegacySchematicEnabled = false;
            }

            // Must come after the assignments above, because each file setter set its flag to
            // true; without this reset, AssociateDocuments would rewrite the unchanged values.
            this.LegacyPcbaHasChanged = false;
            this.LegacyPcbHasChanged = false;
            this.LegacySchematicHasChanged = false;
            // Also disables CmdOk, since the setter raises CanExecuteChanged when the value goes
            // from true back to false.
            this.SomethingHasChanged = false;
        }

        #region Other Methods

        private bool OKEnabled()
        {
            return this.SomethingHasChanged;
        }

        /// <summary>
        /// Builds a map from column name to new path holding only entries whose flag is set and
        /// whose path is not null or empty. Example: only the PCB was picked, so the map has one
        /// entry, the PCB column name with the chosen path. A file cleared to "" is skipped, so
        /// clearing never reaches the database.
        /// </summary>
        public void AssociateDocuments()
        {
            Dictionary<string, string> DictOfValues = new Dictionary<string, string>();
            if ((this.LegacyPcbaHasChanged) && (!string.IsNullOrEmpty(this.LegacyPcbaFile)))
            {
                DictOfValues.Add(this.opts.LegacyPcbaField, this.LegacyPcbaFile);
            }
            if ((this.LegacyPcbHasChanged) && (!string.IsNullOrEmpty(this.LegacyPcbFile)))
            {
                DictOfValues.Add(this.opts.LegacyPcbField, this.LegacyPcbFile);
            }
            if ((this.LegacySchematicHasChanged) && (!string.IsNullOrEmpty(this.LegacySchematicFile)))
            {
                DictOfValues.Add(this.opts.LegacySchemaField, this.LegacySchematicFile);
            }

            // With an empty map no background run is started and bpMethod is left as it was.
            if (DictOfValues.Count > 0)
            {
                this.bpMethod = new AssociateDocuments_BackgroundMethod(this.docUid, DictOfValues);
                // Runs through the shared handler; this class subscribes to no completion, so the
                // caller follows the outcome through BPMethod or the handler.
                this.MyBackgroundProcessor.StartABackgroundProcess(this.BPMethod);
            }
        }
        #endregion

        private bool IsPcbaEnabled()
        {
            return this.LegacyPcbaEnabled;
        }

        private bool IsPcbEnabled()
        {
            return this.LegacyPcbEnabled;
        }

        private bool IsSchematicEnabled()
        {
            return this.LegacySchematicEnabled;
        }
    }
}
