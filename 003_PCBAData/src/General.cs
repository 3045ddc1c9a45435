/*
 * Provides file and folder helpers: stripping extensions, searching for and listing files
 * recursively without regard to case, matching names against the system-file wildcard patterns in
 * Constants, and building a fresh copy of a folder tree under the user's temp path.
 * CreateTempMirror clears and recreates the target folder, then hands off to the recursive
 * CopySubDir, which asks IsSystemFile whether to skip each file when system files are excluded.
 * Delete, create and copy failures are logged and turned into a false result. The small converters
 * turn text and bools into flags, and ReleaseObject drops COM references.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using GARVAREN.Common.Logging;
using PCBA.Data;
using PCBA.Data.Logging;

namespace PCBA.Data
{
    public static class General
    {
        #region properties
        private static ILogger Log
        {
            get { return AppLogger.Instance.Logger; }
        }
        #endregion properties

        #region methods

        /// <summary>
        /// Returns the name up to its last dot, so "report.v2.txt" gives "report.v2". It returns ""
        /// for null or blank input, a name ending in a dot, a name with no dot, or a name whose
        /// only dot comes first: ".config" gives "" because i is 0.
        /// </summary>
        public static string GetFileNameNoExt(string fileName)
        {
            string r = "";
            if (!String.IsNullOrEmpty(fileName)
                && !String.IsNullOrWhiteSpace(fileName)
                && !fileName.EndsWith("."))
            {
                int i = fileName.LastIndexOf(".");
                if (i > 0)
                {
                    r = fileName.Substring(0, i);
                }
            }
            return r;
        }

        /// <summary>
        /// Compares names without regard to case through ToUpper and checks this folder's own files
        /// before descending. The search is depth-first and stops at the first match.
        /// </summary>
        public static bool FileIsInFolder(DirectoryInfo dir, string fileName, bool checkSubDirectories)
        {
            bool r = false;
            foreach (FileInfo file in dir.GetFiles())
            {
                if (file.Name.ToUpper() == fileName.ToUpper())
                {
                    r = true;
                    break;
                }
            }
            if (!r)
            {
                if (checkSubDirectories)
                {
                    foreach (DirectoryInfo subDir in dir.GetDirectories())
                    {
                        r = FileIsInFolder(subDir, fileName, checkSubDirectories);
                        if (r)
                        {
                            break;
                        }
                    }
                }
            }
            return r;
        }

        /// <summary>
        /// Every entry is the uppercased full path. This folder's files come first, then, when
        /// recursion is asked for, each subfolder's list in turn.
        /// </summary>
        public static List<string> GetFiles(DirectoryInfo dir, bool checkSubDirectories)
        {
            List<string> files = new List<string>();
            foreach (FileInfo file in dir.GetFiles())
            {
                files.Add(file.FullName.ToUpper());
            }
            if (checkSubDirectories)
            {
                foreach (DirectoryInfo subDir in dir.GetDirectories())
                {
                    foreach (string subDirFile in GetFiles(subDir, checkSubDirectories))
                    {
                        files.Add(subDirFile);
                    }
                }
            }
            return files;
        }

        /// <summary>
        /// A pattern with a leading star is a suffix test and one with a trailing star is a prefix
        /// test, both with the stars removed; for example, "DATA.GZ" ends in ".GZ". A pattern with
        /// neither star is skipped, and all matching is done on uppercase text.
        /// </summary>
        public static bool IsSystemFile(string fileName)
        {
            Log.TraceStart("Data.General", MethodBase.GetCurrentMethod().Name, fileName);
            bool r = false;
            string fn = fileName.ToUpper();
            foreach (string filter in Constants.SystemFiles)
            {
                string val = filter.Replace("*", "");
                if (filter.StartsWith("*"))
                {
                    if (!fn.EndsWith(val))
                    {
                        continue;
                    }
                    r = true;
                    break;
                }
                if (!filter.EndsWith("*"))
                {
                    continue;
                }
                // For a prefix pattern, a path that exists is judged by its bare file name, so the
                // folders in front of it don't spoil the test; otherwise the whole string must
                // start with the prefix. File.Exists resolves a bare name against the current
                // directory.
                if (File.Exists(fn))
                {
                    if (!new FileInfo(fn).Name.ToUpper().StartsWith(val))
                    {
                        continue;
                    }
                    r = true;
                    break;
                }
                else if (fn.StartsWith(val))
                {
                    r = true;
                    break;
                }
            }
            Log.TraceEnd("Data.General", MethodBase.GetCurrentMethod().Name, r, fileName);
            return r;
        }

        /// <summary>
        /// The mirror path is the temp path plus the source folder's own name, so "D:\Jobs\P100"
        /// becomes the P100 folder under the temp path. mirrorFolder stays "" only when the source
        /// folder is missing.
        /// </summary>
        public static bool CreateTempMirror(string folderName, bool includeSystemFiles, out string mirrorFolder)
        {
            Log.TraceStart("Data.General", MethodBase.GetCurrentMethod().Name, folderName, includeSystemFiles);
            bool r = true;
            mirrorFolder = "";
            if (!Directory.Exists(folderName))
            {
                r = false;
                Log.WriteError("Folder does not exist: " + folderName, "Data.General", MethodBase.GetCurrentMethod().Name);
            }
            if (r)
            {
                DirectoryInfo diSource = new DirectoryInfo(folderName);
                string mirrorFolderName = diSource.Name;
                string localtempfolder = Path.GetTempPath();
                mirrorFolder = Path.Combine(localtempfolder, mirrorFolderName);
            }
            // Any earlier mirror is removed first so files from a previous run cannot linger. When
            // the source was missing, mirrorFolder is "" and this check is false.
            if (Directory.Exists(mirrorFolder))
            {
                try
                {
                    Directory.Delete(mirrorFolder, true);
                }
                catch (Exception ex)
                {
                    r = false;
                    Log.WriteError(ex, "Unable to delete mirror folder: " + mirrorFolder, "Data.General", MethodBase.GetCurrentMethod().Name);
                }
            }
            if (r)
            {
                try
                {
                    Directory.CreateDirectory(mirrorFolder);
                }
                catch (Exception ex)
                {
                    r = false;
                    Log.WriteError(ex, "Unable to create mirror folder: " + mirrorFolder, "Data.General", MethodBase.GetCurrentMethod().Name);
                }
            }
            // The copy runs only when the source exists and the mirror was cleared and created;
            // its result becomes the method's result.
            if (r)
            {
                r = CopySubDir(new DirectoryInfo(folderName), mirrorFolder, includeSystemFiles);
            }
            Log.TraceEnd("Data.General", MethodBase.GetCurrentMethod().Name, r, mirrorFolder, folderName, includeSystemFiles);
            return r;
        }

        /// <summary>
        /// Copies this folder's files with overwrite, then recreates each subfolder and recurses
        /// into it. Errors are logged and the loops carry on, so the result is false if any single
        /// file copy or folder creation failed anywhere below.
        /// </summary>
        public static bool CopySubDir(DirectoryInfo dir, string destinationFolderName, bool includeSystemFiles)
        {
            bool r = true;
            foreach (FileInfo file in dir.GetFiles())
            {
                bool do_copy = true;
                if (!includeSystemFiles)
                {
                    if (IsSystemFile(file.Name))
                    {
                        do_copy = false;
                    }
                }
                if (do_copy)
                {
                    string destinationFile = Path.Combine(destinationFolderName, file.Name);
                    try
                    {
                        File.Copy(file.FullName, destinationFile, true);
                    }
                    catch (Exception ex)
                    {
                        r = false;
                        Log.WriteError(ex, "Unable to copy file to folder: " + file.FullName + ": " + destinationFolderName, "Data.General", MethodBase.GetCurrentMethod().Name);
                    }
                }
            }
            foreach (DirectoryInfo subDir in dir.GetDirectories())
            {
                string destinationSubFolderName = Path.Combine(destinationFolderName, subDir.Name);
                bool dir_created = true;
                try
                {
                    Directory.CreateDirectory(destinationSubFolderName);
                }
                catch (Exception ex)
                {
                    dir_created = false;
                    r = false;
                    Log.WriteError(ex, "Unable to create folder: " + destinationSubFolderName, "Data.General", MethodBase.GetCurrentMethod().Name);
                }
                // A subfolder that could not be created is skipped along with its whole contents.
                // The &= keeps any earlier failure false.
                if (dir_created)
                {
                    r &= CopySubDir(subDir, destinationSubFolderName, includeSystemFiles);
                }
            }
            return r;
        }

        /// <summary>
        /// Matching ignores case: "1", "true", "t", "yes" and "y" give true. Anything else,
        /// including null, blank or "0", gives false.
        /// </summary>
        public static bool ConvertToBool(string val)
        {
            bool r = false;
            if (!string.IsNullOrEmpty(val) && !string.IsNullOrWhiteSpace(val))
            {
                string s_val = val.ToUpper();
                if (s_val == "1" || s_val == "TRUE" || s_val == "T" || s_val == "YES" || s_val == "Y")
                {
                    r = true;
                }
            }
            return r;
        }

        public static int ConverToInt(bool val)
        {
            int r = 0;
            if (val)
            {
                r = 1;
            }
            return r;
        }

        /// <summary>
        /// Drops one reference on a COM runtime-callable wrapper. Null is ignored, and any
        /// exception, such as the one for a non-COM object, is swallowed.
        /// </summary>
        public static void ReleaseObject(object obj)
        {
            if(obj != null)
            {
                try
                {
                    Marshal.ReleaseComObject(obj);
                }
                catch(Exception)
                {

                }
            }
        }
        #endregion methods
    }
}
