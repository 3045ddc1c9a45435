/*
 * Gathers, once per process, the facts shown in an about view: this assembly's version, the PDM
 * host's version and running application, a CAD version worked out from an environment variable,
 * the parent project name and electrical project count from the database, folders from the global
 * options, and the version lines of known script files. The constructor does nearly all of this,
 * so the first read of Instance queries the database and the file system. The Update methods later
 * refresh single values, and LocalCacheFolder stays empty until UpdateLocalCacheFolder runs.
 */
using PCBA.Data.Database;
using GARVAREN.Common.Logging;
using PCBA.Data.Logging;
using PCBA.Data.Options;
using SharedCode;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using PCBA.Data.Interfaces;

namespace PCBA.Data.About
{
    public class AboutInfo: IAboutInfo
    {
        #region Properties

        /// <summary>
        /// Lazy&lt;T&gt; builds one instance even under concurrent first access, so every caller
        /// shares one set of cached values, and nothing changes them unless an Update method is
        /// called.
        /// </summary>
        public static AboutInfo Instance => _lazy.Value;

        private ILogger Log
        {
            get
            {
                return AppLogger.Instance.Logger;
            }
        }

        /// <summary>
        /// Resolved on every access rather than stored, so each query goes to whatever
        /// DBConnection.Instance holds at that moment.
        /// </summary>
        private IDatabaseConnection DbConnection
        {
            get
            {
                return global::PCBA.Data.Database.DBConnection.Instance.Database;
            }
        }

        private IGlobalOptions GOptions
        {
            get
            {
                return GlobalOptions.Instance;
            }
        }

        private string _thisAppVersion = "";
        public string ThisAppVersion { get { return _thisAppVersion; } }

        private string _mechWorksPdmVersion = "";
        public string MechWorksPdmVersion { get { return _mechWorksPdmVersion; } }

        private string _mechWorksApplicationName = "";
        public string MechWorksApplicationName { get { return _mechWorksApplicationName; } }

        private string _cadVersion = "";
        public string CadVersion { get { return _cadVersion; } }

        private string _globalParametersPath = "";
        public string GlobalParametersPath { get { return _globalParametersPath; } }

        private long _numberOfElectricalProjects;
        public long NumberOfElectricalProjects { get { return _numberOfElectricalProjects; } }

        private string _parentProjectName = "";
        public string ParentProjectName { get { return _parentProjectName; } }

        private string _rootParentFolder = "";
        public string RootParentFolder { get { return _rootParentFolder; } }

        private string _localCacheFolder = "";
        public string LocalCacheFolder { get { return _localCacheFolder; } }

        /// <summary>
        /// The getters hand out the live lists, so anything a caller adds is seen by every user of
        /// Instance.
        /// </summary>
        private List<IScript> _mainScripts = new List<IScript>();
        public List<IScript> MainScripts { get { return _mainScripts; } }

        private List<IScript> _customScripts = new List<IScript>();
        public List<IScript> CustomScripts { get { return _customScripts; } }

        #endregion Properties

        #region Methods

