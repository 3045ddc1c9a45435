/*
 * Drives a dialog that registers a project folder in two background steps. Choosing a folder runs
 * CheckProject_BackgroundMethod; its completion fills the part numbers and the list of required
 * subfolders and records whether the project passed. CmdRegisterFolder is available only when that
 * check passed and StartingRevision is not blank, and RegisterTooltip gives the reason otherwise;
 * running it starts RegisterProject_BackgroundMethod with the checked project. One completion
 * handler, subscribed in the constructor, picks the follow-up by the finished method's type,
 * raises BackgroundProcessEnded first, and reports failures through ShowMessage.
 */
using PCBA.Data.BackgroundMethods;
using PCBA.Data.Dialogs;
using PCBA.Data.Localization;
using PCBA.Data.Logging;
using PCBA.Data.Options;
using PCBA.Data.PCBA;
using PCBA.Logic.NewProject;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace PCBA.ViewModel.NewProject
{
    public class NewProjectViewModel : INotifyPropertyChanged
    {
        private BackgroundMethodHandler bp;
        /// <summary>
        /// Set by the check completion when it returns a project, and handed to the register step.
        /// </summary>
        private PCBAProject Project;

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
            get
            {
                return AppLocalization.Instance;
            }
        }

        GlobalOptions opts
        {
            get
            {
                return GlobalOptions.Instance;
            }
        }

        #region Exposed Variables
        private string registerTooltip = "";
        public string RegisterTooltip
        {
            get
            {
                return registerTooltip;
            }
            set
            {
                registerTooltip = value;
                OnPropertyChanged("RegisterTooltip");
            }
        }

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
        /// Tooltip text shown while the project is not accepted: the select-a-project prompt at
        /// first, then the check's error, and null once a check passes.
        /// </summary>
        private string projectCheckMessage = "";
        private string projectFolder = "";
        public string ProjectFolder
        {
            get
            {
                return projectFolder;
            }
            set
            {
                projectFolder = value;
                OnPropertyChanged("ProjectFolder");
            }
        }

        private string pcbaNumber = "";
        public string PcbaNumber
        {
            get
            {
                return pcbaNumber;
            }
            set
            {
                pcbaNumber = value;
                OnPropertyChanged("PcbaNumber");
            }
        }

        private string pcbNumber = "";
        public string PcbNumber
        {
            get
            {
                return pcbNumber;
            }
            set
            {
                pcbNumber = value;
                OnPropertyChanged("PcbNumber");
            }
        }

        private string schematicNumber = "";
        public string SchematicNumber
        {
            get
            {
                return schematicNumber;
            }
            set
            {
                schematicNumber = value;
                OnPropertyChanged("SchematicNumber");
            }
        }

        private string requiredSubFolders = "";
        public string RequiredSubFolders
        {
            get
            {
                return requiredSubFolders;
            }
            set
            {
                requiredSubFolders = value;
                OnPropertyChanged("RequiredSubFolders");
            }
        }

        /// <summary>
        /// Every assignment re-evaluates RegisterOk, so typing a revision can enable or disable the
        /// register command.
        /// </summary>
        private string startingRevision = "";
        public string StartingRevision
        {
            get
            {
                return startingRevision;
            }
            set
            {
                startingRevision = value;
                OnPropertyChanged("StartingRevision");
                this.SetRegisterOk();
            }
        }

        /// <summary>
        /// Result of the most recent folder check, combined with StartingRevision in SetRegisterOk.
        /// </summary>
        private bool projectOk;
        private bool registerOk;
        /// <summary>
        /// Raises CanExecuteChanged on CmdRegisterFolder only when the value really changes.
        /// </summary>
        public bool RegisterOk
        {
            get
            {
                return registerOk;
            }
            set
            {
                if (registerOk != value)
                {
                    registerOk = value;
                    OnPropertyChanged("RegisterOk");
                    this.CmdRegisterFolder.RaiseCanExecuteChanged();
                }
            }
        }


        private RelayCommand cmdSelectFolder;
        private RelayCommand cmdCancel;
        private RelayCommand cmdRegisterFolder;

        public RelayCommand CmdSelectFolder
        {
            get
            {
                if (this.cmdSelectFolder == null)
                {
                    this.cmdSelectFolder = new RelayCommand(() => this.SelectFolder());
                }
                return cmdSelectFolder;
            }
        }

        public RelayCommand CmdCancel
        {
            get
            {
                if (this.cmdCancel == null)
                {
                    this.cmdCancel = new RelayCommand(() => this.CancelAll());
                }
                return cmdCancel;
            }
        }

        public RelayCommand CmdRegisterFolder
        {
            get
            {
                if (this.cmdRegisterFolder == null)
                {
                    this.cmdRegisterFolder = new RelayCommand(() => this.RegisterFolder(), () => this.OkToRegister());
                }
                return cmdRegisterFolder;
            }
        }
        #endregion


        public event EventHandler<EventArgs> BackgroundProcessEnded;
        private void OnBackgroundProcessEnded()
        {
            EventHandler<EventArgs> handler = this.BackgroundProcessEnded;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
        public event EventHandler<EventArgs> BackgroundProcessStarted;
        private void OnBackgroundProcessStarted()
        {
            EventHandler<EventArgs> handler = this.BackgroundProcessStarted;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public event EventHandler<EventShowStandardDialog> ShowMessage;
        private void OnShowMessage(EventShowStandardDialog e)
        {
            EventHandler<EventShowStandardDialog> handler = this.ShowMessage;
            if (handler != null)
            {
                handler(this, e);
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

        /// <summary>
        /// Subscribes to the completion event before any background run can start, so neither check
        /// nor register completion is missed.
        /// </summary>
        public NewProjectViewModel()
        {
            this.RegisterTooltip = this.Localizer.GetValue("PLEASE SELECT A PROJECT");
            this.projectCheckMessage = this.Localizer.GetValue("PLEASE SELECT A PROJECT");
            this.MyBackgroundProcessor.BackgroundWorker_Completed += MyBackgroundProcessor_BackgroundWorker_Completed;
        }

        #region Methods

        /// <summary>
        /// Opens the folder browser at a Register folder under the local cache, creating it if
        /// needed; if creation throws, the error is logged and the browser starts at C: instead.
        /// </summary>
        private void SelectFolder()
        {
            using (FolderBrowserDialog myFolder = new FolderBrowserDialog())
            {
                string subFolder = Path.Combine(opts.GetFullLocalCacheFolder(), "Register");
                if (!Directory.Exists(subFolder))
                {
                    try
                    {
                        Directory.CreateDirectory(subFolder);
                    }
                    catch (Exception ex)
                    {
                        AppLogger.Instance.Logger.WriteError(ex, "Unable to create folder: " + subFolder, this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name);
                        subFolder = "C:";
                    }
                }

                myFolder.SelectedPath = subFolder;
                if (myFolder.ShowDialog() == DialogResult.OK)
                {
                    string folder = myFolder.SelectedPath;
                    // A cancelled dialog or a blank path starts nothing; otherwise
                    // BackgroundProcessStarted is raised just before the check is queued.
                    if (!(string.IsNullOrEmpty(folder)) && !(string.IsNullOrWhiteSpace(folder)))
                    {
                        this.ProjectFolder = folder;
                        this.OnBackgroundProcessStarted();
                        this.MyBackgroundProcessor.StartABackgroundProcess(new CheckProject_BackgroundMethod(this.ProjectFolder));
                    }
                }
            }
        }

        /// <summary>
        /// Only reachable through CmdRegisterFolder, whose can-execute requires a passed check and
        /// a non-blank revision.
        /// </summary>
        private void RegisterFolder()
        {
            this.OnBackgroundProcessStarted();
            this.MyBackgroundProcessor.StartABackgroundProcess(new RegisterProject_BackgroundMethod(this.Project, this.StartingRevision));
        }

        private void CancelAll()
        {
            this.OnCancelClicked();
        }

        private bool OkToRegister()
        {
            return this.RegisterOk;
        }

        #endregion

        #region Background Methods

        /// <summary>
        /// BackgroundProcessEnded is raised for every completed method, including types handled by
        /// neither branch below.
        /// </summary>
        private void MyBackgroundProcessor_BackgroundWorker_Completed(object sender, BackgroundMethod e)
        {
            this.OnBackgroundProcessEnded();

            if (e is CheckProject_BackgroundMethod)
            {
                CheckProject_BackgroundMethod cp = (CheckProject_BackgroundMethod)e;
                this.BackgroundCompleted_CheckProject(cp);
                return;
            }
            else if (e is RegisterProject_BackgroundMethod)
            {
                RegisterProject_BackgroundMethod rp = (RegisterProject_BackgroundMethod)e;
                this.BackgroundCompleted_RegisterProject(rp);
            }
        }

        /// <summary>
        /// On success it raises CancelClicked, the same event the Cancel command raises; on failure
        /// it shows the method's error in a dialog with only an OK button.
        /// </summary>
        private void BackgroundCompleted_RegisterProject(RegisterProject_BackgroundMethod rp)
        {
            if (rp.AllOk)
            {
                this.OnCancelClicked();
                return;
            }
            
            //Display an error message...
            EventShowStandardDialog e = new EventShowStandardDialog()
            {
                Title = this.Localizer.GetValue("ERROR"),
                Message = rp.ErrorMessage,
                OnlyOkButton = true,
            };
            this.OnShowMessage(e);
        }


        /// <summary>
        /// The displayed numbers and subfolders are replaced only when the check returned a
        /// project; otherwise the previous values stay on screen.
        /// </summary>
        private void BackgroundCompleted_CheckProject(CheckProject_BackgroundMethod cp)
        {
            if (cp.Project != null)
            {
                this.Project = cp.Project;
                this.PcbaNumber = this.Project.PcbaNumber;
                this.PcbNumber = this.Project.PcbNumber;
                this.SchematicNumber = this.Project.SchematicPartNumber;

                //List required subfolders
                StringBuilder sb = new StringBuilder("");
                // Joins the required subfolders with "; ", e.g. Gerber and BOM become "Gerber;
                // BOM". The separator is left out while the text so far is empty, so leading empty
                // names add nothing.
                foreach (string s in this.Project.NecessaryFolders)
                {
                    if (sb.ToString() == "")
                    {
                        sb.Append(s);
                    }
                    else
                    {
                        sb.Append("; " + s);
                    }
                }
                this.RequiredSubFolders = sb.ToString();
            }

            // On success the message is cleared after SetRegisterOk, which on this path reads only
            // StartingRevision.
            if (cp.AllOk)
            {
                this.projectOk = true;
                this.SetRegisterOk();
                this.projectCheckMessage = null;
            }
            else
            {
                this.projectOk = false;
                // The error must be stored before SetRegisterOk, because that method copies
                // projectCheckMessage into the tooltip when the check failed.
                this.projectCheckMessage = cp.ErrorMessage;
                this.SetRegisterOk();

                //Display an error message...
                EventShowStandardDialog e = new EventShowStandardDialog()
                {
                    Title = this.Localizer.GetValue("ERROR"),
                    Message = cp.ErrorMessage,
                    OnlyOkButton = true,
                };
                this.OnShowMessage(e);
            }
        }

        /// <summary>
        /// Three outcomes: check passed with a blank revision gives disabled plus a revision
        /// prompt; check passed with a revision gives enabled and no tooltip; check not passed
        /// gives disabled with the check message as tooltip.
        /// </summary>
        private void SetRegisterOk()
        {
            if (this.projectOk == true)
            {
                if ((string.IsNullOrEmpty(this.StartingRevision)) || (string.IsNullOrWhiteSpace(this.StartingRevision)))
                {
                    this.RegisterOk = false;
                    this.RegisterTooltip = this.Localizer.GetValue("PLEASE ENTER A REVISION");
                    return;
                }

                this.RegisterOk = true;
                this.RegisterTooltip = null;
                return;
            }

            this.RegisterOk = false;
            this.RegisterTooltip = this.projectCheckMessage;
        }
        #endregion
    }
}
