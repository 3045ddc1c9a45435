/*
 * Checks, on a background worker, that a chosen folder holds a valid project before it is
 * registered. DoWork resets its results, rejects an empty or missing folder, loads a PCBAProject
 * from the folder and runs the project validator on it. The outcome is left in AllOk, ErrorMessage
 * and Project for the caller to read after the run. GetInitialValues sets up the progress display
 * that DoWork advances through its three main steps.
 */
using PCBA.Data.BackgroundMethods;
using PCBA.Data.Localization;
using PCBA.Data.PCBA;
using PCBA.Logic.Validation.Projects;
using System;
using System.IO;

namespace PCBA.Logic.NewProject
{
    public class CheckProject_BackgroundMethod: BackgroundMethod
    {
        #region Properties

        private AppLocalization Localizer
        {
            get { return AppLocalization.Instance; }
        }

        /// <summary>
        /// Set only by DoWork. It holds the loaded project even when validation fails, and it is
        /// null when the folder is empty or missing.
        /// </summary>
        public PCBAProject Project { get; private set; }

        #endregion

        #region Variables

        private string projectFolder;

        #endregion

        #region Constructors
        public CheckProject_BackgroundMethod(string prjFolder)
        {
            this.projectFolder = prjFolder;
        }
        #endregion

        #region Private methods

        #endregion

        #region Public methods

        #endregion


        #region Overriden methods

        #region DoWork method
        /// <summary>
        /// Worker method
        /// </summary>
        /// <param name="backgroundProcessing">BackgroundProcessing associated to this method</param>
        public override void DoWork(BackgroundProcessing backgroundProcessing)
        {
            // Results are reset first so a reused instance does not report the outcome of an
            // earlier run.
            AllOk = true;
            Project = null;
            ErrorMessage = "";

            // backgroundProcessing may be null, so every progress update is guarded and the check
            // can also run without a progress display.
            if(backgroundProcessing != null)
                backgroundProcessing.UpdateMainProgressBar(1);

            if(!string.IsNullOrEmpty(projectFolder) && !string.IsNullOrWhiteSpace(projectFolder))
            {
                if(Directory.Exists(projectFolder))
                {
                    if(backgroundProcessing != null)
                        backgroundProcessing.UpdateMainProgressBar(2);

                    Project = new PCBAProject(projectFolder);

                    if (backgroundProcessing != null)
                        backgroundProcessing.UpdateMainProgressBar(3);

                    string eMsg = "";

                    // The validator's message is shown only when validation fails, after a
                    // localized heading and a blank line.
                    AllOk = PcbaProjectValidator.Instance.ValidationOk(Project, out eMsg);
                    if(!AllOk)
                    {
                        ErrorMessage = Localizer.GetValue("UNABLE TO REGISTER PROJECT:") + Environment.NewLine +
                            Environment.NewLine + eMsg;
                        
                        return;
                    }
                }
                else
                { AllOk = false; ErrorMessage = Localizer.GetValue("PLEASE SELECT AN EXISTING FOLDER"); return; }
            }
            else
            { AllOk = false;  ErrorMessage = Localizer.GetValue("PLEASE SELECT A FOLDER"); return; }
        }
        #endregion

        #region GetInitialValues method
        /// <summary>
        /// Function that returns the different values needed for the progress bar
        /// </summary>
        /// <returns></returns>
        public override BackgroundValues GetInitialValues()
        {
            // totalMain = 3 matches the three UpdateMainProgressBar calls in DoWork.
            BackgroundValues values = new BackgroundValues()
            {
                title = Localizer.GetValue("CHECKING PROJECT"),
                msg = Localizer.GetValue("PLEASE WAIT..."),
                totalMain = 3,
                labelMain = "",
                totalSecondary = -2,
                labelSecondary = ""
            };

            return values;
        }
        #endregion
        #endregion
    }
}
