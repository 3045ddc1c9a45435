/*
 * Serves as the entry point that outside callers reach through ApplicationInterface. Every public
 * operation except ReleaseLicense first makes sure a one-time assembly resolver is registered. It
 * then asks the shared licensing object for a license, and only if that succeeds forwards its
 * arguments to the matching method on ApplicationStatic. When the license check fails, bool
 * methods return false, void methods return without doing anything, and any out message is left
 * empty. The resolver registration and the licensing object are static, so all instances of this
 * class within the application domain share them.
 */
using PCBA.Data;
using GARVAREN;
using SharedCode;
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using PCBA.Logic.Utility;
using PCBA.Data.Database;
using GARVAREN.Common.Logging;
using GARVAREN.Common;
using PCBA.Data.Localization;

namespace PCBA
{
    public class Application : ApplicationInterface, ApplicationEvents
    {
        //
        // PCBA.Application
        //  This is the main entrance object for the Torvono client
        //  and has methods for all the actions that need to be
        //  performed from the client
        //

        #region "Fields"

        private static bool _initialized = false;
        /// <summary>
        /// Created lazily by LicManager and then kept, so every instance acquires and releases the
        /// license through the same object.
        /// </summary>
        private static SoracoLicensing lManager;

        #endregion

        #region "Methods"

        private static void InitializeMe()
        {
            //
            // OK to call this multiple times but only want to perform this one time
            //
            if (!_initialized)
            {
                // The flag is set before the handler is attached, and repeated calls skip both
                // steps, so the resolver is attached only once; attaching it twice would make it
                // run twice for each failed lookup.
                _initialized = true;
                // Once attached, the runtime calls the resolver whenever its normal probing cannot
                // find an assembly, for the rest of the domain's life.
                AppDomain.CurrentDomain.AssemblyResolve +=
                    new ResolveEventHandler(CurrentDomain_AssemblyResolve);
            }
        }

        private static SoracoLicensing LicManager
        {
            get
            {
                // The first access creates the object; every later access returns that same one.
                if (lManager == null)
                {
                    lManager = new SoracoLicensing();
                }
                return lManager;
            }
        }

        private static bool HasLicense()
        {
            PCBA.Data.Logging.AppLogger.Instance.Logger.WriteDebug("Checking for license...");
            // The result of GetTheLicense is returned unchanged; false stops the calling operation
            // before anything is forwarded.
            return LicManager.GetTheLicense();
        }

        /// <summary>
        /// Unlike the other public methods, this one neither registers the resolver nor checks for
        /// a license; if no license manager exists yet, the getter creates one just to release
        /// through it.
        /// </summary>
        public void ReleaseLicense()
        {
            LicManager.ReleaseLicense();
        }

        #endregion

        #region "Events"

        /// <summary>
        /// Returns the assembly to use for a failed lookup, or null to let the runtime report the
        /// load failure itself.
        /// </summary>
        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly LoadAssembly = null;
            string AssemblyFilename = ""; // e.g., Mono.Cecil.dll

            // _InternalPath is the folder holding the running assembly; _ExternalPath is a fixed
            // shared folder used as the fallback.
            string _InternalPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string _ExternalPath = @"C:\Program Files (x86)\Common Files\Mechworks\GARVAREN\Shared";

            // The requested name is a full display name, and only the part before the first comma
            // is kept, so "Foo, Culture=neutral" becomes "Foo" and a bare "Foo" stays unchanged.
            int commaIndex = args.Name.IndexOf(",");
            string AssemblyName = commaIndex >= 0 ? args.Name.Substring(0, commaIndex) : args.Name;

            // These two names, compared without regard to case, are always taken from the shared
            // folder, even when a copy sits next to this assembly; every other name is looked up
            // locally first and then in the shared folder.
            if (AssemblyName.ToUpper() == "GARVAREN" || AssemblyName.ToUpper() == "GARVAREN.COMMON")
            {
                AssemblyFilename = System.IO.Path.Combine(_ExternalPath, AssemblyName + ".dll");
            }
            else if (File.Exists(Path.Combine(_InternalPath, AssemblyName + ".dll")))
            {
                AssemblyFilename = Path.Combine(_InternalPath, AssemblyName + ".dll");
            }
            else if (File.Exists(Path.Combine(_ExternalPath, AssemblyName + ".dll")))
            {
                AssemblyFilename = Path.Combine(_ExternalPath, AssemblyName + ".dll");
            }

