/*
 * Adds an error listing the required subfolders that are missing from a project folder.
 * AllNecessaryFoldersExist compares the names the project requires with the names of the folder's
 * direct subfolders, ignoring case, and hands back the missing ones. Handle joins them with commas
 * into a single error and always passes the request on.
 */
using PCBA.Data.Interfaces;
using PCBA.Data.Localization;
using PCBA.Data.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace PCBA.Logic.Validation.Projects
{
    class NecessaryFoldersHandler : Handler<ProjectValidationLogic>
    {
        AppLocalization Localizer => AppLocalization.Instance;

        public NecessaryFoldersHandler() : base()
        { 
            Log = AppLogger.Instance.Logger;
        }

        public override void Handle(ProjectValidationLogic request)
        {
            if(request.Project is IHaveNecessaryFolders)
            {
                IHaveNecessaryFolders folderObj = request.Project as IHaveNecessaryFolders;
                // For required folders Src and Docs with only a "src" subfolder present,
                // missingFolders is ["DOCS"] and the error ends with "DOCS"; names are reported in
                // upper case.
                if(!AllNecessaryFoldersExist(folderObj, out List<string> missingFolders))
                {
                    StringBuilder sb = new StringBuilder("");
                    foreach (string folder in missingFolders)
                    {
                        if(sb.ToString() == "")
                        {
                            sb.Append(folder);
                        }
                        else
                        {
                            sb.Append($", {folder}");
                        }
                    }
                    request.AddError($"{Localizer.GetValue("ONE OR MORE MISSING NECESSARY FOLDERS:")} {sb.ToString()}");
                }
            }
            else
            {
                request.AddError($"{Localizer.GetValue("MISSING FOLDERS CHECK: INAPPROPRIATE TYPE:")} {request.Project}");
            }
            base.Handle(request);
        }

        /// <summary>
        /// Returns false with an empty list when the project folder is missing or its subfolders
        /// cannot be read, so the error then names no folder.
        /// </summary>
        public bool AllNecessaryFoldersExist(IHaveNecessaryFolders folderObj, out List<string> missingFolders)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().Name, folderObj.ToString());
            bool mbRtn = true;
            missingFolders = new List<string>();
            if (Directory.Exists(folderObj.ProjectFolder))
            {
                // Keys are upper-cased names, so requirements that differ only in case, such as
                // Docs and DOCS, collapse into one entry. Every entry starts as not found.
                Dictionary<string, bool> folderStatus = new Dictionary<string, bool>();
                foreach (string folder in folderObj.NecessaryFolders)
                {
                    if (!folderStatus.ContainsKey(folder.ToUpper()))
                    {
                        folderStatus.Add(folder.ToUpper(), false);
                    }
                }
                try
                {
                    DirectoryInfo di = new DirectoryInfo(folderObj.ProjectFolder);
                    // Only direct subfolders are examined; a required folder nested deeper is not
                    // found.
                    foreach (DirectoryInfo subDir in di.GetDirectories())
                    {
                        if(folderStatus.ContainsKey(subDir.Name.ToUpper()))
                        {
                            folderStatus[subDir.Name.ToUpper()] = true;
                        }
                    }
                }
                catch(Exception e)
                {
                    mbRtn = false;
                    Log.WriteError(e, $"Unable to access folder: {folderObj.ProjectFolder}", GetType().FullName, MethodBase.GetCurrentMethod().Name);
                }
                if (mbRtn)
                {
                    // Every entry still false after the scan is reported as missing.
                    foreach (KeyValuePair<string, bool> folderPair in folderStatus)
                    {
                        if (!folderPair.Value)
                        {
                            missingFolders.Add(folderPair.Key);
                            Log.WriteDebug($"Folder missing: {folderPair.Key}", GetType().FullName, MethodBase.GetCurrentMethod().Name);
                            mbRtn = false;
                        }
                    }
                }
            }
            else
            {
                mbRtn = false;
                Log.WriteError($"Folder does not exist: {folderObj.ProjectFolder}", GetType().FullName, MethodBase.GetCurrentMethod().Name);
            }
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().Name, folderObj.ToString(), mbRtn.ToString());
            return mbRtn;
        }
    }
}
