/*
 * Adds an error when the project's PCBA file cannot be found in the project folder; the error
 * shows the PCBA file extension, not the file name. Problems are recorded, not thrown, so the next
 * handler always runs.
 */
using PCBA.Data.Interfaces;
using PCBA.Data.Localization;
using System.IO;
using System.Reflection;

namespace PCBA.Logic.Validation.Projects
{
    class PcbaFileHandler : Handler<ProjectValidationLogic>
    {
        AppLocalization Localizer => AppLocalization.Instance;

        public PcbaFileHandler() : base()
        { }

        public override void Handle(ProjectValidationLogic request)
        {
            if(request.Project is IHavePcbaNumber)
            {
                IHavePcbaNumber dcProject = request.Project as IHavePcbaNumber;
                if(!PcbaFileExists(dcProject))
                {
                    request.AddError($"{Localizer.GetValue("MISSING PCBA FILE:")} {dcProject.PcbaFileExtension}");
                }
            }
            else
            {
                // A project without a PCBA number is recorded as an error rather than skipped.
                request.AddError($"{Localizer.GetValue("MISSING PCBA FILE - INAPPROPRIATE TYPE:")} {request.Project}");
            }
            base.Handle(request);
        }

        private bool PcbaFileExists(IHavePcbaNumber request)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().Name, request.ToString());
            bool mbRtn = false;
            // A missing project folder counts as a missing file: it is logged and the method
            // returns false.
            if (Directory.Exists(request.ProjectFolder))
            {
                mbRtn = PCBA.Data.General.FileIsInFolder(new DirectoryInfo(request.ProjectFolder), request.PcbaFileName, true);
            }
            else
            {
                Log.WriteError($"Unable to check for PCBA file: folder missing: {request.ProjectFolder}", GetType().FullName, MethodBase.GetCurrentMethod().Name);
            }
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().Name, request.ToString(), mbRtn);
            return mbRtn;
        }
    }
}