        public AboutInfo()
        {
            //This App version
            _thisAppVersion = 
                Assembly.GetExecutingAssembly().GetName().Version.Major.ToString()
                + "." + Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString()
                + "." + Assembly.GetExecutingAssembly().GetName().Version.Build.ToString();

            //MechWorks PDM version
            _mechWorksPdmVersion =
               MyMwPdmApi.BuildDate + " [R" + MyMwPdmApi.MajorVersion + " SP" + MyMwPdmApi.ServicePack + "]";

            //MechWorks App name
            _mechWorksApplicationName = MyMwPdmApi.RunningApp;

            // The match ignores case; hosts whose name contains STANDALONE skip the lookup, and
            // CadVersion stays empty for them.
            if (!MechWorksApplicationName.ToUpper().Contains("STANDALONE"))
            {
                string temp = MyMwPdmApi.GetEnvironmentVariable("DBWorksCADApplicationVersion");
                // Only the first dot-separated segment is parsed as a number; the rest is kept as
                // text for the DBWorks service pack part.
                string[] tempArray = temp.Split(new[] { '.' });

                int verNum;
                // If the first segment is not a whole number, CadVersion stays empty.
                if (int.TryParse(tempArray[0], out verNum))
                {
                    string strVer = "";
                    switch (MechWorksApplicationName.ToUpper())
                    {
                        //DBWorks version (32.2.0.0), strVer '2024 SP2.0.0'
                        case "DBWORKS":
                            // A DBWorks version without any dot leaves strVer empty, so no CAD
                            // version is set.
                            if (tempArray.Length > 1)
                            {
                                int year = verNum - 8;
                                year = year + 2000;

                                int i = 1;
                                StringBuilder sb = new StringBuilder("");
                                // Rejoins every segment after the first, putting a dot only
                                // between pieces. Example: 33.1.4 gives year 33 - 8 + 2000 = 2025,
                                // the pieces 1.4, and strVer 2025 SP1.4.
                                while (i < tempArray.Length)
                                {
                                    string spnum = tempArray[i];
                                    if (sb.ToString() == "")
                                    {
                                        sb.Append(spnum);
                                    }
                                    else
                                    {
                                        sb.Append("." + spnum);
                                    }
                                    i++;
                                }

                                strVer = year.ToString() + " SP" + sb.ToString();
                            }
                            break;
                        //DBInventor version (26), strVer = '2022'
                        case "DBINVENTOR":
                            // Example: 27 gives 27 - 4 + 2000 = 2023.
                            strVer = (verNum - 4 + 2000).ToString();
                            break;
                        //DBSolidEdge version (121), strVer = 'ST21'
                        case "DBSOLIDEDGE":
                            // Example: 120 gives ST20.
                            strVer = "ST" + (verNum - 100).ToString();
                            break;
                    }

                    // Any other application name falls through the switch with strVer empty. When
                    // it is set, the raw variable text is kept in front, as in 33.1 [2025 SP1].
                    if (strVer != "")
                    {
                        _cadVersion = temp + " [" + strVer + "]";
                    }
                }
            }

            //Global File Parameters file location
            _globalParametersPath = MyMwPdmApi.GlobalParametersPath;

            //Parent Project name used throughout the app
            UpdateParentProject();

            //Total amount of electrical projects within the database
            UpdateProjectCount();

            //Project folder string used throughout the app
            _rootParentFolder = GOptions.BrowseFolder;

            // Lst folder location for reference
            string scriptsFolder = MyMwPdmApi.GetOption("LST_DIR");

            // Set a list of .LST files for reference
            //Add PCBA.LIB
            MainScripts.Add(new Script("PCBA.LIB", scriptsFolder, "PCBA.LIB"));
            //Add PCBA script file, PCBA.VBS
            MainScripts.Add(new Script("PCBA.VBS", scriptsFolder + "PCBA", "PCBA.VBS"));
            //Event scripts are only listed when they exist
            if (File.Exists(Path.Combine(scriptsFolder, "OnBeforeCheckIn.LST")))
            {
                // Each Script reads its version from its folder plus name while being built, so
                // the listed version is a snapshot taken during construction.
                MainScripts.Add(new Script("OnBeforeCheckIn.LST", scriptsFolder, "OnBeforeCheckIn.LST"));
            }
            if (File.Exists(Path.Combine(scriptsFolder, "OnCheckOut.LST")))
            {
                MainScripts.Add(new Script("OnCheckOut.LST", scriptsFolder, "OnCheckOut.LST"));
            }
            if (File.Exists(Path.Combine(scriptsFolder, "OnOkRev.LST")))
            {
                MainScripts.Add(new Script("OnOkRev.LST", scriptsFolder, "OnOkRev.LST"));
            }

            // Existence is checked on this Constants path, but the Script reads its version from
            // CustomScriptFolder joined with the listed name.
            if (File.Exists(Constants.OnAssociateLegacyDocumentFullFileName))
            {
                CustomScripts.Add(new Script("OnAssociateLegacyDocument.LST", Constants.CustomScriptFolder, "OnAssociateLegacyDocument.LST"));
            }

            if (File.Exists(Constants.OnAddPcbaAttachmentFullFileName))
            {
                // Listed as OnAddMWElectricalAttachment.LST, the same file that
                // OnAddPcbaAttachment runs.
                CustomScripts.Add(new Script("OnAddMWElectricalAttachment.LST", Constants.CustomScriptFolder, "OnAddMWElectricalAttachment.LST"));
            }
        }

        /// <summary>
        /// Counts rows in the localized document table whose column named by PcbaField is not null.
        /// </summary>
        public void UpdateProjectCount()
        {
            string strcount = DbConnection.GetValue(@"SELECT COUNT(*)
                                                      FROM " + Localizer.DocTable + @"
                                                      WHERE " + GOptions.PcbaField + @" IS NOT NULL");

            long count;
            // An empty or non-numeric result leaves the previous count in place, which is 0 before
            // the first successful query.
            if (strcount != "" && long.TryParse(strcount, out count))
            {
                _numberOfElectricalProjects = count;
            }
        }

        /// <summary>
        /// Builds the name as id followed by the description in brackets, for example P-100 (Main
        /// board), from the parent project's document row. A uid of zero or below leaves the old
        /// name, which is empty at start.
        /// </summary>
        public void UpdateParentProject()
        {
            long uid = GOptions.ParentProjectUid;
            if (uid > 0)
            {
                string projectId = DbConnection.GetDocumentValue(uid, Localizer.IdField);
                string projectDesc = DbConnection.GetDocumentValue(uid, Localizer.Description);

                _parentProjectName = projectId + " (" + projectDesc + ")";
            }
        }

        public void UpdateRootFolder()
        {
            // Repeats the read the constructor does, so a later change to BrowseFolder shows up
            // only after this call.
            _rootParentFolder = GOptions.BrowseFolder;
        }

        public void UpdateLocalCacheFolder()
        {
            // The only place LocalCacheFolder is filled; until something calls this, the property
            // returns an empty string.
            _localCacheFolder = GlobalOptions.Instance.GetFullLocalCacheFolder();
        }

        #endregion Methods

        #region Singleton Private Constructor

        //Thread safe singleton with lazy instantiation
        private static readonly Lazy<AboutInfo> _lazy = new Lazy<AboutInfo>(() => new AboutInfo());

        #endregion Singleton Private Constructor
    }
}