            // If existing path found, load the assembly.
            if (AssemblyFilename != "" && File.Exists(AssemblyFilename) == true)
            {
                try
                {
                    LoadAssembly = Assembly.LoadFrom(AssemblyFilename);
                }
                catch
                {
                    // Any load error is swallowed and turned into null, so the runtime raises its
                    // own load failure rather than an exception escaping this handler.
                    LoadAssembly = null;
                }
            }
            return LoadAssembly;
        }

        #endregion

        #region ApplicationInterface Members

        public bool UnzipFile(long docUid, bool overwriteExistingFiles, out string errorMessage)
        {
            // The out parameter must be assigned before any return, so after a failed license
            // check the caller gets false with an empty message.
            errorMessage = "";

            // The resolver is registered before the license check. This means assemblies needed by
            // HasLicense and ApplicationStatic, which load only when those methods are first
            // compiled, can be found through it.
            InitializeMe();

            if (!HasLicense())
            {
                return false;
            }

            return ApplicationStatic.UnzipFile(docUid, overwriteExistingFiles, out errorMessage);
        }

        public bool OnBeforeCheckOut(long docUid)
        {
            InitializeMe();

            if (!HasLicense())
            {
                return false;
            }

            return ApplicationStatic.OnBeforeCheckOut(docUid);
        }

        public bool OnBeforeCheckIn(long docUid)
        {
            InitializeMe();

            if (!HasLicense())
            {
                return false;
            }

            return ApplicationStatic.OnBeforeCheckIn(docUid);
        }

        public bool CreateZipFile(long docUid, bool deleteOriginalFile, bool deleteEverythingElseInFolder, out string errorMessage)
        {
            errorMessage = "";

            InitializeMe();

            if (!HasLicense())
            {
                return false;
            }

            return ApplicationStatic.CreateZipFile(docUid, deleteOriginalFile, deleteEverythingElseInFolder, out errorMessage);
        }

        public void NewProject()
        {
            InitializeMe();

            if (!HasLicense())
            {
                return;
            }

            ApplicationStatic.NewProject();
        }

        public void OpenProject(long docUid)
        {
            InitializeMe();

            if (!HasLicense())
            {
                return;
            }

            ApplicationStatic.OpenProject(docUid);
        }

        public void AddAttachments(long docUid)
        {
            InitializeMe();

            if (!HasLicense())
            {
                return;
            }

            ApplicationStatic.AddAttachments(docUid);
        }

        public void ArchiveAttachments(long docUid)
        {
            InitializeMe();

            if (!HasLicense())
            {
                return;
            }

            ApplicationStatic.ArchiveAttachments(docUid);
        }

        public void AssociateLegacyDocuments(long docUid)
        {
            InitializeMe();

            if (!HasLicense())
            {
                return;
            }

            ApplicationStatic.AssociateLegacyDocuments(docUid);
        }

        public void ObsoleteLegacyDocuments(long docUid)
        {
            InitializeMe();

            if (!HasLicense())
            {
                return;
            }

            ApplicationStatic.ObsoleteLegacyDocuments(docUid);
        }

        public bool AllowedToApprove(long docUid, out string errorMessage)
        {
            errorMessage = "";

            InitializeMe();

            if (!HasLicense())
            {
                return false;
            }

            return ApplicationStatic.AllowedToApprove(docUid, out errorMessage);
        }        

        public bool CleanUpLocalCache()
        {
            InitializeMe();

            if (!HasLicense())
            {
                return false;
            }

            return ApplicationStatic.CleanUpLocalCache();
        }

        public void ShowAdminTool()
        {
            InitializeMe();

            if (!HasLicense())
            {
                return;
            }

            // The admin tool is the global options window, reached through AdminGlobalOptions.
            ApplicationStatic.AdminGlobalOptions();
        }

        public void SetParentProject(long docUid)
        {
            InitializeMe();

            if (!HasLicense())
            {
                return;
            }

            // The bool returned by ApplicationStatic.SetParentProject is discarded because this
            // member returns void; the user learns the outcome from a message box shown there.
            ApplicationStatic.SetParentProject(docUid);
        }

        public void ShowUserOptions()
        {
            InitializeMe();

            if (!HasLicense())
            {
                return;
            }

            ApplicationStatic.ShowUserOptions();
        }

        public void ShowAbout()
        {
            InitializeMe();

            if (!HasLicense())
            {
                return;
            }

            ApplicationStatic.ShowAboutInfo();
        }

        #endregion
    }
}
