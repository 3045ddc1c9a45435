/*
 * Opens project documents from the local file system and manages a local cache folder used for
 * viewing copies and checked-out copies. OpenProject uses the document's record to choose what to
 * open: the shared folder, the checked-out copy in the cache, or a fresh viewing copy made by
 * CopyToLocalViewingFolder. CopyToLocalViewingFolder rebuilds a cache subfolder from the
 * document's folder, either by copying the folder tree or by unpacking the document's file.
 * CleanUpLocalCache empties the whole cache through the recursive ClearDirectory. Failures are
 * logged, and the bool results report success.
 */
using PCBA.Data.Localization;
using System;
using System.Collections.Generic;
using SharedCode;
using System.IO;
using PCBA.Data.Database;
using PCBA.Data.Options;
using PCBA.Data.Logging;
using GARVAREN.Common.Logging;
using System.Diagnostics;
using System.Reflection;

namespace PCBA.Logic.Utility
{
    public static class General
    {
        private static GlobalOptions opts
        {
            get { return GlobalOptions.Instance; }
        }

        private static ILogger Log
        {
            get { return AppLogger.Instance.Logger; }
        }

        private static IDatabaseConnection DBConnection
        {
            get { return PCBA.Data.Database.DBConnection.Instance.Database; }
        }

        public static void OpenProject(long docUid)
        {
            Log.TraceStart("Logic.Utility.General", MethodBase.GetCurrentMethod().Name, docUid);

            // The document's folder must exist for anything to open; otherwise only an error is
            // logged.
            string dir = Database.DBConnection.GetDocumentValue(docUid, Localizer.FileDirectoryField);
            if(Directory.Exists(dir))
            {
                // A document checked out to the current user is opened where it is being edited.
                // Any other user gets a disposable copy in the cache's "Viewing" subfolder.
                if(Database.IsRecordCheckedOutToMe(docUid))
                {
                    if(opts.LocalCheckoutMode)
                    {
                        // In local checkout mode, the working copy lives in the cache under
                        // "CheckedOut", in a folder named by the document's id field. This is the
                        // same path LifeCycle builds for check-in and check-out.
                        string dbid = DBConnection.GetDocumentValue(docUid, Localizer.IdField);
                        string nfolder = Path.Combine(opts.GetFullLocalCacheFolder(), "CheckedOut", dbid);
                        if(Directory.Exists(nfolder))
                        {
                            Process.Start(nfolder);
                        }
                        else
                        {
                            Log.WriteError("Checked out folder does not exist: " + nfolder, "Logic.Utility.General", MethodBase.GetCurrentMethod().Name);
                        }
                    }
                    else
                    {
                        Process.Start(dir);
                    }
                }
                else
                {
                    string nfolder = "";
                    if(Utility.General.CopyToLocalViewingFolder(docUid, dir, "Viewing", out nfolder))
                    {
                        Process.Start(nfolder);
                    }
                }
            }
            else
            {
                Log.WriteError("Folder does not exist: " + dir, 
                    "Logic.Utility.General", MethodBase.GetCurrentMethod().Name);
            }

            Log.TraceEnd("Logic.Utility.General", MethodBase.GetCurrentMethod().Name, docUid);
        }

        /// <summary>
        /// Empties the cache folder but keeps the folder itself, and a missing cache counts as
        /// success. Returns false if any file or subfolder could not be removed.
        /// </summary>
        public static bool CleanUpLocalCache()
        {
            Log.TraceStart("Logic.Utility.General", MethodBase.GetCurrentMethod().Name);

            bool ok = true;
            string folder = opts.GetFullLocalCacheFolder();
            if(Directory.Exists(folder))
            {
                ok = ClearDirectory(new DirectoryInfo(folder));
            }

            Log.TraceEnd("Logic.Utility.General", MethodBase.GetCurrentMethod().Name, ok.ToString());

            return ok;
        }

