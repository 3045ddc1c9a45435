/*
 * Adds an error when no schematic file for the project's schematic part number is found anywhere
 * under the project folder. CheckDir searches depth-first: it scans a folder's files for a
 * matching name and recurses into its subfolders only when none matches, stopping at the first
 * hit. The request is always passed on.
 */
using PCBA.Data.Interfaces;
using PCBA.Data.Localization;
using System.IO;
using System.Reflection;

namespace PCBA.Logic.Validation.Projects
{
    class SchematicFileHandler : Handler<ProjectValidationLogic>
    {
        AppLocalization Localizer => AppLocalization.Instance;

        public SchematicFileHandler() : base()
        { }

        public override void Handle(ProjectValidationLogic request)
        {
            if(request.Project is IHaveSchematicFiles)
            {
                IHaveSchematicFiles dcProject = request.Project as IHaveSchematicFiles;
                if(!SchematicFileExists(dcProject))
                {
                    request.AddError($"{Localizer.GetValue("MISSING SCHEMATIC FILE:")} {dcProject.SchematicFileExtension}");
                }
            }
            else
            {
                request.AddError($"{Localizer.GetValue("MISSING SCHEMATIC FILE - INAPPROPRIATE TYPE:")} {request.Project}");
            }
            base.Handle(request);
        }

        private bool SchematicFileExists(IHaveSchematicFiles request)
        {            
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().Name, request.ToString());
            bool mbRtn = false;
            if (Directory.Exists(request.ProjectFolder))
            {
                DirectoryInfo di = new DirectoryInfo(request.ProjectFolder);
                mbRtn = CheckDir(di, request);
            }
            else
            {
                Log.WriteError($"Unable to check for schematic file: folder missing: {request.ProjectFolder}", GetType().FullName, MethodBase.GetCurrentMethod().Name);
            }
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().Name, request.ToString(), mbRtn);
            return mbRtn;
        }

        /// <summary>
        /// A name matches when, ignoring case, it is the part number, then "_" or "-", then one or
        /// more digits, then the extension. With part number P100 and extension ".x", "p100_07.x"
        /// matches, while "P100_A1.x" and "P100_.x" do not.
        /// </summary>
        private bool CheckDir(DirectoryInfo dir, IHaveSchematicFiles request)
        {
            bool mbRtn = false;
            FileInfo[] infos = dir.GetFiles();
            foreach (FileInfo info in infos)
            {
                string upperFileName = info.Name.ToUpper();
                if(upperFileName.EndsWith(request.SchematicFileExtension.ToUpper()))
                {
                    if(upperFileName.StartsWith(request.SchematicPartNumber.ToUpper() + "_") ||
                        upperFileName.StartsWith(request.SchematicPartNumber.ToUpper() + "-"))
                    {
                        // Skipping the part number's length plus one drops the part number and its
                        // separator, leaving the digits and the extension.
                        string remainder = upperFileName.Substring(request.SchematicPartNumber.Length + 1);
                        // Requiring the rest to be longer than the extension rules out an empty
                        // digit part, as in "P100_.x".
                        if(remainder.Length > request.SchematicFileExtension.Length)
                        {
                            remainder = remainder.Substring(0, remainder.Length - request.SchematicFileExtension.Length);
                            if(remainder.Length > 0)
                            {
                                bool allGood = true;
                                // Each character must parse on its own as an int, so any non-digit
                                // character rejects the file.
                                for(int i = 0; i < remainder.Length; i++)
                                {
                                    if (!int.TryParse(remainder.Substring(i, 1), out _)) {
                                        allGood = false;
                                        break;
                                    }
                                }
                                if(allGood)
                                {
                                    mbRtn = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            if (!mbRtn)
            {
                // Subfolders are searched only after this folder's own files fail. An access error
                // here or in GetFiles is not caught and reaches the catch in PcbaProjectValidator.
                DirectoryInfo[] dis = dir.GetDirectories();
                foreach (DirectoryInfo di in dis)
                {
                    mbRtn = CheckDir(di, request);
                    if (mbRtn)
                    {
                        break;
                    }
                }
            }
            return mbRtn;
        }
    }
}
