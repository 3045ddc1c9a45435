/*
 * Gathers diagnostic material for a support request and opens a pre-filled email with it attached.
 * CreateEmail drives the flow. CreateTextFile makes a timestamped folder in the temp path and
 * writes an environment report into it using GetFullText. Log files found by GetPcbaLogs and
 * GetDbWorksLogs are copied into that folder, the folder is zipped into the temp path, and the zip
 * is passed to MSOutlook.GenerateEmail. Copy and zip failures are logged rather than thrown, so an
 * email is produced even when parts of the bundle are missing.
 */
using SharedCode;
using System;
using System.Collections.Generic;
using System.IO;
using PCBA.Data.Interfaces;
using PCBA.Data.Logging;
using PCBA.Logic.Office;
using System.IO.Compression;
using System.Text;

namespace PCBA.Logic.About
{
    public static class AboutDialog
    {
        /// <summary>
        /// Passed as the class label to every trace and error call in this class.
        /// </summary>
        private const string NAMESPACE = "PCBA.Logic.About.AboutDialog";

        /// <summary>
        /// Looked up on each access, so the class holds no logger of its own.
        /// </summary>
        private static GARVAREN.Common.Logging.ILogger Log
        {
            get
            {
                return AppLogger.Instance.Logger;
            }
        }

        /// <summary>
        /// CreateTextFile must run first, because it creates the folder through its out parameter
        /// and every later copy and the zip depend on it. Both log lists are gathered before any
        /// copying starts. If the folder itself cannot be created, the exception propagates and no
        /// email is generated.
        /// </summary>
        public static void CreateEmail(IAboutInfo environment)
        {
            const string METHOD = "CreateEmail";
            Log.TraceStart(NAMESPACE, METHOD);

            string folder;
            CreateTextFile(environment, out folder);

            List<string> pcbaLogs = GetPcbaLogs();
            List<string> dbLogs = GetDbWorksLogs();

            // Files from different source folders that share a name overwrite each other here,
            // because overwrite is true; the last one copied is the one that gets zipped.
            foreach (string src in pcbaLogs)
            {
                string f = Path.GetFileName(src);
                string dst = Path.Combine(folder, f);

                try
                {
                    File.Copy(src, dst, true);
                }
                catch (Exception ex)
                {
                    // A failed copy is logged and skipped, so the remaining files are still
                    // collected.
                    Log.WriteError(ex, "Unable to copy file " + src + " to " + dst, NAMESPACE, METHOD);
                }
            }

            // Same copy-and-log pattern for the logs found directly in the temp folder.
            foreach (string src in dbLogs)
            {
                string f = Path.GetFileName(src);
                string dst = Path.Combine(folder, f);

                try
                {
                    File.Copy(src, dst, true);
                }
                catch (Exception ex)
                {
                    Log.WriteError(ex, "Unable to copy file " + src + " to " + dst, NAMESPACE, METHOD);
                }
            }

            //create zip file
            string zipFile = Path.Combine(Path.GetTempPath(), "About MWElectrical_" + General_Library.GetDateAndTimeString() + ".zip");
            // The zip is written to the temp path rather than inside the folder being zipped. If
            // CreateFromDirectory throws, for example when the target already exists, the error is
            // only logged.
            try
            {
                ZipFile.CreateFromDirectory(folder, zipFile);
            }
            catch (Exception ex)
            {
                Log.WriteError(ex, "Unable to create zip file: " + zipFile, NAMESPACE, METHOD);
            }

            //attachments
            var attachments = new List<string>();
            // The attachment list is left empty when no zip exists, so the email is still created,
            // just without an attachment.
            if (File.Exists(zipFile))
            {
                attachments.Add(zipFile);
            }

            //create message body
            string message = "Hello," + Environment.NewLine + Environment.NewLine +
                             "I'd like to report the following behavior with MWElectrical:";

            //create the email
            MSOutlook.GenerateEmail("support@helpdesk.example", "", "MWElectrical", message, attachments);

            Log.TraceEnd(NAMESPACE, METHOD);
        }

        /// <summary>
        /// Returns files exactly one level below the folder named by the time-string prefix. Files
        /// sitting directly in that folder, or nested deeper, are not collected. If the folder does
        /// not exist, the list is empty.
        /// </summary>
        private static List<string> GetPcbaLogs()
        {
            const string METHOD = "GetPcbaLogs";
            Log.TraceStart(NAMESPACE, METHOD);

            var files = new List<string>();
            // Only the first eight characters of the date-and-time string are used, so every run
            // that yields the same prefix looks in the same folder.
            string dateAppend = General_Library.GetDateAndTimeString().Substring(0, 8);

            string folder = Path.Combine(Path.GetTempPath(), "MechWorks_PDM", "MWElectrical", dateAppend);
            var d = new DirectoryInfo(folder);

            if (d.Exists)
            {
                foreach (DirectoryInfo di in d.GetDirectories())
                {
                    foreach (FileInfo fi in di.GetFiles())
                    {
                        files.Add(fi.FullName);
                    }
                }
            }

            Log.TraceEnd(NAMESPACE, METHOD, files.Count.ToString());
            return files;
        }

