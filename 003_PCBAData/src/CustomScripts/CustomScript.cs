/*
 * Runs a host script with file-based input and output. Subclasses set the script's folder, name
 * and extension, name an input and an output file, and fill InputValues. ExecuteScript writes
 * InputValues as key=value lines to the input file in the temp folder, asks the PDM API to run the
 * script, and parses key=value lines from the output file into OutputValues. It then logs those
 * values and deletes both temp files. File errors are logged rather than thrown, and show up as
 * missing output values.
 */
using GARVAREN.Common.Logging;
using PCBA.Data.Logging;
using SharedCode;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace PCBA.Data.CustomScripts
{
    public abstract class CustomScript
    {
        private ILogger Log
        {
            get
            {
                return AppLogger.Instance.Logger;
            }
        }

        protected string _fileDirectory = "";
        public string FileDirectory { get { return _fileDirectory; } }

        protected string _fileNameNoExt = "";
        public string FileNameNoExt { get { return _fileNameNoExt; } }

        protected string _fileExt = "";
        public string FileExt { get { return _fileExt; } }

        protected string _inputFile = "";
        public string InputFile { get { return _inputFile; } }

        protected string _outputFile = "";
        public string OutputFile { get { return _outputFile; } }

        public string FullFileName { get { return Path.Combine(FileDirectory, FileNameNoExt + FileExt); } }
        /// <summary>
        /// Both files sit in the user's temp folder under fixed names, so concurrent runs of one
        /// script type would share them.
        /// </summary>
        public string FullInputFile { get { return Path.Combine(Path.GetTempPath(), InputFile); } }
        public string FullOutputFile { get { return Path.Combine(Path.GetTempPath(), OutputFile); } }

        /// <summary>
        /// Keys are written exactly as given, so subclasses include any prefix such as @
        /// themselves.
        /// </summary>
        public Dictionary<String, String> InputValues = new Dictionary<String, String>();
        /// <summary>
        /// ExecuteScript does not clear this dictionary. A second run on the same object keeps
        /// earlier values, and an existing key keeps its first value.
        /// </summary>
        public Dictionary<String, String> OutputValues = new Dictionary<String, String>();


        public void ExecuteScript()
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().Name, FullFileName);

            // Without a script file, nothing is written or run, but leftover temp files are still
            // deleted below.
            if (File.Exists(FullFileName))
            {
                Log.WriteDebug("Creating input file", GetType().FullName, MethodBase.GetCurrentMethod().Name, FullFileName);
                bool inputWritten = true;
                // The input file is written only when a name is set and there is at least one
                // value; otherwise the script runs without a fresh input file.
                if (InputFile != "" && InputValues.Count > 0)
                {
                    try
                    {
                        // Passing false overwrites any old file. ASCII turns characters outside
                        // its range into question marks, and Dictionary order is not guaranteed,
                        // so the script must not depend on line order.
                        using (StreamWriter inputSW = new StreamWriter(FullInputFile, false, Encoding.ASCII))
                        {
                            foreach (var kpair in InputValues)
                            {
                                inputSW.WriteLine(kpair.Key + "=" + kpair.Value);
                            }

                            inputSW.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed write skips the script run, but any existing output file is
                        // still parsed, and both files are still deleted.
                        inputWritten = false;
                        Log.WriteError(ex, "Unable to write input file: " + FullInputFile);
                    }
                }

                Log.WriteDebug("Executing script", GetType().FullName, MethodBase.GetCurrentMethod().Name, FullFileName);
                if (inputWritten)
                {
                    // Only the file name and extension are passed, not FileDirectory.
                    MyMwPdmApi.CallCommandShell("ExecScript", new string[] { (FileNameNoExt + FileExt) });
                }

                Log.WriteDebug("Retreiving output values", GetType().FullName, MethodBase.GetCurrentMethod().Name, FullFileName);
                if (OutputFile != "" && File.Exists(FullOutputFile))
                {
                    try
                    {
                        using (StreamReader outputSR = new StreamReader(FullOutputFile, Encoding.ASCII))
                        {
                            while (!outputSR.EndOfStream)
                            {
                                string line = outputSR.ReadLine();
                                if (line.Length > 0)
                                {
                                    line = line.Trim();
                                    if (line.Length > 0)
                                    {
                                        int i = line.IndexOf("=");
                                        // Splits at the first = and needs at least one character
                                        // on each side. A=B gives A and B, and X=1=2 gives X and
                                        // 1=2, while =B and A= are skipped. Spaces around = are
                                        // kept, so A = B stores the key 'A ' and the value ' B'.
                                        if (i > 0 && i < line.Length - 1)
                                        {
                                            string lineVar = line.Substring(0, i);
                                            string lineValue = line.Substring(i + 1);
                                            // A repeated key keeps the first value seen.
                                            if (!OutputValues.ContainsKey(lineVar))
                                            {
                                                OutputValues.Add(lineVar, lineValue);
                                            }
                                        }
                                    }
                                }
                            }

                            outputSR.Close();
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteError(ex, "Unable to read output file: " + FullOutputFile);
                    }
                }
            }
            
            Log.WriteDebug("---Output Values---", GetType().FullName, MethodBase.GetCurrentMethod().Name, FullFileName);
            foreach (var kpair in OutputValues)
            {
                Log.WriteDebug((kpair.Key + "=" + kpair.Value), GetType().FullName, MethodBase.GetCurrentMethod().Name, FullFileName);
            }
            Log.WriteDebug("-------------------", GetType().FullName, MethodBase.GetCurrentMethod().Name, FullFileName);

            Log.WriteDebug("Cleaning up input and output files", GetType().FullName, MethodBase.GetCurrentMethod().Name, FullFileName);
            // Deleting both files after every call means the next run never reads this run's input
            // or output.
            if (File.Exists(FullInputFile))
            {
                try
                {
                    File.Delete(FullInputFile);
                }
                catch (Exception ex)
                {
                    Log.WriteError(ex, "Unable to delete file: " + FullInputFile);
                }
            }
            if (File.Exists(FullOutputFile))
            {
                try
                {
                    File.Delete(FullOutputFile);
                }
                catch (Exception ex)
                {
                    Log.WriteError(ex, "Unable to delete file: " + FullOutputFile);
                }
            }

            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().Name, FullFileName);
        }

        /// <summary>
        /// For example, this returns CustomScript.OnAssociateLegacyDocument.
        /// </summary>
        public override string ToString()
        {
            return "CustomScript." + FileNameNoExt;
        }
    }
}
