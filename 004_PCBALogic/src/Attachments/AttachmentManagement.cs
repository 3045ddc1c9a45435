/*
 * Moves user-chosen files into the configured attachment store and registers them against a
 * document, and later moves attachments of superseded revisions into an archive store while
 * repointing their DBW_ATTACHMENTS rows. AddAttachment drives the add path. Each file picked in
 * the dialog is checked by AllowedToAttachThisFile, given a target path by GetNewFileName, moved
 * there by CopyThisFile (copy, then delete the source) and registered through the AttachThis shell
 * command. ArchiveAttachments drives the archive path: it reuses GetNewFileName with archiving set
 * and CopyThisFile, then rewrites each row's directory and name. All state lives in the option,
 * logging, database and localization singletons reached through the static properties, and both
 * paths end with a browser refresh.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using SharedCode;

namespace PCBA.Logic.Attachments
{
    public static class AttachmentManagement
    {
        #region Properties
        /// <summary>
        /// Each of these properties reads its singleton's Instance on every access, so the class
        /// keeps no state of its own and every call uses whatever options, logger and database
        /// connection are current at that moment.
        /// </summary>
        private static PCBA.Data.Options.GlobalOptions opts { get { return PCBA.Data.Options.GlobalOptions.Instance; } }
        private static GARVAREN.Common.Logging.ILogger Log { get { return PCBA.Data.Logging.AppLogger.Instance.Logger; } }
        private static IDatabaseConnection DBConnection { get { return PCBA.Data.Database.DBConnection.Instance.Database; } }
        public static PCBA.Data.Localization.AppLocalization Localizer { get { return PCBA.Data.Localization.AppLocalization.Instance; } }
        #endregion

        #region methods
        /// <summary>
        /// Lets the user pick one or more files and attaches each to document docUid. Files are
        /// handled one at a time, and a failure on one is logged without stopping the rest. Nothing
        /// is done if the dialog is cancelled.
        /// </summary>
        public static void AddAttachment( long docUid )
        {
            #region trace
            Log.TraceStart( "Logic.Attachments.AttachmentManagement",
                            System.Reflection.MethodBase.GetCurrentMethod().Name
                            , new object[] { docUid } );
            #endregion

            // The dialog opens in an Attachments subfolder of the local cache, which is created on
            // demand so that the initial directory exists.
            string attCache = Path.Combine( opts.GetFullLocalCacheFolder(), "Attachments" );
            if( !Directory.Exists( attCache ) )
            {
                try
                {
                    Directory.CreateDirectory( attCache );
                }
                catch( Exception ex )
                {
                    Log.WriteError( ex, "Failed to create attachments directory: " + attCache
                        , "Logic.Attachments.AttachmentManagement", System.Reflection.MethodBase.GetCurrentMethod().Name );
                    // If the folder cannot be created, the dialog starts on the C: drive instead
                    // so the user can still browse; the error has already been logged above.
                    attCache = "C:";
                }
            }


            using( OpenFileDialog dialog = new OpenFileDialog() )
            {
                dialog.InitialDirectory = attCache;
                // The filter string comes straight from the options, so it must follow the
                // OpenFileDialog Filter format of description|pattern pairs, or setting it throws.
                dialog.Filter = opts.GetAttachmentFileTypes();
                dialog.Multiselect = true;
                if( dialog.ShowDialog() == DialogResult.OK )
                {
                    foreach( var file in dialog.FileNames )
                    {
                        // Each selected file is validated, moved into the attachment store and
                        // attached; the picked original is deleted after a successful copy.
                        AddThisAttachment( docUid, file );
                    }

                    // The browser is refreshed once after the whole batch, even when some files
                    // were rejected, so it shows every attachment that did succeed.
                    SharedCode.MyMwPdmApi.RefreshBrowser();
                }
            }

            #region trace
            Log.TraceEnd( "Logic.Attachments.AttachmentManagement",
                            System.Reflection.MethodBase.GetCurrentMethod().Name
                            , new object[] { docUid } );
            #endregion
        }

        // pass filePath here in case of script output
        private static string GetNewFileName( long prjUid, string filePath, bool archiving )
        {
            #region trace
            Log.TraceStart( "Logic.Attachments.AttachmentManagement"
                            , System.Reflection.MethodBase.GetCurrentMethod().Name
                            , new object[] { prjUid, filePath, archiving } );
            #endregion

            // An empty string is the failure value for every branch below. Callers test for "" and
            // skip the copy, so any path that cannot be built must leave fullFile empty.
            string fullFile = "";

            // Only the name part of filePath is kept. The source directory has no role in the
            // target path except in the script branch, which receives filePath whole.
            string fileName = Path.GetFileName( filePath );
            if( !string.IsNullOrEmpty( fileName ) )
            {
                string attFldr = opts.AttachmentsFolder;

                // Archiving swaps only the root folder; the sub-folder rules below apply to both
                // roots alike.
                if( archiving )
                {
                    attFldr = opts.ArchiveAttachmentsFolder;
                }


                // Example: with root D:\Att and source C:\In\a.pdf, ByPcbaNumber with document id
                // AB12 gives D:\Att\AB12\a.pdf, while the default branch gives D:\Att\a.pdf.
                switch( opts.AttachmentSubFolder )
                {
                    case Data.Enums.AttachmentSubFolderOption.ByPcbaNumber:

                        // The sub-folder is the document's own id field value, read from the
                        // database on each call. An empty id cannot form a folder, so the branch
                        // fails with an empty result.
                        string pcbaId = DBConnection.GetDocumentValue( prjUid, SharedCode.Localizer.IdField );
                        if( pcbaId != "" )
                        {
                            attFldr = Path.Combine( attFldr, pcbaId );
                            fullFile = Path.Combine( attFldr, fileName );
                            Log.WriteDebug( "PCBA Full File Name: " + fullFile, "Logic.Attachments.AttachmentManagement", System.Reflection.MethodBase.GetCurrentMethod().Name );
                        }
                        else
                        {
                            Log.WriteError( "Invalid sub folder for " + filePath + ": " + pcbaId
                                , "Logic.Attachments.AttachmentManagement", System.Reflection.MethodBase.GetCurrentMethod().Name );
                            fullFile = "";
                        }

                        break;
                    case Data.Enums.AttachmentSubFolderOption.CustomScript:

                        // The script receives the document uid, the full source path and the
                        // archiving flag, and it decides the target itself; attFldr and fileName
                        // are not used in this branch.
                        var scriptMan = new Data.CustomScripts.OnAddPcbaAttachment( prjUid, filePath, archiving );
                        scriptMan.ExecuteScript();
                        if( scriptMan.OutputValues.Count > 0 )
                        {
                            foreach( var opt in scriptMan.OutputValues )
                            {
                                // Keys are compared upper-cased, so the script may emit
                                // @new_file_path in any case. The first matching key wins and any
                                // later one is ignored.
                                if( opt.Key.ToUpper() == "@NEW_FILE_PATH" )
                                {
                                    fullFile = opt.Value;
                                    break;
                                }
                            }
                            // A script that ran and produced outputs, but none named
                            // @NEW_FILE_PATH or only an empty value for it, leaves fullFile empty,
                            // so the file is not moved.
                            if( fullFile == "" )
                            {
                                Log.WriteError( "OnAddPcbaAttachment script did not output path for: " + filePath
                                            , "Logic.Attachments.AttachmentManagement", System.Reflection.MethodBase.GetCurrentMethod().Name );
                            }
                            else
                            {
                                Log.WriteDebug( "Script Full File Name: " + fullFile, "Logic.Attachments.AttachmentManagement", System.Reflection.MethodBase.GetCurrentMethod().Name );
                            }
                        }
                        else
                        {
                            Log.WriteError( "OnAddPcbaAttachment script did not output anything for: " + filePath
                                        , "Logic.Attachments.AttachmentManagement", System.Reflection.MethodBase.GetCurrentMethod().Name );
                        }

                        break;
                    default:

                        // The default is a flat store where every attachment lands directly in the
                        // root folder. Two files with the same name therefore meet there, and the
                        // later copy fails in CopyThisFile.
                        fullFile = Path.Combine( attFldr, fileName );
                        Log.WriteDebug( "Default Full File Name: " + fullFile, "Logic.Attachments.AttachmentManagement", System.Reflection.MethodBase.GetCurrentMethod().Name );
                        break;
                }

            }
            else
            {
                // Path.GetFileName returns an empty string for a path ending in a separator and
                // null for null input; both cases end up here.
                Log.WriteError( "Invalid file name: " + filePath
                    , "Logic.Attachments.AttachmentManagement", System.Reflection.MethodBase.GetCurrentMethod().Name );
            }

            #region trace
            Log.TraceEnd( "Logic.Attachments.AttachmentManagement"
                            , System.Reflection.MethodBase.GetCurrentMethod().Name
                            , new object[] { prjUid, filePath, archiving, fullFile } );
            #endregion
            return fullFile;
        }

        /// <summary>
        /// Runs the add pipeline for one file: existence check, naming rules, target path, move,
        /// then registration. Each stage runs only if the previous one succeeded, and every failure
        /// is logged rather than thrown.
        /// </summary>
        private static void AddThisAttachment( long docUid, string filePath )
        {
            #region trace
            Log.TraceStart( "Logic.Attachments.AttachmentManagement"
                            , System.Reflection.MethodBase.GetCurrentMethod().Name
                            , new object[] { docUid, filePath } );
            #endregion

            // File.Exists is also false for a directory or a path the process cannot read, so
            // those are reported as missing too.
            if( File.Exists( filePath ) )
            {
                // This check can show a modal message box to the user for a rejected file.
                if( AllowedToAttachThisFile( docUid, filePath ) )
                {
                    string fileName = Path.GetFileName( filePath );
                    if( !string.IsNullOrEmpty( fileName ) )
                    {
                        // get the final full path and file
                        string fullFile = GetNewFileName( docUid, filePath, false );

                        // copy the file here
                        if( fullFile != "" && CopyThisFile( filePath, fullFile, true ) )
                        {
                            // Registration uses the new path in the store rather than the picked
                            // path, because CopyThisFile was told to delete the original.
                            AttachThis( docUid, fullFile );
                        }
                    }
                }
                else
                {
                    Log.WriteError( "Not allowed to attach this file: " + filePath, "Logic.Attachments.AttachmentManagement", System.Reflection.MethodBase.GetCurrentMethod().Name );
                }

            }
            else
            {
                Log.WriteError( "File does not exist: " + filePath, "Logic.Attachments.AttachmentManagement", System.Reflection.MethodBase.GetCurrentMethod().Name );
            }

            #region trace
            Log.TraceEnd( "Logic.Attachments.AttachmentManagement"
                            , System.Reflection.MethodBase.GetCurrentMethod().Name
                            , new object[] { docUid, filePath } );
            #endregion
        }

        /// <summary>
        /// Applies the two optional naming rules in order and returns false at the first one the
        /// name breaks. Because the second check is skipped once ok is false, the user sees at most
        /// one message box per file. With both options off, every file passes.
        /// </summary>
        private static bool AllowedToAttachThisFile( long docUid, string filePath )
        {
            #region trace

            Log.TraceStart( "Logic.Attachments.AttachmentManagement", System.Reflection.MethodBase.GetCurrentMethod().Name
                , new object[] { docUid, filePath } );

            #endregion

            bool ok = true;

            if( opts.RequireAttachmentsToBeginWithProjectNumber )
            {
                // Only the file name is tested, so a matching folder name elsewhere in the path
                // does not count.
                if( !FileNameBeginsWithProjectNumber( docUid, Path.GetFileName( filePath ) ) )
                {
                    string title = Localizer.GetValue( "ERROR" );
                    var builder = new System.Text.StringBuilder( "" );
                    builder.AppendLine( Localizer.GetValue( "THE FOLLOWING FILE WILL NOT BE ATTACHED:" ) );
                    builder.AppendLine( Environment.NewLine );
                    builder.AppendLine( filePath );
                    builder.AppendLine( Environment.NewLine );
                    builder.AppendLine( Localizer.GetValue( "THE FILE DOES NOT MEET THE REQUIREMENT:" ) );
                    builder.AppendLine( Environment.NewLine );
                    builder.AppendLine( Localizer.GetValue( "ATTACHMENT FILE NAME MUST BEGIN WITH PCBA, PCB OR SCHEMATIC NUMBER" ) );
                    MessageBox.Show( builder.ToString(), title, MessageBoxButtons.OK, MessageBoxIcon.Error );
                    ok = false;
                }
            }

            if( ok && opts.RequireAttachmentsToEndWithRevision )
            {
                if( !FileNameEndsWithRevision( docUid, Path.GetFileName( filePath ) ) )
                {
                    string title = Localizer.GetValue( "ERROR" );
                    var builder = new System.Text.StringBuilder( "" );
                    builder.AppendLine( Localizer.GetValue( "THE FOLLOWING FILE WILL NOT BE ATTACHED:" ) );
                    builder.AppendLine( Environment.NewLine );
                    builder.AppendLine( filePath );
                    builder.AppendLine( Environment.NewLine );
                    builder.AppendLine( Localizer.GetValue( "THE FILE DOES NOT MEET THE REQUIREMENT:" ) );
                    builder.AppendLine( Environment.NewLine );
                    builder.AppendLine( Localizer.GetValue( "ATTACHMENT FILE NAME MUST END WITH . AND REVISION" ) );
                    MessageBox.Show( builder.ToString(), title, MessageBoxButtons.OK, MessageBoxIcon.Error );
                    ok = false;
                }
            }

            #region end

            Log.TraceEnd( "Logic.Attachments.AttachmentManagement", System.Reflection.MethodBase.GetCurrentMethod().Name
                , new object[] { docUid, filePath, ok } );

            #endregion

            return ok;
        }

        /// <summary>
        /// Passes if the file name starts with any of the document's PCBA, schematic or PCB
        /// numbers, compared without case. Each number is read from the field named in the options.
        /// An empty value is skipped, because StartsWith("") would match every name. Example: PCBA
        /// number ab12 and file AB12-top.pdf pass.
        /// </summary>
        private static bool FileNameBeginsWithProjectNumber( long docUid, string fileName )
        {
            #region trace

            Log.TraceStart( "Logic.Attachments.AttachmentManagement", System.Reflection.MethodBase.GetCurrentMethod().Name
                , new object[] { docUid, fileName } );

            #endregion

            bool ok = false;

            // All three database reads happen every time, even when the first number would already
            // match.
            string pcbaNumber = DBConnection.GetDocumentValue( docUid, opts.PcbaField );
            string schemaNumber = DBConnection.GetDocumentValue( docUid, opts.SchemaField );
            string pcbNumber = DBConnection.GetDocumentValue( docUid, opts.PcbField );

            if( pcbaNumber != "" && fileName.ToUpper().StartsWith( pcbaNumber.ToUpper() ) )
            {
                ok = true;
            }
            if( !ok && schemaNumber != "" && fileName.ToUpper().StartsWith( schemaNumber.ToUpper() ) )
            {
                ok = true;
            }
            if( !ok && pcbNumber != "" && fileName.ToUpper().StartsWith( pcbNumber.ToUpper() ) )
            {
                ok = true;
            }

            #region end

            Log.TraceEnd( "Logic.Attachments.AttachmentManagement", System.Reflection.MethodBase.GetCurrentMethod().Name
                , new object[] { docUid, fileName, ok } );

            #endregion

            return ok;
        }

        /// <summary>
        /// The extension is stripped first, and the remaining name must end with a dot followed by
        /// the revision, compared without case. Example: with revision B, file AB12.b.pdf gives
        /// base AB12.b, which ends with .B and passes, while AB12B.pdf fails. An empty revision
        /// always fails.
        /// </summary>
        private static bool FileNameEndsWithRevision( long docUid, string fileName )
        {
            #region trace

            Log.TraceStart( "Logic.Attachments.AttachmentManagement", System.Reflection.MethodBase.GetCurrentMethod().Name
                , new object[] { docUid, fileName } );

            #endregion

            bool ok = false;

            // The revision field name comes from SharedCode.Localizer, not from the options like
            // the number fields in FileNameBeginsWithProjectNumber.
            string revNumber = DBConnection.GetDocumentValue( docUid, SharedCode.Localizer.RevField );
            string baseFileName = Path.GetFileNameWithoutExtension( fileName );

            if( revNumber != "" && baseFileName.ToUpper().EndsWith( "." + revNumber.ToUpper() ) )
            {
                ok = true;
            }

            #region end

            Log.TraceEnd( "Logic.Attachments.AttachmentManagement", System.Reflection.MethodBase.GetCurrentMethod().Name
                , new object[] { docUid, fileName, ok } );

            #endregion

            return ok;
        }

        /// <summary>
        /// Makes sure the folder that will hold fullFile exists, creating all missing levels. It
        /// returns false only when creation throws, which CopyThisFile treats as a failed copy.
        /// </summary>
        private static bool CheckDirectory( string fullFile )
        {
            #region trace

            Log.TraceStart( "Logic.Attachments.AttachmentManagement", System.Reflection.MethodBase.GetCurrentMethod().Name
                , new object[] { fullFile } );

            #endregion

            bool ok = true;

            string attFldr = Path.GetDirectoryName( fullFile );
            if( !Directory.Exists( attFldr ) )
            {
                try
                {
                    Directory.CreateDirectory( attFldr );
                }
                catch( Exception ex )
                {
                    ok = false;
                    Log.WriteError( ex, "Failed to create directory: " + attFldr
                        , "Logic.Attachments.AttachmentManagement", System.Reflection.MethodBase.GetCurrentMethod().Name );
                }
            }

            #region end

            Log.TraceEnd( "Logic.Attachments.AttachmentManagement", System.Reflection.MethodBase.GetCurrentMethod().Name
                , new object[] { fullFile, ok } );

            #endregion


            return ok;
        }

        /// <summary>
        /// Copies origFile to newFile and, when deleteOriginal is set, removes the source, so the
        /// net effect is a move. The result is whether the copy succeeded. Both callers here pass
        /// true.
        /// </summary>
        private static bool CopyThisFile( string origFile, string newFile, bool deleteOriginal )
        {
            #region trace
            Log.TraceStart( "Logic.Attachments.AttachmentManagement"
                            , System.Reflection.MethodBase.GetCurrentMethod().Name
                            , new object[] { origFile, newFile } );
            #endregion

            bool ok = true;

            // Paths that differ only in case count as the same file. Nothing is copied or deleted
            // and ok stays true, so the caller still attaches or updates using that path; deleting
            // here would remove the only copy.
            if( origFile.ToUpper() != newFile.ToUpper() )
            {

                //Check directory
                if( CheckDirectory( newFile ) )
                {
                    try
                    {
                        // File.Copy is called without overwrite, so an existing target makes it
                        // throw. The error is logged and false is returned, leaving both files as
                        // they were.
                        File.Copy( origFile, newFile );
                    }
                    catch( Exception ex )
                    {
                        ok = false;
                        Log.WriteError( ex, "Failed to copy file: " + origFile + " to " + newFile
                            , "Logic.Attachments.AttachmentManagement", System.Reflection.MethodBase.GetCurrentMethod().Name );
                    }


                    // The non-short-circuit & gives the same result as && here, because both
                    // operands are plain bools.
                    if( ok & deleteOriginal )
                    {
                        // try to delete the original
                        try
                        {
                            // A failed delete is only logged. ok stays true, so the caller goes on
                            // to attach or update the database while the source file still exists.
                            File.Delete( origFile );
                        }
                        catch( Exception ex )
                        {
                            Log.WriteError( ex, "Failed to delete file: " + origFile
                            , "Logic.Attachments.AttachmentManagement", System.Reflection.MethodBase.GetCurrentMethod().Name );
                        }
                    }
                }
                else
                {
                    ok = false;
                }
            }
            #region trace
            Log.TraceEnd( "Logic.Attachments.AttachmentManagement"
                            , System.Reflection.MethodBase.GetCurrentMethod().Name
                            , new object[] { origFile, newFile, ok } );
            #endregion
            return ok;
        }

        /// <summary>
        /// Registers the file with the document by running the AddAttachment shell command with the
        /// path and the uid as text. A false result is only logged, so the copied file stays in the
        /// store without an attachment record.
        /// </summary>
        private static void AttachThis( long docUid, string filePath )
        {
            #region trace
            Log.TraceStart( "Logic.Attachments.AttachmentManagement"
                            , System.Reflection.MethodBase.GetCurrentMethod().Name
                            , new object[] { docUid, filePath } );
            #endregion
            // do the attachment
            bool ok = MyMwPdmApi.CallCommandShell( "AddAttachment", new string[] { filePath, docUid.ToString() } );
            if( !ok )
            {
                Log.WriteError( "Failed to attach file: " + filePath + ": " + docUid.ToString()
                    , "Logic.Attachments.AttachmentManagement", System.Reflection.MethodBase.GetCurrentMethod().Name );
            }

            #region trace
            Log.TraceEnd( "Logic.Attachments.AttachmentManagement"
                            , System.Reflection.MethodBase.GetCurrentMethod().Name
                            , new object[] { docUid, filePath } );
            #endregion
        }

        /// <summary>
        /// Archives every attachment of docUid whose stored revision is set and differs from the
        /// document's current revision. Each file is moved to the archive root and its row is
        /// updated.
        /// </summary>
        public static void ArchiveAttachments( long docUid )
        {
            #region trace
            Log.TraceStart( "Logic.Attachments.AttachmentManagement"
                            , System.Reflection.MethodBase.GetCurrentMethod().Name
                            , new object[] { docUid } );
            #endregion

            // get all the attachment file names and file directories
            string revNumber = DBConnection.GetDocumentValue( docUid, SharedCode.Localizer.RevField );
            // Directory and file name are concatenated in SQL, so each result is a full path. This
            // relies on the stored directory ending with a separator, which ArchiveThisAttachment
            // keeps by appending one. Example: D:\Att\ plus a.pdf gives D:\Att\a.pdf. Quotes in
            // the revision are doubled so it fits in the literal.
            string sql = string.Format( "SELECT {0}+{1} FROM DBW_ATTACHMENTS WHERE {2} = {3} AND {4} IS NOT NULL AND {5} NOT LIKE '{6}'"
                                        , SharedCode.Localizer.FileDirectoryField
                                        , SharedCode.Localizer.FileNameField
                                        , SharedCode.Localizer.DocUidField, docUid
                                        , SharedCode.Localizer.RevField
                                        , SharedCode.Localizer.RevField, revNumber.Replace( "'", "''" ) );
            // Rows whose revision matches the current one, and rows with no revision, stay where
            // they are.
            List<string> attachNames = DBConnection.GetAllValues( sql );

            // archive each one
            foreach( string file in attachNames )
            {
                // Each file is handled on its own; a failure leaves that row unchanged and the
                // loop continues.
                ArchiveThisAttachment( docUid, file );
            }

            // refresh
            if( attachNames.Count > 0 )
            {
                SharedCode.MyMwPdmApi.RefreshBrowser();
            }

            #region trace
            Log.TraceEnd( "Logic.Attachments.AttachmentManagement"
                            , System.Reflection.MethodBase.GetCurrentMethod().Name
                            , new object[] { docUid } );
            #endregion
        }

        /// <summary>
        /// fullFile is the path built from the row's directory and file name. It serves both as the
        /// copy source and as the key for finding that row again in the UPDATE.
        /// </summary>
        private static void ArchiveThisAttachment( long docUid, string fullFile )
        {
            #region trace
            Log.TraceStart( "Logic.Attachments.AttachmentManagement"
                            , System.Reflection.MethodBase.GetCurrentMethod().Name
                            , new object[] { docUid, fullFile } );
            #endregion

            // get the new fullpath
            string newFullFile = GetNewFileName( docUid, fullFile, true );

            // The row is rewritten only after the copy succeeded, so a failed move leaves the
            // database pointing at the file's old place.
            if( newFullFile != "" && CopyThisFile( fullFile, newFullFile, true ) )
            {
                // Directory and name are split back out because the table stores them in separate
                // columns.
                string newFolder = Path.GetDirectoryName( newFullFile );
                string newFileName = Path.GetFileName( newFullFile );

                // update the database                
                string sql = "UPDATE DBW_ATTACHMENTS SET " + SharedCode.Localizer.FileDirectoryField + " = '"
                                + newFolder.Replace( "'", "''" ) + @"\"
                                + string.Format( "', {0} = '{1}' WHERE {2} = {3} AND {4} + {5} = '{6}'"
                                                    , SharedCode.Localizer.FileNameField, newFileName.Replace( "'", "''" )
                                                    , SharedCode.Localizer.DocUidField, docUid
                                                    , SharedCode.Localizer.FileDirectoryField
                                                    , SharedCode.Localizer.FileNameField
                                                    , fullFile.Replace( "'", "''" ) );
                // The new directory is stored with a trailing backslash, because
                // Path.GetDirectoryName drops it and the SELECT in ArchiveAttachments joins
                // directory and name without a separator. The WHERE clause uses the same join, so
                // it matches the row by its old full path.
                DBConnection.ExecuteCommand( sql );
            }


            #region trace
            Log.TraceEnd( "Logic.Attachments.AttachmentManagement"
                            , System.Reflection.MethodBase.GetCurrentMethod().Name
                            , new object[] { docUid, fullFile } );
            #endregion
        }



        //old archive
        public static void ArchiveAttachments_old( long docUid )
        {
            #region trace
            Log.TraceStart( "Logic.Attachments.AttachmentManagement"
                            , System.Reflection.MethodBase.GetCurrentMethod().Name
                            , new object[] { docUid } );
            #endregion
            string pcbaId = DBConnection.GetDocumentValue( docUid, SharedCode.Localizer.IdField );

            // Moves attachments flat into the archive root with File.Move, with no sub-folders or
            // scripts. It only touches rows whose directory is exactly the attachment root plus a
            // backslash.
            string arvFldr = opts.ArchiveAttachmentsFolder;

            if( !Directory.Exists( arvFldr ) )
            {
                try
                {
                    Directory.CreateDirectory( arvFldr );
                }
                catch( Exception ex )
                {
                    Log.WriteError( ex, "Failed to create archive directory: " + arvFldr
                        , "Logic.Attachments.AttachmentManagement", System.Reflection.MethodBase.GetCurrentMethod().Name );
                }
            }

            // Existence is checked again rather than trusting the create call, so a failed
            // creation skips all work but still reaches the trace end.
            if( Directory.Exists( arvFldr ) )
            {
                string attFldr = opts.AttachmentsFolder;
                string revNumber = DBConnection.GetDocumentValue( docUid, SharedCode.Localizer.RevField );

                // The quoted directory literal is split between the format string and the
                // concatenation after it: {4} opens it, and the appended backslash and quote close
                // it. The revision filter is then added as in ArchiveAttachments.
                string sql = string.Format( "SELECT {0} FROM DBW_ATTACHMENTS WHERE {1} = {2} AND {3} = '{4}"
                                            , SharedCode.Localizer.FileNameField, SharedCode.Localizer.DocUidField, docUid
                                            , SharedCode.Localizer.FileDirectoryField
                                            , attFldr.Replace( "'", "''" ) ) + @"\' AND " + SharedCode.Localizer.RevField + " NOT LIKE '" + revNumber.Replace( "'", "''" ) + "'";
                List<string> attachNames = DBConnection.GetAllValues( sql );

                foreach( string attachName in attachNames )
                {
                    bool ok = false;
                    string curFullFile = Path.Combine( attFldr, attachName );
                    string newFullFile = Path.Combine( arvFldr, attachName );

                    if( File.Exists( curFullFile ) )
                    {
                        try
                        {
                            // An existing archive file is never overwritten. The row keeps the old
                            // directory and an error is logged.
                            if( !File.Exists( newFullFile ) )
                            {
                                File.Move( curFullFile, newFullFile );
                                // Existence is checked after the move to confirm it before the row
                                // is touched.
                                if( File.Exists( newFullFile ) )
                                {
                                    ok = true;
                                    Log.WriteDebug( "Archived file: " + curFullFile + " to " + newFullFile, "Logic.Attachments.AttachmentManagement", System.Reflection.MethodBase.GetCurrentMethod().Name );
                                }
                                else
                                {
                                    Log.WriteError( "Failed to archive file: " + curFullFile + " to " + newFullFile
                                        , "Logic.Attachments.AttachmentManagement", System.Reflection.MethodBase.GetCurrentMethod().Name );
                                }
                            }
                            else
                            {
                                Log.WriteError( "Archive file already exists: " + newFullFile
                                    , "Logic.Attachments.AttachmentManagement", System.Reflection.MethodBase.GetCurrentMethod().Name );
                            }

                        }
                        catch( Exception ex )
                        {
                            Log.WriteError( ex, "Failed to archive file: " + curFullFile
                                , "Logic.Attachments.AttachmentManagement", System.Reflection.MethodBase.GetCurrentMethod().Name );
                        }
                    }
                    else
                    {
                        Log.WriteError( "File does not exist: " + curFullFile, "Logic.Attachments.AttachmentManagement", System.Reflection.MethodBase.GetCurrentMethod().Name );
                    }

                    if( ok )
                    {
                        string sql2 = "UPDATE DBW_ATTACHMENTS SET " + SharedCode.Localizer.FileDirectoryField + " = '"
                                            + arvFldr.Replace( "'", "''" ) + @"\"
                                            + string.Format( "' WHERE {0} = {1} AND {2} = '{3}'"
                                                            , SharedCode.Localizer.DocUidField, docUid
                                                            , SharedCode.Localizer.FileNameField, attachName.Replace( "'", "''" ) );
                        // Only the directory column changes, since the file keeps its name; the
                        // row is found by document uid and file name alone.
                        DBConnection.ExecuteCommand( sql2 );
                    }


                }
                // refresh
                MyMwPdmApi.RefreshBrowser();
            }

            #region trace
            Log.TraceEnd( "Logic.Attachments.AttachmentManagement"
                            , System.Reflection.MethodBase.GetCurrentMethod().Name
                            , new object[] { docUid } );
            #endregion
        }
        #endregion

    }
}
