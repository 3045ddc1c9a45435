/*
 * Copies single files, packs a folder into a zip, and unpacks a zip back into a folder. Each
 * operation returns a bool and a localized message in an out parameter instead of throwing for the
 * failures it checks. Every CreateZipFile overload ends in the five-argument version, which zips a
 * temporary mirror of the folder into the system temp path, copies the archive to its final place,
 * and can then clear everything else from the folder. Every UnzipFile overload ends in the
 * four-argument version. That version uses GetAllExistingFiles and GetFilesThatWillBeExtracted to
 * find paths the archive would overwrite, deletes them when allowed, and then extracts. No state
 * is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using static PCBA.Data.Database.DBConnection;

namespace PCBA.Logic.Utility
{
    public static class Files
    {
        #region Private Constants
        /// <summary>
        /// Expression-bodied, so each use reads the current singleton rather than a value cached
        /// when the class initializes.
        /// </summary>
        private static PCBA.Data.Localization.AppLocalization Localizer => Data.Localization.AppLocalization.Instance;
        private static GARVAREN.Common.Logging.ILogger Log => Data.Logging.AppLogger.Instance.Logger;
        #endregion

        /// <summary>
        /// Copies a file to a new location.
        /// </summary>
        /// <param name="fullFile"></param>
        /// <param name="destinationFolder"></param>
        /// <param name="overwriteExistingFile"></param>
        /// <param name="deleteOriginalFile"></param>
        /// <param name="eMesg"></param>
        /// <returns></returns>
        public static bool CopyFile(string fullFile, string destinationFolder, bool overwriteExistingFile, bool deleteOriginalFile, out string eMesg)
        {
            Log.TraceStart("Logic.Utility.Files", System.Reflection.MethodBase.GetCurrentMethod().Name, fullFile, destinationFolder, overwriteExistingFile, deleteOriginalFile);
            // retVal gates each stage below. Once a check fails, later stages are skipped and eMsg
            // keeps that first failure.
            bool retVal = true;
            eMesg = "";

            // The destination keeps the source file name: C:\In\a.txt with D:\Out gives
            // D:\Out\a.txt. Only path text is combined here, so this is computed before anything
            // is validated.
            string destinationFile = System.IO.Path.Combine(destinationFolder, System.IO.Path.GetFileName(fullFile));

            #region Validation
            // Make sure the source exists.
            if (System.IO.File.Exists(fullFile))
            {
                // Make sure Destination exists.
                if (!System.IO.Directory.Exists(destinationFolder))
                {
                    try
                    {
                        // A missing destination folder is created, including any missing parent
                        // folders, rather than treated as an error.
                        System.IO.Directory.CreateDirectory(destinationFolder);
                    }
                    catch (Exception ex)
                    {
                        retVal = false;
                        eMesg = $"{Localizer.GetValue("UNABLE TO CREATE FOLDER:")} {destinationFolder}. {Localizer.GetValue("PLEASE SEE THE LOG FOR MORE DETAILS.")}";
                        Log.WriteError(ex, $"Unable to create folder: {destinationFolder}", "Logic.Utility.Files", System.Reflection.MethodBase.GetCurrentMethod().Name);
                    }
                }
            }
            else
            {
                retVal = false;
                eMesg = $"{Localizer.GetValue("FILE DOES NOT EXIST:")} {fullFile}";
            }

            // Check for existing file.
            if (retVal)
            {
                // An existing destination file is either deleted first when overwriting is
                // allowed, or ends the copy with FILE ALREADY EXISTS.
                if (System.IO.File.Exists(destinationFile))
                {
                    if (overwriteExistingFile)
                    {
                        try
                        {
                            System.IO.File.Delete(destinationFile);
                        }
                        catch (Exception ex)
                        {
                            retVal = false;
                            eMesg = $"{Localizer.GetValue("UNABLE TO DELETE EXISTING FILE:")} {destinationFile}. {Localizer.GetValue("PLEASE SEE THE LOG FOR MORE DETAILS.")}";
                            Log.WriteError(ex, $"Unable to delete existing file: {destinationFile}", "Logic.Utility.Files", System.Reflection.MethodBase.GetCurrentMethod().Name);
                        }
                    }
                    else
                    {
                        retVal = false;
                        eMesg = $"{Localizer.GetValue("FILE ALREADY EXISTS:")} {destinationFile}";
                    }
                }
            }
            #endregion

            // Go get the source file and put it here.
            if (retVal)
            {
                try
                {
                    // The overwrite flag is true here because the checks above have already
                    // decided whether a destination file may be replaced.
                    System.IO.File.Copy(fullFile, destinationFile, true);
                }
                catch (Exception ex)
                {
                    retVal = false;
                    eMesg = $"{Localizer.GetValue("UNABLE TO COPY FILE:")} {fullFile} -> {destinationFile}. {Localizer.GetValue("PLEASE SEE THE LOG FOR MORE DETAILS.")}";
                    Log.WriteError(ex, $"Unable to copy file: {fullFile} -> {destinationFile}", "Logic.Utility.Files", System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }

            // Make sure we have the file.
            // Then delete the original file, if requested.
            if (retVal)
            {
                // Existence is checked again after the copy, so the source is deleted only when
                // the copy is actually there.
                if (!System.IO.File.Exists(destinationFile))
                {
                    retVal = false;
                    eMesg = $"{Localizer.GetValue("UNABLE TO COPY FILE:")} {fullFile} -> {destinationFile}.";
                }
                else
                {
                    if (deleteOriginalFile)
                    {
                        // We will want to leave all other files in the incoming folder.
                        try
                        {
                            // If this delete fails, the copy stays in place but the method still
                            // returns false.
                            System.IO.File.Delete(fullFile);
                        }
                        catch (Exception ex)
                        {
                            retVal = false;
                            eMesg = $"{Localizer.GetValue("UNABLE TO DELETE ORIGINAL FILE:")} {fullFile}. {Localizer.GetValue("PLEASE SEE THE LOG FOR MORE DETAILS.")}";
                            Log.WriteError(ex, $"Unable to delete original file: {fullFile}", "Logic.Utility.Files", System.Reflection.MethodBase.GetCurrentMethod().Name);
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Create a ZIP file in the folder where the document currently resides. This will be from a checkout on a registered PCB document using the command line.
        /// The zip file will be in the same Folder as the primary document.
        /// This method Will NOT create the file in PDM Vault.
        /// </summary>
        /// <param name="docUid"></param>
        /// <param name="deleteOriginalFile"></param>
        /// <param name="deleteEverythingElseInFolder"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public static bool CreateZipFile(long docUid, bool deleteOriginalFile, bool deleteEverythingElseInFolder, out string errorMessage)
        {
            Log.TraceStart("Logic.Utility.Files", System.Reflection.MethodBase.GetCurrentMethod().Name, docUid, deleteOriginalFile, deleteEverythingElseInFolder);
            // Directory and file name are read as two fields and joined without a separator, as
            // GetFullFile does. The archive path is therefore the document's own path. If that
            // file still exists, deleteOriginalFile decides whether it is replaced by the zip or
            // the call fails with FILE ALREADY EXISTS.
            string folderName = PCBA.Data.Database.DBConnection.Instance.Database.GetDocumentValue(docUid, SharedCode.Localizer.FileDirectoryField);
            string file = PCBA.Data.Database.DBConnection.Instance.Database.GetDocumentValue(docUid, SharedCode.Localizer.FileNameField);
            bool retVal = CreateZipFile(folderName, $"{folderName}{file}", deleteOriginalFile, deleteEverythingElseInFolder, out errorMessage);

            Log.TraceEnd("Logic.Utility.Files", System.Reflection.MethodBase.GetCurrentMethod().Name, docUid, deleteOriginalFile, deleteEverythingElseInFolder);
            return retVal;
        }
        /// <summary>
        /// Create a ZIP file in the designated folder and will delete everything else in the folder.
        /// The zip file will be the same name as the Folder name.
        /// </summary>
        /// <param name="folderName"></param>
        /// <param name="eMsg"></param>
        /// <returns></returns>
        public static bool CreateZipFile(string folderName, out string eMsg)
        {
            // Defaults to clearing everything else from the folder.
            return CreateZipFile(folderName, true, out eMsg);
        }
        /// <summary>
        /// Create a ZIP file in the designated folder and optionally delete everything else in the folder.
        /// The zip file will be in the same name as the Folder name.
        /// </summary>
        /// <param name="folderName"></param>
        /// <param name="deleteEverythingElseInFolder"></param>
        /// <param name="eMsg"></param>
        /// <returns></returns>
        public static bool CreateZipFile(string folderName, bool deleteEverythingElseInFolder, out string eMsg)
        {
            Log.TraceStart("Logic.Utility.Files", System.Reflection.MethodBase.GetCurrentMethod().Name, folderName, deleteEverythingElseInFolder);
            bool retVal = true;
            eMsg = "";

            string zipFileName = "";

            if (System.IO.Directory.Exists(folderName))
            {
                // The archive is named after the folder and placed inside it, so C:\Jobs\B123
                // gives C:\Jobs\B123\B123.ZIP.
                string file = new DirectoryInfo(folderName).Name + ".ZIP";
                zipFileName = System.IO.Path.Combine(folderName, file);
            }
            else
            {
                retVal = false;
                eMsg = $"{Localizer.GetValue("FOLDER DOES NOT EXIST:")} {folderName}";
            }

            if (retVal)
            {
                // deleteOriginalFile is true here, so an older archive with the same name is
                // replaced instead of failing the call.
                retVal = CreateZipFile(folderName, zipFileName, true, deleteEverythingElseInFolder, out eMsg);
            }

            Log.TraceEnd("Logic.Utility.Files", System.Reflection.MethodBase.GetCurrentMethod().Name, retVal, folderName, deleteEverythingElseInFolder);
            return retVal;
        }
        /// <summary>
        /// Create a ZIP file in the designated folder and will delete everything else in the folder.
        /// The zip file will be in the designated location and name.
        /// </summary>
        /// <param name="folderName"></param>
        /// <param name="fullZipFileName"></param>
        /// <param name="eMsg"></param>
        /// <returns></returns>
        public static bool CreateZipFile(string folderName, string fullZipFileName, out string eMsg)
        {
            // Replaces any existing archive and clears the rest of the folder.
            return CreateZipFile(folderName, fullZipFileName, true, true, out eMsg);
        }
        /// <summary>
        /// Create a ZIP file in the designated folder and optionally delete everything else in the folder.
        /// The zip file will be in the designated location and name.
        /// </summary>
        /// <param name="folderName"></param>
        /// <param name="fullZipFileName"></param>
        /// <param name="deleteEverythingElseInFolder"></param>
        /// <param name="eMsg"></param>
        /// <returns></returns>
        public static bool CreateZipFile(string folderName, string fullZipFileName, bool deleteEverythingElseInFolder, out string eMsg)
        {
            // Always replaces an existing archive at fullZipFileName; only the folder cleanup is
            // left to the caller.
            return CreateZipFile(folderName, fullZipFileName, true, deleteEverythingElseInFolder, out eMsg);
        }
        /// <summary>
        /// Does the actual zip file creation and all other methods call this method.
        /// </summary>
        /// <param name="folderName"></param>
        /// <param name="fullZipFileName"></param>
        /// <param name="deleteOriginalFile"></param>
        /// <param name="deleteEverythingElseInFolder"></param>
        /// <param name="eMsg"></param>
        /// <returns></returns>
        public static bool CreateZipFile(string folderName, string fullZipFileName, bool deleteOriginalFile, bool deleteEverythingElseInFolder, out string eMsg)
        {
            Log.TraceStart("Logic.Utility.Files", System.Reflection.MethodBase.GetCurrentMethod().Name, folderName, fullZipFileName, deleteOriginalFile, deleteEverythingElseInFolder);
            bool retVal = true;
            eMsg = "";

            #region Validation
            if (!System.IO.Directory.Exists(folderName))
            {
                retVal = false;
                eMsg = $"{Localizer.GetValue("FOLDER DOES NOT EXIST:")} {folderName}";
            }

            // Check for existing file.
            if (retVal)
            {
                // An existing archive is removed first when deleteOriginalFile is true. A false
                // return from DeleteFileSafe and an exception both end the call, with different
                // messages.
                if (System.IO.File.Exists(fullZipFileName))
                {
                    if (deleteOriginalFile)
                    {
                        // Delete existing zip file.
                        try
                        {
                            retVal = GARVAREN.Common.Files.DeleteFileSafe(fullZipFileName);
                            if (!retVal)
                            {
                                eMsg = $"{Localizer.GetValue("UNABLE TO DELETE FILE:")} {fullZipFileName}";
                            }
                        }
                        catch (Exception ex)
                        {
                            retVal = false;
                            eMsg = $"{Localizer.GetValue("UNABLE TO DELETE ZIP FILE:")} {fullZipFileName}. {Localizer.GetValue("PLEASE SEE THE LOG FOR MORE DETAILS.")}";
                            Log.WriteError(ex, $"Unable to delete file: {fullZipFileName}", "Logic.Utility.Files", System.Reflection.MethodBase.GetCurrentMethod().Name);
                        }
                    }
                    else
                    {
                        retVal = false;
                        eMsg = $"{Localizer.GetValue("FILE ALREADY EXISTS:")} {fullZipFileName}";
                    }
                }
            }
            #endregion

            if (retVal)
            {
                // Get temporary folder for zipping operation.
                string tempFolder = "";
                string zipFileName = System.IO.Path.GetFileName(fullZipFileName);

                // The archive is built as a file of the same name in the system temp folder, for
                // example %TEMP%\B123.ZIP, from a temporary mirror of folderName. Both sit outside
                // folderName, so the archive being written cannot become part of its own contents
                // even when fullZipFileName points into that folder.
                string tempZipFile = System.IO.Path.Combine(System.IO.Path.GetTempPath(), zipFileName);

                retVal = Data.General.CreateTempMirror(folderName, false, out tempFolder);
                if (retVal)
                {
                    // Delete the temporary zip file, if it exists.
                    if (System.IO.File.Exists(tempZipFile))
                    {
                        try
                        {
                            System.IO.File.Delete(tempZipFile);
                        }
                        catch (Exception ex)
                        {
                            retVal = false;
                            eMsg = $"{Localizer.GetValue("UNABLE TO DELETE ZIP FILE:")} {tempZipFile}. {Localizer.GetValue("PLEASE SEE THE LOG FOR MORE DETAILS.")}";
                            Log.WriteError(ex, $"Unable to delete zip file: {tempZipFile}", "Logic.Utility.Files", System.Reflection.MethodBase.GetCurrentMethod().Name);
                        }

                        // Verify that it doesn't exist
                        if (System.IO.File.Exists(tempZipFile))
                        {
                            retVal = false;
                            eMsg = $"{Localizer.GetValue("UNABLE TO DELETE ZIP FILE:")} {tempZipFile}.";
                        }
                    }
                }

                // Create the new zip file
                if (retVal)
                {
                    try
                    {
                        // This overload stores entries relative to the mirror folder without the
                        // folder itself as a root. An entry then reads sub/a.txt, not
                        // B123/sub/a.txt.
                        System.IO.Compression.ZipFile.CreateFromDirectory(tempFolder, tempZipFile);
                    }
                    catch (Exception ex)
                    {
                        retVal = false;
                        eMsg = $"{Localizer.GetValue("UNABLE TO CREATE ZIP FILE:")} {tempZipFile}. Please see the log for more details.";
                        Log.WriteError(ex, $"Unable to create zip file: {tempZipFile}", "Logic.Utility.Files", System.Reflection.MethodBase.GetCurrentMethod().Name);
                    }

                    if (retVal)
                    {
                        // Verify zip file was created.
                        if (!System.IO.File.Exists(tempZipFile))
                        {
                            retVal = false;
                            eMsg = $"{Localizer.GetValue("UNABLE TO CREATE ZIP FILE:")} {tempZipFile}.";
                        }
                        else
                        {
                            // Move it to the final location.
                            try
                            {
                                // The copy overwrites, which matters when fullZipFileName was kept
                                // because the earlier existence check happened before the temp
                                // work.
                                System.IO.File.Copy(tempZipFile, fullZipFileName, true);
                            }
                            catch (Exception ex)
                            {
                                retVal = false;
                                eMsg = $"{Localizer.GetValue("UNABLE TO COPY FILE:")} {tempZipFile} -> {fullZipFileName}. Please see the log for more details.";
                                Log.WriteError(ex, $"Unable to copy file: {tempZipFile} -> {fullZipFileName}", "Logic.Utility.Files", System.Reflection.MethodBase.GetCurrentMethod().Name);
                            }

                            if (retVal)
                            {
                                // Verify zip file was created.
                                if (!System.IO.File.Exists(fullZipFileName))
                                {
                                    retVal = false;
                                    eMsg = $"{Localizer.GetValue("UNABLE TO COPY FILE:")} {tempZipFile} -> {fullZipFileName}.";
                                }

                                // Delete the temporary zip file, ignore errors.
                                try
                                {
                                    // Cleanup failures here and for the temp folder are only
                                    // logged, so an archive that reached its final place still
                                    // counts as success.
                                    System.IO.File.Delete(tempZipFile);
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteError(ex, $"Unable to delete zip file: {tempZipFile}", "Logic.Utility.Files", System.Reflection.MethodBase.GetCurrentMethod().Name);
                                }

                                // Delete the temporary folder, ignore errors.
                                try
                                {
                                    System.IO.Directory.Delete(tempFolder, true);
                                }
                                catch (Exception ex)
                                {
                                    Log.WriteError(ex, $"Unable to delete temp folder: {tempFolder}", "Logic.Utility.Files", System.Reflection.MethodBase.GetCurrentMethod().Name);
                                }
                            }
                        }
                    }
                }
            }

            // The folder is cleared only after the archive is in place. Only top-level entries are
            // listed: subfolders are deleted recursively, and files are deleted except the archive
            // and anything IsSystemFile reports.
            if (retVal)
            {
                if (deleteEverythingElseInFolder)
                {
                    List<String> folders = new List<string> { };
                    List<String> files = new List<string> { };
                    DirectoryInfo dirInfo = new System.IO.DirectoryInfo(folderName);


                    foreach (DirectoryInfo dir in dirInfo.GetDirectories())
                    {
                        folders.Add(dir.FullName);
                    }
                    foreach (FileInfo fil in dirInfo.GetFiles())
                    {
                        // Don't delete the zip file itself.
                        if (fil.FullName.ToUpper() != fullZipFileName.ToUpper())
                        {
                            files.Add(fil.FullName);
                        }
                    }

                    #region Delete folders

                    foreach (string f in folders)
                    {
                        try
                        {
                            System.IO.Directory.Delete(f, true);
                        }
                        catch (Exception ex)
                        {
                            Log.WriteError(ex, $"Unable to delete sub directory: {f}", "Logic.Utility.Files", System.Reflection.MethodBase.GetCurrentMethod().Name);
                            // A failed delete overwrites eMsg but leaves retVal true, so the
                            // caller sees success with a warning. When several deletes fail, only
                            // the last message survives.
                            eMsg = $"{Localizer.GetValue("UNABLE TO DELETE SUB DIRECTORY:")} {f}. {ex.Message} {Localizer.GetValue("CHECK-IN WILL PROCEED REGARDLESS OF SAVE STATUS.")}";
                        }
                    }
                    #endregion

                    #region Delete files
                    foreach (string f in files)
                    {
                        // Leave system files in place.
                        if (PCBA.Data.General.IsSystemFile(f))
                        {
                            continue;
                        }
                        else
                        {
                            try
                            {
                                System.IO.File.Delete(f);
                            }
                            catch (Exception ex)
                            {
                                Log.WriteError(ex, $"Unable to delete file: {f}", "Logic.Utility.Files", System.Reflection.MethodBase.GetCurrentMethod().Name);
                                eMsg = $"{Localizer.GetValue("UNABLE TO DELETE FILE:")} {f}. {ex.Message} {Localizer.GetValue("CHECK-IN WILL PROCEED REGARDLESS OF SAVE STATUS.")}";
                            }
                        }
                    }
                    #endregion
                }
            }

            Log.TraceEnd("Logic.Utility.Files", System.Reflection.MethodBase.GetCurrentMethod().Name, retVal, folderName, fullZipFileName, deleteOriginalFile, deleteEverythingElseInFolder);
            return retVal;
        }

        /// <summary>
        /// Looks up the archive path from the document record and requires it to be non-blank,
        /// present on disk and ending in .ZIP in any case. It then extracts beside the archive.
        /// </summary>
        public static bool UnzipFile(long docUid, bool overwriteExistingFiles, out string errorMessage)
        {
            Log.TraceStart("Logic.Utility.Files", System.Reflection.MethodBase.GetCurrentMethod().Name, docUid, overwriteExistingFiles);
            bool retVal = true;
            errorMessage = "";

            string zipFileName = Database.GetFullFile(docUid);

            if (string.IsNullOrEmpty(zipFileName) || string.IsNullOrWhiteSpace(zipFileName))
            {
                retVal = false;
                errorMessage = Localizer.GetValue("UNABLE TO GET ZIP FILE FOR RECORD");
            }
            else
            {
                if (!System.IO.File.Exists(zipFileName))
                {
                    retVal = false;
                    errorMessage = $"{Localizer.GetValue("FILE DOES NOT EXIST:")} {zipFileName}";
                }
                else
                {
                    // The extension check upper-cases the name, so A.zip and A.Zip both pass.
                    if (!zipFileName.ToUpper().EndsWith(".ZIP"))
                    {
                        retVal = false;
                        errorMessage = $"{Localizer.GetValue("NOT A VALID ZIP FILE:")} {zipFileName}";
                    }
                }
            }

            if (retVal)
            {
                retVal = UnzipFile(zipFileName, overwriteExistingFiles, out errorMessage);
            }

            Log.TraceEnd("Logic.Utility.Files", System.Reflection.MethodBase.GetCurrentMethod().Name, retVal, docUid, overwriteExistingFiles);
            return retVal;
        }

        public static bool UnzipFile(string zipFileName, string destinationFolder, out string errorMessage)
        {
            // Existing files block extraction unless the caller uses an overload that enables
            // overwriting.
            return UnzipFile(zipFileName, destinationFolder, false, out errorMessage);
        }

        public static bool UnzipFile(string zipFileName, out string errorMessage)
        {
            return UnzipFile(zipFileName, false, out errorMessage);
        }
        public static bool UnzipFile(string zipFileName, bool overwriteExistingFiles, out string errorMessage)
        {
            // get the path where the file lives.
            string destinationFolder = System.IO.Path.GetDirectoryName(zipFileName);
            // Extracts into the archive's own folder, so C:\Jobs\B123\B123.ZIP goes into
            // C:\Jobs\B123.
            return UnzipFile(zipFileName, destinationFolder, overwriteExistingFiles, out errorMessage);
        }
        /// <summary>
        /// The bottom level function for unzip.
        /// </summary>
        /// <param name="zipFileName"></param>
        /// <param name="destinationFolder"></param>
        /// <param name="overwriteExistingFiles"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public static bool UnzipFile(string zipFileName, string destinationFolder, bool overwriteExistingFiles, out string errorMessage)
        {
            Log.TraceStart("Logic.Utility.Files", System.Reflection.MethodBase.GetCurrentMethod().Name, zipFileName, destinationFolder, overwriteExistingFiles);
            bool retVal = true;
            errorMessage = "";
            #region Validation

            if (!File.Exists(zipFileName))
            {
                retVal = false;
                errorMessage = $"{Localizer.GetValue("FILE DOES NOT EXIST:")} {zipFileName}";
                Log.WriteError($"File does not exist: {zipFileName}", "Logic.Utility.Files", System.Reflection.MethodBase.GetCurrentMethod().Name);
            }

            // The destination folder is not created here and must already exist.
            if (retVal && !Directory.Exists(destinationFolder))
            {
                retVal = false;
                errorMessage = $"{Localizer.GetValue("FOLDER DOES NOT EXIST:")} {destinationFolder}";
                Log.WriteError($"Folder does not exist: {destinationFolder}", "Logic.Utility.Files", System.Reflection.MethodBase.GetCurrentMethod().Name);
            }

            if (retVal)
            {
                // See if we will overwrite any files.
                List<string> existingFiles;
                // An archive that cannot be opened is reported as unreadable before anything on
                // disk is touched.
                if (!GetAllExistingFiles(destinationFolder, zipFileName, out existingFiles))
                {
                    retVal = false;
                    errorMessage = $"{Localizer.GetValue("UNABLE TO READ FILE:")} {zipFileName} {Localizer.GetValue("PLEASE SEE THE LOG FOR MORE DETAILS.")}";
                }
                else
                {
                    if (existingFiles.Count > 0)
                    {
                        if (!overwriteExistingFiles)
                        {
                            retVal = false;
                            // Every conflicting path is listed in the message, one per line, so
                            // the user sees what would be replaced.
                            errorMessage = $"{Localizer.GetValue("UNABLE TO UNZIP FILE:")} {zipFileName} {Localizer.GetValue("EXISTING FILES COULD BE OVERWRITTEN:")}{System.Environment.NewLine}{string.Join(System.Environment.NewLine, existingFiles.ToArray())}";
                            Log.WriteError($"Unable to unzip file: {zipFileName} Existing files could be overwritten:{System.Environment.NewLine}{string.Join(System.Environment.NewLine, existingFiles.ToArray())}", "Logic.Utility.Files", System.Reflection.MethodBase.GetCurrentMethod().Name);
                        }
                    }

                    // Delete existing files, if there are some.
                    if (retVal && existingFiles.Count > 0)
                    {
                        // Collects the paths that could not be removed, one per line, for the
                        // message shown after the loop.
                        System.Text.StringBuilder delFiles = new System.Text.StringBuilder("");
                        foreach (string f in existingFiles)
                        {
                            bool deleted = true;
                            try
                            {
                                System.IO.File.Delete(f);
                            }
                            catch (Exception ex)
                            {
                                deleted = false;
                                Log.WriteError(ex, $"Unable to delete existing file: {f}", "Logic.Utility.Files", System.Reflection.MethodBase.GetCurrentMethod().Name);
                            }
                            // A file that still exists after Delete returned normally is counted
                            // as not deleted.
                            if (deleted && System.IO.File.Exists(f)) deleted = false;
                            if (!deleted)
                            {
                                // no error message because this is been logged already.
                                retVal = false;
                                if (delFiles.ToString().Equals(""))
                                {
                                    delFiles.Append(f);
                                }
                                else
                                {
                                    delFiles.Append(System.Environment.NewLine + f);
                                }
                            }
                        }
                        // Deletion goes on through the whole list before failing, so files already
                        // removed stay removed when another one fails.
                        if (!retVal)
                        {
                            // Here we show the user what files were not deleted.
                            errorMessage = $"{Localizer.GetValue("UNABLE TO DELETE EXISTING FILES:")} {System.Environment.NewLine}{delFiles.ToString()}";
                            Log.WriteError($"Unable to delete existing files", "Logic.Utility.Files", System.Reflection.MethodBase.GetCurrentMethod().Name);
                        }
                    }
                }
            }
            #endregion

            if (retVal)
            {
                // Extract the files.

                try
                {
                    // The overload used here throws when a target file already exists, which is
                    // why conflicting files are deleted beforehand.
                    System.IO.Compression.ZipFile.ExtractToDirectory(zipFileName, destinationFolder);
                }
                catch (Exception ex)
                {
                    retVal = false;
                    errorMessage = $"{Localizer.GetValue("UNABLE TO EXTRACT ZIP FILE:")} {zipFileName}{System.Environment.NewLine}{ex.Message}";
                    Log.WriteError(ex, $"Unable to extract zip file: {zipFileName}", "Logic.Utility.Files", System.Reflection.MethodBase.GetCurrentMethod().Name);
                }

            }
            Log.TraceEnd("Logic.Utility.Files", System.Reflection.MethodBase.GetCurrentMethod().Name, zipFileName, destinationFolder, retVal, overwriteExistingFiles);
            return retVal;
        }

        #region Private Methods
        // Get the files that will be overwritten from the zip file.
        // NOTE: ZipArchiveEntry.FullName uses forward slashes, so they are replaced by backslashes before comparing.
        private static bool GetAllExistingFiles(string destinationFolder, string zipFileName, out List<string> existingFiles)
        {
            // The returned list holds paths as GetFiles gives them, and the caller deletes those
            // paths.
            Log.TraceStart("Logic.Utility.Files", System.Reflection.MethodBase.GetCurrentMethod().Name, destinationFolder, zipFileName);
            bool retVal = true;
            existingFiles = new List<string>();

            List<string> destinationFiles = PCBA.Data.General.GetFiles(new DirectoryInfo(destinationFolder), true);

            // An empty destination needs no archive read, so the result is true with an empty list
            // even if the archive could not be opened.
            if (destinationFiles.Count > 0)
            {
                List<string> incomingZipFiles;
                if (GetFilesThatWillBeExtracted(destinationFolder, zipFileName, out incomingZipFiles))
                {
                    foreach (string f in destinationFiles)
                    {
                        // List.Contains compares exactly, and the incoming list is upper-cased. A
                        // destination path is therefore reported only when GetFiles yields it in
                        // the same upper-cased full form.
                        if (incomingZipFiles.Contains(f)) existingFiles.Add(f);
                    }
                }
                else
                {
                    retVal = false;
                }
            }
            
            Log.TraceEnd("Logic.Utility.Files", System.Reflection.MethodBase.GetCurrentMethod().Name, retVal, existingFiles.Count, destinationFolder, zipFileName);
            return retVal;
        }
        private static bool GetFilesThatWillBeExtracted(string destinationFolder, string zipFileName, out List<string> files)
        {
            Log.TraceStart("Logic.Utility.Files", System.Reflection.MethodBase.GetCurrentMethod().Name, destinationFolder, zipFileName);
            bool retVal = true;
            files = new List<string>();

            try
            {

                // The using block closes the archive, so the file is not held open when
                // ExtractToDirectory opens it afterwards.
                using (ZipArchive archive = System.IO.Compression.ZipFile.OpenRead(zipFileName))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        string entryName = entry.FullName;
                        // Entries ending in "/" are folder entries and are skipped. With
                        // C:\Jobs\B123, the entry sub/a.txt becomes C:\JOBS\B123\SUB\A.TXT.
                        if (!entryName.EndsWith("/"))
                            files.Add(System.IO.Path.Combine(destinationFolder.ToUpper(), entryName.Replace("/", "\\").ToUpper()));
                    }
                }
            }
            catch (Exception ex)
            {
                // The list may hold a partial result here, but the caller does not use the list
                // when this returns false.
                retVal = false;
                Log.WriteError(ex, $"Unable to read zip file: {zipFileName}", "Logic.Utility.Files", System.Reflection.MethodBase.GetCurrentMethod().Name);
            }
            Log.TraceEnd("Logic.Utility.Files", System.Reflection.MethodBase.GetCurrentMethod().Name, retVal, files.Count(), destinationFolder, zipFileName);
            return retVal;
        }

        #endregion
    }

}
