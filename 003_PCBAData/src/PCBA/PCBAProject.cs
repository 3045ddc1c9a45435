/*
 * Describes one PCBA design project: its project number, folders, board, schematic and legacy
 * numbers, and the file names derived from them. A project is filled either from a document-table
 * row looked up by unique id, or by scanning a project folder on disk for assembly, board and
 * numbered schematic files. The parameterless constructor gives only defaults. Every constructor
 * runs InitializePcbaProject first, because both loaders need its logger, database, field names,
 * extensions and lists. SetProjectNumber ties the project number to the PCBA number, the PCBA file
 * name and the required subfolder names.
 */
using GARVAREN.Common.Logging;
using PCBA.Data.Database;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Reflection;
using PCBA.Data.Interfaces;
using PCBA.Data.Options;

namespace PCBA.Data.PCBA
{
    public class PCBAProject : IAmAPcbaProject
    {
        #region fields
        private ILogger Log;
        private GlobalOptions GlobalOpts;
        private IDatabaseConnection Database;
        private PCBAFields Fields;
        /// <summary>
        /// Zero or less means there is no database row, and LoadPropertiesFromDatabase then does
        /// nothing.
        /// </summary>
        private long uniqueId;
        private string pcbaFileExtension;
        private string pcbFileExt;
        private string schematicFileExtension;
        private List<string> schematicFiles;
        private List<string> necessaryFolders;
        private string projectNumber = "";
        private string projectFolder = "";
        private string folderName = "";
        private string pcbaNumber = "";
        private string pcbaFileName = "";
        private string pcbNumber = "";
        private string pcbFileName = "";
        private string schematicPartNumber = "";
        private string legacyPcbaNumber = "";
        private string legacyPcbNumber = "";
        private string legacySchematicNumber = "";
        #endregion fields
        #region properties
        public long UniqueId
        {
            get { return uniqueId; }
            set { uniqueId = value; }
        }
        public string ProjectNumber
        {
            get { return projectNumber; }
        }
        public string ProjectFolder
        {
            get { return projectFolder; }
            set { projectFolder = value; }
        }

        public string FolderName
        {
            get { return folderName; }
        }

        /// <summary>
        /// Zip path inside folderName, named by the project number. Folder "C:\Browse" with number
        /// "P100" gives "C:\Browse\P100.ZIP"; with no folder loaded it is just "P100.ZIP".
        /// </summary>
        public string FullFileName
        {
            get { return Path.Combine(folderName, ProjectNumber + ".ZIP"); }
        }
        public string PcbaNumber
        {
            get { return pcbaNumber; }
        }
        public string PcbaFileExtension
        {
            get { return pcbaFileExtension; }
        }
        public string PcbaFileName
        {
            get { return pcbaFileName; }
        }
        public string PcbNumber
        {
            get { return pcbNumber; }
        }
        public string PcbExt
        {
            get { return pcbFileExt; }
        }
        public string PcbFileName
        {
            get { return pcbFileName; }
        }
        public string SchematicFileExtension
        {
            get { return schematicFileExtension; }
        }
        public string SchematicPartNumber
        {
            get { return schematicPartNumber; }
        }
        /// <summary>
        /// The list itself is returned, so callers that change it change the project.
        /// </summary>
        public List<string> SchematicFiles
        {
            get { return schematicFiles; }
        }
        public string LegacyPcbaNumber
        {
            get { return legacyPcbaNumber; }
        }
        public string LegacyPcbNumber
        {
            get { return legacyPcbNumber; }
        }
        public string LegacySchematicNumber
        {
            get { return legacySchematicNumber; }
        }
        public List<string> NecessaryFolders
        {
            get { return necessaryFolders; }
        }
        #endregion properties

        #region constructors
        public PCBAProject()
        {
            InitializePcbaProject();
        }

        public PCBAProject(long uid)
        {
            InitializePcbaProject();
            // The id must be set before loading, because the loader returns early when UniqueId is
            // not positive.
            uniqueId = uid;
            LoadPropertiesFromDatabase();
        }
        /// <summary>
        /// Note this constructor is expecting a project folder.
        /// In auto-filed folders, the project folder does not
        /// have a project number for a name
        /// </summary>
        /// <param name="prjFolder">Project Folder</param>
        public PCBAProject(string prjFolder)
        {
            InitializePcbaProject();
            projectFolder = prjFolder;
            // If the folder is missing, only ProjectFolder is set and every other value keeps its
            // default.
            if (Directory.Exists(projectFolder))
            {
                DirectoryInfo projectFolderInfo = new DirectoryInfo(projectFolder);
                // The folder's own leaf name is taken as the project number.
                SetProjectNumber(projectFolderInfo.Name);
                // folderName points under the browse folder, not at the folder that was scanned.
                folderName = Path.Combine(GlobalOptions.Instance.BrowseFolder, projectNumber);
                LoadPropertiesFromProjectFolder();
            }
        }
        #endregion constructors

