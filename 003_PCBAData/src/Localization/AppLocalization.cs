/*
 * Loads key=value message pairs for the current language into a dictionary once, when the shared
 * instance is first created, and answers lookups from that dictionary. The file is
 * lang\MWElectrical\<LANGUAGE>.MSG under the global parameters path, chosen by the exact language
 * code. A missing folder, an unknown code, a missing file or a read error is logged and leaves the
 * dictionary empty or partly filled. In that case GetValue returns the requested key unchanged.
 */
using GARVAREN.Common.Logging;
using PCBA.Data.Interfaces;
using PCBA.Data.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace PCBA.Data.Localization
{
    public class AppLocalization : IAppLocalization
    {
        private static readonly Lazy<AppLocalization> _lazy = new Lazy<AppLocalization>(() => new AppLocalization());
        public static AppLocalization Instance { get { return _lazy.Value; } }

        #region Private Variables

        private Dictionary<string, string> localizedValues = new Dictionary<string, string>();
        private ILogger Log { get { return AppLogger.Instance.Logger; } }

        #endregion Private Variables

        #region Accessors

        /// <summary>
        /// Returns the live dictionary, so changes made by callers affect GetValue.
        /// </summary>
        public Dictionary<string, string> LocalizedValues { get { return localizedValues; } }

        #endregion Accessors

        public AppLocalization()
        {
            LoadValues();
        }

        private void LoadValues()
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().Name);
            localizedValues.Clear();
            string folder = Path.Combine(SharedCode.MyMwPdmApi.GlobalParametersPath, "lang", "MWElectrical");
            if (Directory.Exists(folder))
            {
                string fileName = "";
                // The match is case-sensitive: only the uppercase codes EN, ES, IT, DE and FR pick
                // a file, and anything else leaves fileName empty and is logged below.
                switch (SharedCode.MyMwPdmApi.Lang)
                {
                    case "EN": fileName = "ENGLISH.MSG"; break;
                    case "ES": fileName = "SPANISH.MSG"; break;
                    case "IT": fileName = "ITALIAN.MSG"; break;
                    case "DE": fileName = "GERMAN.MSG"; break;
                    case "FR": fileName = "FRENCH.MSG"; break;
                }

                if (fileName != "")
                {
                    string fullFileName = Path.Combine(folder, fileName);
                    if (File.Exists(fullFileName))
                    {
                        try
                        {
                            using (StreamReader sr = new StreamReader(fullFileName))
                            {
                                while (!sr.EndOfStream)
                                {
                                    string currentLine = sr.ReadLine();
                                    int indexOfEqual = currentLine.IndexOf("=");
                                    // Needs at least one character before and after the first '=';
                                    // KEY= and =VALUE are skipped, and A=B=C gives key A and value
                                    // B=C.
                                    if ((indexOfEqual > 0) && (indexOfEqual < (currentLine.Length - 1)))
                                    {
                                        // Keys are uppercased so that lookups ignore case; values
                                        // keep their case apart from trimming.
                                        string key = currentLine.Substring(0, indexOfEqual).Trim().ToUpper();
                                        string value = currentLine.Substring(indexOfEqual + 1).Trim();
                                        // The first occurrence of a key wins and later duplicates
                                        // are ignored.
                                        if (!localizedValues.ContainsKey(key))
                                        {
                                            localizedValues.Add(key, value);
                                        }
                                    }
                                }
                                sr.Close();
                            }
                        }
                        catch (Exception ex)
                        {
                            // Pairs read before the error remain available.
                            Log.WriteError(ex, "Unable to read file: " + fullFileName, this.GetType().FullName, MethodBase.GetCurrentMethod().Name, localizedValues.Count.ToString());
                        }
                    }
                    else
                    {
                        Log.WriteError("File does not exist: " + fullFileName, this.GetType().FullName, MethodBase.GetCurrentMethod().Name, localizedValues.Count.ToString());
                    }
                }
                else
                {
                    Log.WriteError("Unable to determine language: " + SharedCode.MyMwPdmApi.Lang, this.GetType().FullName, MethodBase.GetCurrentMethod().Name, localizedValues.Count.ToString());
                }
            }
            else
            {
                Log.WriteError("Folder does not exist: " + folder, this.GetType().FullName, MethodBase.GetCurrentMethod().Name, localizedValues.Count.ToString());
            }
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().Name, localizedValues.Count.ToString());
        }

        /// <summary>
        /// Uppercases the key before the lookup, so GetValue("ok") finds an OK entry; when no entry
        /// exists the key comes back as passed, for example "ok". The key must not be null, since
        /// it is uppercased.
        /// </summary>
        public string GetValue(string key)
        {
            string returnVal = key;
            if (localizedValues.ContainsKey(key.ToUpper()))
            {
                returnVal = localizedValues[key.ToUpper()];
            }
            return returnVal;
        }
    }
}