        /// <summary>
        /// Searches only the top level of the temp folder, not its subfolders. It returns full
        /// paths of files whose names start with the fixed prefix, followed by the same
        /// eight-character time prefix, and end in .LOG.
        /// </summary>
        private static List<string> GetDbWorksLogs()
        {
            const string METHOD = "GetDbWorksLogs";
            Log.TraceStart(NAMESPACE, METHOD);

            var files = new List<string>();
            string tempFolder = Path.GetTempPath();
            string dateAppend = General_Library.GetDateAndTimeString().Substring(0, 8);

            var di = new DirectoryInfo(tempFolder);
            foreach (FileInfo fi in di.GetFiles("DBWORKS_" + dateAppend + "*.LOG"))
            {
                files.Add(fi.FullName);
            }

            Log.TraceEnd(NAMESPACE, METHOD, files.Count.ToString());
            return files;
        }

        /// <summary>
        /// Builds the folder and report file names from separate calls to GetDateAndTimeString, so
        /// the two names can carry different stamps. The folder path is always set. The returned
        /// path points to the intended file even when writing it failed.
        /// </summary>
        private static string CreateTextFile(IAboutInfo environment, out string folder)
        {
            const string METHOD = "CreateTextFile";
            Log.TraceStart(NAMESPACE, METHOD);

            //setup and create folder
            folder = Path.Combine(Path.GetTempPath(), "MWElectrical_ABOUT_" + General_Library.GetDateAndTimeString());
            // This call is outside the try, so a failure to create the folder propagates to
            // CreateEmail instead of being logged.
            Directory.CreateDirectory(folder);

            //create file
            string filename = "About MWElectrical " + General_Library.GetDateAndTimeString() + ".TXT";
            string fullfile = Path.Combine(folder, filename);
            try
            {
                // Write errors are logged and swallowed, so the folder may be left without a
                // report file.
                using (var sw = new StreamWriter(fullfile))
                {
                    string fullText = GetFullText(environment);
                    sw.Write(fullText);
                    sw.Close();
                }
            }
            catch (Exception ex)
            {
                Log.WriteError(ex, "Unable to write to file: " + fullfile, NAMESPACE, METHOD);
            }

            Log.TraceEnd(NAMESPACE, METHOD, fullfile);
            return fullfile;
        }

        /// <summary>
        /// Builds the report as labelled lines in sections separated by blank lines, with no
        /// trailing newline. For example, two main scripts with aliases A and B at versions 1 and 2
        /// produce "SCRIPT VERSIONS", then "A: 1", then "B: 2", each on its own line.
        /// </summary>
        private static string GetFullText(IAboutInfo environment)
        {
            const string METHOD = "GetFullText";
            Log.TraceStart(NAMESPACE, METHOD);

            var sb = new StringBuilder("");

            sb.Append("MWElectrical Change Version: " + environment.ThisAppVersion);
            sb.Append(Environment.NewLine);
            sb.Append("MechWorks PDM Version: " + environment.MechWorksPdmVersion);
            sb.Append(Environment.NewLine);
            sb.Append("MechWorks PDM Application: " + environment.MechWorksApplicationName);
            sb.Append(Environment.NewLine);
            sb.Append("Global Parameters Path: " + environment.GlobalParametersPath);
            sb.Append(Environment.NewLine);
            sb.Append("CAD Version: " + environment.CadVersion);
            sb.Append(Environment.NewLine);
            sb.Append(string.Format("Number of Electrical Projects: {0}", environment.NumberOfElectricalProjects));
            sb.Append(Environment.NewLine);


            //options
            sb.Append(Environment.NewLine);
            sb.Append("OPTIONS");
            sb.Append(Environment.NewLine);
            sb.Append("Parent Project Name: " + environment.ParentProjectName);
            sb.Append(Environment.NewLine);
            sb.Append("Root Parent Folder: " + environment.RootParentFolder);
            sb.Append(Environment.NewLine);
            sb.Append("Local Cache Folder: " + environment.LocalCacheFolder);
            sb.Append(Environment.NewLine);

            //scripts
            sb.Append(Environment.NewLine);
            sb.Append("SCRIPT VERSIONS");
            // Each script line is preceded by a newline, so an empty collection leaves only the
            // heading.
            foreach (IScript s in environment.MainScripts)
            {
                sb.Append(Environment.NewLine);
                sb.Append(s.Alias + ": " + s.Version);
            }

            //customization
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            sb.Append("CUSTOMIZATION");
            // Only aliases are listed here, and a null alias becomes an empty line.
            foreach (IScript s in environment.CustomScripts)
            {
                sb.Append(Environment.NewLine);
                sb.Append(s.Alias ?? "");
            }

            //user info
            sb.Append(Environment.NewLine);
            sb.Append(Environment.NewLine);
            // These values come from static members of MyMwPdmApi rather than from the environment
            // argument.
            sb.Append("User ID: " + MyMwPdmApi.MyUserId);
            sb.Append(Environment.NewLine);
            sb.Append("DBWARM Group: " + MyMwPdmApi.MyDbwarmGroup);


            string rVal = sb.ToString();
            Log.TraceEnd(NAMESPACE, METHOD);
            return rVal;
        }
    }
}