        #region PCBAProject
        /// <summary>
        /// The extensions are fixed here, and the lists start empty so the loaders can add to them.
        /// </summary>
        private void InitializePcbaProject()
        {
            Log = Logging.AppLogger.Instance.Logger;
            Database = DBConnection.Instance.Database;
            GlobalOpts = GlobalOptions.Instance;
            Fields = PCBAFields.Instance;
            pcbaFileExtension = ".PrjPcb";
            pcbFileExt = ".PcbDoc";
            schematicFileExtension = ".SchDoc";
            schematicFiles = new List<string>();
            necessaryFolders = new List<string>();
        }
        #endregion PCBAProject

        #region methods
        private void LoadPropertiesFromDatabase()
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().Name);
            if (UniqueId > 0)
            {
                // Columns come back in SELECT order: PCBA number, folder, file name, PCB number,
                // schematic, then the three legacy numbers. UniqueId is a long, so it goes into
                // the WHERE clause as a plain number.
                DataTable tbl = Database.GetDataTable(string.Format("SELECT {0}, {1}, {2}, {3}, {4}, {5}, {6}, {7} FROM {8} WHERE {9} = {10}", GlobalOpts.PcbaField, Fields.FolderField, Fields.FileNameField, GlobalOpts.PcbField, GlobalOpts.SchemaField, GlobalOpts.LegacyPcbaField, GlobalOpts.LegacyPcbField, GlobalOpts.LegacySchemaField, SharedCode.SharedCode.Localizer.DocTable, Fields.UidField, UniqueId));
                if (tbl != null)
                {
                    if (tbl.Rows.Count > 0)
                    {
                        string fn = "";
                        // Only the first row is read; any further rows are ignored.
                        DataRow row = tbl.Rows[0];
                        // Hard coding the index is not optimal; however, AppLocalization has legacy
                        // localization fields, so looping until the next version of database is
                        // implemented
                        int i = 1;
                        foreach (DataColumn col in tbl.Columns)
                        {
                            string val = "";
                            // NULL database values become "" rather than the text of DBNull.
                            if (row[col] != DBNull.Value)
                            {
                                val = row[col].ToString();
                            }
                            Log.WriteDebug(col.ColumnName + " = " + val, GetType().FullName, MethodBase.GetCurrentMethod().Name);
                            // i counts columns from 1 in SELECT order. For example, the fourth
                            // column, PCB number "B200", sets pcbFileName to "B200.PcbDoc".
                            // Reordering the query would assign every field wrongly.
                            switch (i)
                            {
                                case 1:
                                    SetProjectNumber(val);
                                    Log.WriteDebug("projectNumber = " + val, GetType().FullName, MethodBase.GetCurrentMethod().Name);
                                    break;
                                case 2:
                                    projectFolder = val;
                                    folderName = val;
                                    Log.WriteDebug("projectFolder = " + val, GetType().FullName, MethodBase.GetCurrentMethod().Name);
                                    break;
                                case 3:
                                    // The file name column is kept only locally, as a flag checked
                                    // after the loop.
                                    fn = val;
                                    Log.WriteDebug("fn = " + val, GetType().FullName, MethodBase.GetCurrentMethod().Name);
                                    break;
                                case 4:
                                    pcbNumber = val;
                                    pcbFileName = val + pcbFileExt;
                                    Log.WriteDebug("pcbNumber = " + val, GetType().FullName, MethodBase.GetCurrentMethod().Name);
                                    break;
                                case 5:
                                    schematicPartNumber = val;
                                    Log.WriteDebug("schematicNumber = " + val, GetType().FullName, MethodBase.GetCurrentMethod().Name);
                                    break;
                                case 6:
                                    legacyPcbaNumber = val;
                                    Log.WriteDebug("legacyPcbaNumber = " + val, GetType().FullName, MethodBase.GetCurrentMethod().Name);
                                    break;
                                case 7:
                                    legacyPcbNumber = val;
                                    Log.WriteDebug("legacyPcbNumber = " + val, GetType().FullName, MethodBase.GetCurrentMethod().Name);
                                    break;
                                case 8:
                                    legacySchematicNumber = val;
                                    Log.WriteDebug("legacySchematicNumber = " + val, GetType().FullName, MethodBase.GetCurrentMethod().Name);
                                    break;
                            }
                            i++;
                        }

                        // The full zip path is reported only when both the folder and the file
                        // name are non-empty. folderName already holds the folder from column 2.
                        if (projectFolder != "" && fn != "")
                        {
                            folderName = projectFolder;
                            Log.WriteDebug("fullFileName = " + FullFileName, GetType().FullName, MethodBase.GetCurrentMethod().Name);
                        }
                    }
                }
            }
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().Name);
        }

        private void LoadPropertiesFromProjectFolder()
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().Name, ProjectFolder);
            if (Directory.Exists(ProjectFolder))
            {
                DirectoryInfo projectFolderInfo = new DirectoryInfo(ProjectFolder);
                LoadDir(projectFolderInfo);
            }
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().Name, ProjectFolder);
        }

        /// <summary>
        /// Walks the folder tree depth-first, files before subfolders. When several files match,
        /// the last one visited sets pcbaFileName, pcbFileName and schematicPartNumber.
        /// </summary>
        private void LoadDir(DirectoryInfo dir)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().Name, dir.FullName);
            foreach (var file in dir.GetFiles())
            {
                string pn;
                // A name of the form prefix_digits is only ever considered as a schematic. Such a
                // file is never taken as the assembly or board file, even if it has one of those
                // extensions.
                if (IsSequentialFile(file.Name, out pn))
                {
                    if (isSchematicFile(file.Name))
                    {
                        SchematicFiles.Add(file.Name);
                        // The part number is the text before the last underscore, so
                        // "S300_02.SchDoc" gives "S300".
                        schematicPartNumber = pn;
                    }
                }
                else if (isPcbaFile(file.Name))
                {
                    pcbaFileName = file.Name;
                }
                else if (isPcbFile(file.Name))
                {
                    pcbFileName = file.Name;
                    // this is a special scenario for when
                    // the database doesn't have the PCB
                    // number and the project folder doesn't
                    // exist. The Peek sub system must have
                    // this value in order to display the
                    // project when searching by keywords
                    // Not applicable to file compression on checkout
                    if (String.IsNullOrEmpty(PcbNumber) || String.IsNullOrWhiteSpace(PcbNumber))
                    {
                        // Strips the extension by length, so "B200.PcbDoc" gives "B200". The
                        // extension match ignores case, so the lengths always agree.
                        pcbNumber = file.Name.Substring(0, file.Name.Length - pcbFileExt.Length);
                    }
                }
            }
            foreach (DirectoryInfo subDir in dir.GetDirectories())
            {
                LoadDir(subDir);
            }
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().Name, dir.FullName);
        }

        /// <summary>
        /// True when the name without its extension is prefix_serial, with a non-empty prefix and a
        /// serial made only of digits: "S300_02.SchDoc" gives true with pn "S300", while "S300_A1"
        /// gives false. "_02" fails because the underscore is at index 0, and "S300_" fails the
        /// trailing-underscore check. pn may be set even when the result is false.
        /// </summary>
        private bool IsSequentialFile(string fileName, out string pn)
        {
            bool r = false;
            pn = "";
            string file = General.GetFileNameNoExt(fileName);
            if (!String.IsNullOrEmpty(file)
                && !String.IsNullOrWhiteSpace(file)
                && !file.EndsWith("_"))
            {
                int i = file.LastIndexOf('_');
                if (i > 0)
                {
                    Boolean isNumeric = true;
                    pn = file.Substring(0, i);
                    string serial = file.Substring(i + 1);
                    for (int j = 0; j < serial.Length; j++)
                    {
                        int n;
                        // Each character is parsed on its own, so a serial of any length can be
                        // tested without int overflow.
                        if (!int.TryParse(serial.Substring(j, 1), out n))
                        {
                            isNumeric = false;
                            break;
                        }
                    }
                    if (isNumeric)
                    {
                        r = true;
                    }
                }
            }
            return r;
        }

        private bool isPcbaFile(string fileName)
        {
            return FileHasExtension(fileName, PcbaFileExtension);
        }

        private bool isPcbFile(string fileName)
        {
            return FileHasExtension(fileName, PcbExt);
        }

        private bool isSchematicFile(string fileName)
        {
            return FileHasExtension(fileName, SchematicFileExtension);
        }

        /// <summary>
        /// Ignores case, and the wanted extension may be given with or without its dot, so a file
        /// ending in ".prjpcb" matches both ".PrjPcb" and "PrjPcb". Names without an extension
        /// never match.
        /// </summary>
        private bool FileHasExtension(string fileName, string fileExtension)
        {
            bool r = false;
            string ext = Path.GetExtension(fileName);
            if (!String.IsNullOrEmpty(ext))
            {
                if (ext.ToUpper() == fileExtension.ToUpper())
                {
                    r = true;
                }
                else if (ext.ToUpper() == "." + fileExtension.ToUpper())
                {
                    r = true;
                }
            }
            return r;
        }

        /// <summary>
        /// The project number also becomes the PCBA number and names the PCBA file and three
        /// required subfolders: "P100" gives "P100.PrjPcb" and P100_DSN, P100_GBR, P100_SMT. The
        /// list is cleared first, so a second call replaces the folders rather than adding to them.
        /// </summary>
        private void SetProjectNumber(string prjNumber)
        {
            projectNumber = prjNumber;
            pcbaNumber = prjNumber;
            pcbaFileName = prjNumber + pcbaFileExtension;
            necessaryFolders.Clear();
            necessaryFolders.Add(prjNumber + "_DSN");
            necessaryFolders.Add(prjNumber + "_GBR");
            necessaryFolders.Add(prjNumber + "_SMT");
        }

        /// <summary>
        /// Formats as id.number.folder, for example "42.P100.C:\Jobs\P100".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}.{1}.{2}", UniqueId, ProjectNumber, ProjectFolder);
        }
        #endregion methods
    }
}