        private static bool ClearDirectory(DirectoryInfo dir)
        {
            Log.TraceStart("Logic.Utility.General", MethodBase.GetCurrentMethod().Name, dir.FullName);

            bool ok = true;
            if(dir.Exists)
            {
                List<FileInfo> files = new List<FileInfo>();
                foreach(FileInfo file in dir.GetFiles())
                {
                    files.Add(file);
                }
                // A file that cannot be deleted is logged and turns the result false, but the loop
                // goes on with the remaining files.
                foreach(FileInfo file in files)
                {
                    try
                    {
                        file.Delete();
                    }
                    catch(Exception e)
                    {
                        ok = false;
                        Log.WriteError(e, "Unable to delete file: " + file.FullName, "Logic.Utility.General", MethodBase.GetCurrentMethod().Name);
                    }
                }

                foreach(DirectoryInfo subDir in dir.GetDirectories())
                {
                    // Each subfolder is cleared first and deleted only if that fully succeeded.
                    // The recursive call is made before the && is evaluated, so every subfolder is
                    // visited even after a failure. For example, if subfolder A fails and B
                    // clears, B is still deleted and the result is false.
                    bool cleared = ClearDirectory(subDir);
                    ok = ok && cleared;
                    if(cleared)
                    {
                        try
                        {
                            subDir.Delete(true);
                        }
                        catch(Exception e)
                        {
                            ok = false;
                            Log.WriteError(e, "Unable to delete directory: " + subDir.FullName, "Logic.Utility.General", MethodBase.GetCurrentMethod().Name);
                        }
                    }
                }
            }
            else
            {
                // A missing directory counts as failure here, unlike in CleanUpLocalCache.
                ok = false;
                Log.WriteError("Directory does not exist: " + dir.FullName, "Logic.Utility.General", MethodBase.GetCurrentMethod().Name);
            }

            Log.TraceEnd("Logic.Utility.General", MethodBase.GetCurrentMethod().Name, ok.ToString());

            return ok;
        }

        /// <summary>
        /// Builds the copy at the cache path, then subFolder, then the last name of folder; for
        /// example, folder "...\1234" with subFolder "Viewing" gives "&lt;cache&gt;\Viewing\1234",
        /// returned in localFolder. Lookups elsewhere build the "CheckedOut" path from the
        /// document's id field, so they find this copy only when the source folder's name equals
        /// that id. Returns false if folder is missing or any step fails.
        /// </summary>
        public static bool CopyToLocalViewingFolder(long docUid, string folder, string subFolder, out string localFolder)
        {
            Log.TraceStart("Logic.Utility.General", MethodBase.GetCurrentMethod().Name, docUid, folder);

            bool ok = true;
            localFolder = "";

            if(Directory.Exists(folder))
            {
                DirectoryInfo dInfo = new DirectoryInfo(folder);
                string dirName = dInfo.Name;
                string baseFolder = Path.Combine(opts.GetFullLocalCacheFolder(), subFolder);
                localFolder = Path.Combine(baseFolder, dirName);
                // Any earlier copy is deleted and the folder recreated, so the result holds only
                // current content. If the delete fails, nothing is copied.
                if(Directory.Exists(localFolder))
                {
                    try
                    {
                        Directory.Delete(localFolder, true);
                    }
                    catch(Exception e)
                    { 
                        ok = false; 
                        Log.WriteError(e, "Unable to delete folder: " + localFolder, 
                            "Logic.Utility.General", MethodBase.GetCurrentMethod().Name);
                    }
                }

                if(ok)
                {
                    try
                    {
                        Directory.CreateDirectory(localFolder);
                    }
                    catch (Exception e)
                    {
                        ok = false;
                        Log.WriteError(e, "Unable to create folder: " + localFolder,
                            "Logic.Utility.General", MethodBase.GetCurrentMethod().Name);
                    }
                }

                if(ok)
                {
                    string state = Database.DBConnection.GetDocumentValue(docUid, Localizer.StateField);
                    string fname = Database.DBConnection.GetDocumentValue(docUid, Localizer.FileNameField);
                    // Outside local checkout mode, a document in the checked-out state has its
                    // folder tree copied as it stands, and the copied document file is then
                    // removed, leaving the other files. In every other case, including every case
                    // in local checkout mode, the document file is unpacked from the folder into
                    // the copy.
                    if(!opts.LocalCheckoutMode && 
                        state.ToUpper() == Localizer.CheckedOutString.ToUpper())
                    {
                        PCBA.Data.General.CopySubDir(dInfo, localFolder, false);
                        string newPath = Path.Combine(localFolder, fname);
                        if(File.Exists(newPath))
                        {
                            try
                            {
                                File.Delete(newPath);
                            }
                            catch(Exception e)
                            {
                                // A failure to remove that file is only logged and does not change
                                // the result.
                                Log.WriteError(e, "Unable to delete file: " + newPath, 
                                    "Logic.Utility.General", MethodBase.GetCurrentMethod().Name);
                            }
                        }
                    }
                    else
                    {
                        string eMsg = "";
                        string filePath = Path.Combine(folder, fname);
                        ok = Utility.Files.UnzipFile(filePath, localFolder, true, out eMsg);
                    }
                }
            }
            else
            { ok = false; Log.WriteError("Folder doesn't exist: " + folder, "Logic.Utility.General", MethodBase.GetCurrentMethod().Name); }

            Log.TraceEnd("Logic.Utility.General", MethodBase.GetCurrentMethod().Name, ok, localFolder, docUid, folder);

            return ok;
        }
    }
}
