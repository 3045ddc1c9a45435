/*
 * Describes one script file for display: a name, an alias and a version string found by reading
 * the file once during construction. The constructor stores the name and folder and then scans the
 * file, so Version never changes afterwards. A missing file, or one with no usable version line,
 * keeps 0.0.
 */
using GARVAREN.Common.Logging;
using PCBA.Data.Interfaces;
using PCBA.Data.Logging;
using System;
using System.IO;
using System.Reflection;

namespace PCBA.Data.About
{
    internal class Script: IScript
    {
        private string _name;
        public string Name { get { return _name; } }

        private string _alias;
        public string Alias { get { return _alias; } }

        private string _version;
        public string Version { get { return _version; } }

        private string _folder;

        private ILogger Log
        {
            get
            {
                return AppLogger.Instance.Logger;
            }
        }

        public Script(string name, string folder, string alias)
        {
            _version = "0.0";

            _name = name;
            _folder = folder;
            _alias = alias;
            SetVersion();
        }

        private void SetVersion()
        {
            string fileName = Path.Combine(_folder, _name);
            if (File.Exists(fileName))
            {
                try
                {
                    using (StreamReader file = new StreamReader(fileName))
                    {
                        while (!file.EndOfStream)
                        {
                            string line = file.ReadLine();
                            if (line.Length > 0)
                            {
                                // Tabs become spaces and the line is trimmed, so indented marker
                                // lines still match. The marker test ignores case, and the first
                                // line with a non-empty value ends the scan, so later version
                                // lines are ignored.
                                line = line.Replace("\t", " ");
                                line = line.Trim();
                                if (line.Length > 0 && line.ToUpper().StartsWith("'VERSION:"))
                                {
                                    // The value is kept upper-cased, so a line 'Version: 1.2b
                                    // yields 1.2B. A marker with nothing after it is skipped, and
                                    // scanning goes on.
                                    line = line.ToUpper().Replace("'VERSION:", "");
                                    line = line.Trim();
                                    if (line.Length > 0)
                                    {
                                        _version = line;
                                        break;
                                    }
                                }
                            }
                        }
                        file.Close();
                    }
                }
                catch (Exception ex)
                {
                    // Read errors are logged and swallowed, and Version keeps whatever it held,
                    // normally 0.0.
                    Log.WriteError(ex, "Unable to read file: " + fileName, GetType().FullName, MethodBase.GetCurrentMethod().Name);
                }
            }
        }
    }
}
