/*
 * Connects this application to the QLM licensor base class by supplying the app name, the license
 * file path and the product definition. It asks the shared licensing helper for a license once,
 * caches the result, and shows an error box whenever no license is held. The first GetTheLicense
 * call on an instance also installs an assembly resolver so the shared libraries can be loaded
 * from a fixed shared folder.
 */
using GARVAREN;
using GARVAREN.Soraco;
using PCBA.Data.Localization;
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace PCBA.Data
{
    public class SoracoLicensing : QlmLicensor
    {
        #region properties
        protected override string AppName
        {
            get
            {
                // The name is re-read while it is empty, so an empty running-app name is asked for
                // again on each access.
                if(string.IsNullOrEmpty(appName) || string.IsNullOrWhiteSpace(appName))
                {
                    appName = SharedCode.SharedCode.MyMwPdmApi.RunningApp;
                }
                return appName;
            }
        }

        protected override string LicFile
        {
            get
            {
                // The path is worked out once. The LICENSES folder under the global parameters
                // path is preferred; if no file is there, the file in the shared folder is used
                // and GlobalLicense is set, which later swaps in a purchase message on failure.
                if(string.IsNullOrEmpty(licFile))
                {
                    licFile = Path.Combine(SharedCode.SharedCode.MyMwPdmApi.GlobalParametersPath, "LICENSES", "ZenlaBex.lic");
                    if(!File.Exists(licFile))
                    {
                        licFile = Path.Combine(@"C:\Program Files (x86)\Common Files\Dalderio\GARVAREN\Shared", "ZenlaBex.lic");
                        GlobalLicense = true;
                    }                    
                }
                return licFile;
            }
        }

        protected override ProductDefinition ProdDef
        {
            get
            {
                if(prodDef == null)
                {
                    prodDef = new ProductDefinition("ZenlaBex", "ZenlaBex", 0, 0);
                }
                return prodDef;
            }
        }
        private bool GlobalLicense;
        #endregion properties
        #region fields
        private bool eventsDeclared = false;
        AppLocalization Localizer
        {
            get { return AppLocalization.Instance; }
        }
        private string appName;
        private string licFile;
        private ProductDefinition prodDef;
        #endregion fields

        public override bool GetTheLicense()
        {
            if (!eventsDeclared)
            {
                eventsDeclared = true;
                AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
            }
            bool r = false;
            PossiblyResetLicenseRetrieved();
            // The helper runs only when no result is cached. Its result and message are stored in
            // LicenseRetrieved and ErrMsg for later calls.
            if (!LicenseRetrieved.HasValue)
            {
                r = GarvarenQlmLicensing.GetTheLicense(LicFile, AppName, ProdDef, out string msg);
                LicenseRetrieved = r;
                ErrMsg = msg;
                if(!r && GlobalLicense)
                {
                    string val = Localizer.GetValue("YOU DO NOT HAVE A LICENSE FOR <APP>. PLEASE CONTACT SALES@NA-GARVAREN.COM TO PURCHASE A LICENSE.");
                    val = val.Replace("<APP>", ProdDef.ProductAlias);
                    ErrMsg = val;
                }
            }
            // A false result, whether fresh or cached, shows the stored message on every call.
            if (LicenseRetrieved.GetValueOrDefault())
            {
                r = true;
            }
            else
            {
                MessageBox.Show(ErrMsg, ProdDef.ProductAlias + ": " + Localizer.GetValue("NO LICENSE"), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            return r;
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly r = null;
            string path_dll = "";
            string local_path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The simple name is the text before the first comma of the full name, so
            // "GARVAREN.Common, Version=..." gives "GARVAREN.Common".
            string arg_name = args.Name.Substring(0, args.Name.IndexOf(","));
            // The two named libraries are looked for only in the shared folder; any other name is
            // looked for beside the executing assembly.
            if(arg_name.ToUpper() == "GARVAREN" || arg_name.ToUpper() == "GARVAREN.COMMON")
            {
                path_dll = Path.Combine(@"C:\Program Files (x86)\Common Files\Dalderio\GARVAREN\Shared", arg_name + ".dll");
            }
            else if (File.Exists(Path.Combine(local_path, arg_name + ".dll")))
            {
                path_dll = Path.Combine(local_path, arg_name + ".dll");
            }

            // Returning null when no file exists or loading throws leaves the runtime to report
            // the original load failure.
            if (!String.IsNullOrEmpty(path_dll) && File.Exists(path_dll))
            {
                try
                {
                    r = Assembly.LoadFrom(path_dll);
                }
                catch (Exception)
                {
                    r = null;
                }
            }

            return r;
        }
    }
}
