/*
 * Adds an error when the project's PCB file cannot be found in the project folder; the error shows
 * the PCB extension, not the file name. Problems are recorded, not thrown, so the next handler
 * always runs.
 */
using PCBA.Data.Interfaces;
using PCBA.Data.Localization;
using System.IO;
using System.Reflection;

namespace PCBA.Logic.Validation.Projects
{
    class PcbFileHandler : Handler<ProjectValidationLogic>
    {
        AppLocalization Localizer => AppLocalization.Instance;

        public PcbFileHandler() : base()
        { }

        public override void Handle(ProjectValidationLogic request)
        {
            if(request.Project is IHavePcbNumber)
            {
                IHavePcbNumber dcProject = request.Project as IHavePcbNumber;
                if(!PcbFileExists(dcProject))
                {
                    request.AddError($"{Localizer.GetValue("MISSING PCB FILE:")} {dcProject.PcbExt}");
                }
            }
            else
            {
                // A project without a PCB number is recorded as an error rather than skipped.
                request.AddError($"{Localizer.GetValue("MISSING PCB FILE - INAPPROPRIATE TYPE:")} {request.Project}");
            }
            base.Handle(request);
        }

        private bool PcbFileExists(IHavePcbNumber request)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().Name, request.ToString());
            bool mbRtn = false;
            // A missing project folder counts as a missing file: it is logged and the method
            // returns false.
            if (Directory.Exists(request.ProjectFolder))
            {
                mbRtn = PCBA.Data.General.FileIsInFolder(new DirectoryInfo(request.ProjectFolder), request.PcbFileName, true);
            }
            else
            {
                Log.WriteError($"Unable to check for PCB file: folder missing: {request.ProjectFolder}", GetType().FullName, MethodBase.GetCurrentMethod().Name);
            }
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().Name, request.ToString(), mbRtn);
            return mbRtn;
        }
    }
}
