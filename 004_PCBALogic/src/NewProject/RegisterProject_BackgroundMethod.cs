/*
 * Registers a new project with the document database on a background worker. The work is a chain
 * of steps that each run only while AllOk is still true: zip the project folder, register the zip
 * file, check it out and unpack it, set its revision, then write the part-number fields. The first
 * failing step leaves its message in ErrorMessage and every later step is skipped, while the
 * progress bar still advances through all five stages. The PDM shell's requery is held off for the
 * whole chain and requested once at the end, and on success the project folder is opened.
 */
using GARVAREN.Common.Logging;
using PCBA.Data.BackgroundMethods;
using PCBA.Data.Localization;
using PCBA.Data.Logging;
using PCBA.Data.Options;
using PCBA.Data.PCBA;
using PCBA.Logic.Utility;
using SharedCode;
using System;
using System.Collections.Generic;
using System.IO;

namespace PCBA.Logic.NewProject
{
    public class RegisterProject_BackgroundMethod: BackgroundMethod
    {
        #region Properties

        private ILogger Log
        {
            get { return AppLogger.Instance.Logger; }
        }

        private AppLocalization Localizer
        {
            get { return AppLocalization.Instance; }
        }

        private GlobalOptions opts
        {
            get { return GlobalOptions.Instance; }
        }

        private PCBAProject Project { get; set; }

        private string Revision { get; set; }
        #endregion

        #region Variables

        #endregion

        #region Constructors

        /// <summary>
        /// Both values come from the caller. Revision is applied only after the file is registered
        /// and checked out.
        /// </summary>
        public RegisterProject_BackgroundMethod(PCBAProject project, string revision)
        {
            Project = project;
            Revision = revision;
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
            Log.TraceStart(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, Project.PcbaNumber);

            // The shell receives "NoRequery" with "1" here and with "0" after the steps, followed
            // by an explicit "Requery". These final calls run whether or not any step failed.
            MyMwPdmApi.CallCommandShell("NoRequery", new string[] { "1" });

            if(backgroundProcessing != null)
            {
                backgroundProcessing.UpdateMainProgressBar(1, Localizer.GetValue("CREATING ZIP FILE"));
            }
            // The target folder is created if needed before the zip step. A failure is logged and
            // turns AllOk false, which skips every later step.
            if(!Directory.Exists(Project.FolderName))
            {
                try
                {
                    Directory.CreateDirectory(Project.FolderName);
                }
                catch(Exception e)
                {
                    Log.WriteError(e, "Unable to create folder: " + Project.FolderName, this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name);

                    ErrorMessage = Localizer.GetValue("FOLDER DOES NOT EXIST:") + " "+ Project.FolderName;
                    AllOk = false;
                }
            }

            if(AllOk)
            {
                string eMsg = "";
                // Zips Project.ProjectFolder into Project.FullFileName. On failure, the helper's
                // message becomes ErrorMessage.
                AllOk = Files.CreateZipFile(Project.ProjectFolder, Project.FullFileName, true, false, out eMsg);
                if (!AllOk)
                    ErrorMessage = eMsg;
            }

            if(backgroundProcessing != null)
            {
                backgroundProcessing.UpdateMainProgressBar(2, Localizer.GetValue("REGISTERING FILE"));
            }
            if(AllOk)
            {
                // From here on, ProjectFolder points at FolderName, so the folder opened at the
                // end is FolderName rather than the source folder that was zipped.
                Project.ProjectFolder = Project.FolderName;
                long docUid;
                string eMsg;
                // Registration yields the document id that is stored in Project.UniqueId. Every
                // later step (check-out, unzip, revision, field update) uses that id to address
                // the record, so those steps must stay after this one.
                AllOk = Database.RegisterFile(Project.FullFileName, out docUid, out eMsg);
                if(AllOk)
                {
                    Project.UniqueId = docUid;
                }
                else
                    ErrorMessage = eMsg;
            }

            if(backgroundProcessing != null)
            {
                backgroundProcessing.UpdateMainProgressBar(3, Localizer.GetValue("CHECKING OUT FILE"));
            }
            if(AllOk)
            {
                string eMsg;
                // Check-out comes before unzipping, and unzipping runs only if check-out
                // succeeded.
                AllOk = LifeCycle.CheckOutDocument(Project.UniqueId, out eMsg);
                if(!AllOk)
                {
                    ErrorMessage = eMsg;
                }
                else
                {
                    AllOk = Files.UnzipFile(Project.UniqueId, false, out eMsg);
                    if(!AllOk)
                    {
                        ErrorMessage = eMsg;
                    }
                }
            }

            if(backgroundProcessing != null)
            {
                backgroundProcessing.UpdateMainProgressBar(4, Localizer.GetValue("UPDATING REVISION"));
            }
            if(AllOk)
            {
                string eMsg;
                AllOk = Database.UpdateRevisionLevel(Project.UniqueId, Revision, out eMsg);
                if(!AllOk)
                {
                    ErrorMessage = eMsg;
                }
            }

            if(backgroundProcessing != null)
            {
                backgroundProcessing.UpdateMainProgressBar(5, Localizer.GetValue("UPDATING RECORD"));
            }
            if(AllOk)
            {
                // The three field names come from global options and must differ, since
                // Dictionary.Add throws on a duplicate key.
                Dictionary<string, string> fieldValues = new Dictionary<string, string>();
                fieldValues.Add(opts.PcbaField, Project.PcbaNumber);
                fieldValues.Add(opts.PcbField, Project.PcbNumber);
                fieldValues.Add(opts.SchemaField, Project.SchematicPartNumber);

                string eMsg;
                AllOk = Database.UpdateFieldValues(Project.UniqueId, fieldValues, out eMsg);
                if(!AllOk)
                {
                    ErrorMessage = eMsg;
                }
            }

            MyMwPdmApi.CallCommandShell("NoRequery", new string[] { "0" });

            MyMwPdmApi.CallCommandShell("Requery", new string[] { });

            if(AllOk)
            {
                // Process.Start on a folder path hands it to the shell, which opens it in a file
                // window.
                System.Diagnostics.Process.Start(Project.ProjectFolder);
            }

            Log.TraceEnd(this.GetType().FullName, System.Reflection.MethodBase.GetCurrentMethod().Name, Project.PcbaNumber);
        }
        #endregion

        #region GetInitialValues method
        /// <summary>
        /// Function that returns the different values needed for the progress bar
        /// </summary>
        /// <returns></returns>
        public override BackgroundValues GetInitialValues()
        {
            // totalMain = 5 matches the five stages reported by DoWork.
            BackgroundValues values = new BackgroundValues()
            {
                title = Localizer.GetValue("REGISTERING PROJECT"),
                msg = Localizer.GetValue("PLEASE WAIT..."),
                totalMain = 5,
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
