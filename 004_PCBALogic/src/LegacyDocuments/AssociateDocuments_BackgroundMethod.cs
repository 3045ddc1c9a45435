/*
 * Runs as a background job that links legacy documents to a PCBA project document. For each field
 * and id pair, it writes the id into that field of the project row and moves every matching legacy
 * document's attachments onto the project. It then freezes the legacy document into the obsolete
 * state and, depending on the options, rewrites its description and runs a post-event script.
 * DoWork walks the pairs and drives the main progress bar, while AssociateThisDocument drives the
 * secondary bar per pair and throws on failure. DoWork turns each exception into AllOk set to
 * false plus a line in ErrorMessage. The description text is built once in DoWork and shared
 * through a field, so it must be set before any document is processed.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using PCBA.Data.Options;
using PCBA.Data.Database;
using PCBA.Data.Logging;
using PCBA.Data.Localization;
using PCBA.Data.BackgroundMethods;
using PCBA.Data.CustomScripts;

using GARVAREN.Common.Logging;

namespace PCBA.Logic.LegacyDocuments
{
    public class AssociateDocuments_BackgroundMethod : BackgroundMethod
    {
        #region variables

        /// <summary>
        /// Uid of the project row that receives the ids and the attachments; it does not change
        /// during the job.
        /// </summary>
        private long PcbaProjectUid;
        private AppLocalization Localizer { get { return AppLocalization.Instance; } }
        private GlobalOptions opts { get { return GlobalOptions.Instance; } }
        private ILogger Log { get { return AppLogger.Instance.Logger; } }
        private IDatabaseConnection DBConnection { get { return PCBA.Data.Database.DBConnection.Instance.Database; } }

        /// <summary>
        /// The key is the name of the project column to set. The value is the legacy document id
        /// written into that column and used to look up the legacy rows.
        /// </summary>
        private Dictionary<string, string> DocumentsToAssociate { get; set; }
        /// <summary>
        /// Stays empty unless the description option is on, in which case DoWork fills it once per
        /// run.
        /// </summary>
        private string legacyDescription = "";

        #endregion

        #region constructor

        public AssociateDocuments_BackgroundMethod( long pcbaProjectUid, Dictionary<string, string> documentsToAssociate )
        {
            PcbaProjectUid = pcbaProjectUid;
            DocumentsToAssociate = documentsToAssociate;
        }

        #endregion

        #region methods

        public override void DoWork( BackgroundProcessing backgroundProcessing )
        {
            #region trace

            Log.TraceStart( this.GetType().FullName, MethodBase.GetCurrentMethod().Name
                , new string[] { PcbaProjectUid.ToString(), DocumentsToAssociate.Count.ToString() } );

            #endregion


            if( opts.UpdateDescriptionOfLegacyDocuments )
            {
                // Built once for the whole batch from the options format and the project's
                // variables, so every legacy document in this run gets the same description text.
                legacyDescription = Variables.ReplaceVariables( opts.LegacyDocumentDescriptionFormat, PcbaProjectUid );
            }

            int i = 1;
            foreach( var docItem in DocumentsToAssociate )
            {
                var field = docItem.Key;
                var fileName = docItem.Value;
                // backgroundProcessing may be null; every progress call is guarded so the work
                // still runs without it.
                if( backgroundProcessing != null )
                {
                    backgroundProcessing.UpdateMainProgressBar( i, fileName );
                }

                try
                {
                    // A failure on one pair is caught so the remaining pairs still run.
                    AssociateThisDocument( PcbaProjectUid, fileName, field, backgroundProcessing );
                }
                catch( Exception ex )
                {
                    Log.WriteError( ex, Localizer.GetValue( "ERROR ASSOCIATING DOCUMENT:" ) + " " + fileName
                        , this.GetType().FullName, MethodBase.GetCurrentMethod().Name );
                    // Setting AllOk to false tells the caller that at least one pair failed, even
                    // though DoWork itself does not throw. The first error starts ErrorMessage and
                    // later ones are appended on new lines.
                    AllOk = false;
                    if( ErrorMessage == "" )
                    {
                        ErrorMessage = Localizer.GetValue( "ERROR ASSOCIATING DOCUMENT:" ) + " " + fileName + " - " + ex.Message;
                    }
                    else ErrorMessage += Environment.NewLine + Localizer.GetValue( "ERROR ASSOCIATING DOCUMENT:" ) + " " + fileName + " - " + ex.Message;
                }

                i++;
            }

            #region end

            Log.TraceEnd( this.GetType().FullName, MethodBase.GetCurrentMethod().Name
                , new string[] { AllOk.ToString(), ErrorMessage, PcbaProjectUid.ToString(), DocumentsToAssociate.Count.ToString() } );

            #endregion
        }

        /// <summary>
        /// Handles one field and id pair. Any failure is reported by throwing, and DoWork catches
        /// it.
        /// </summary>
        private void AssociateThisDocument( long pcaPrjUid, string docId, string fieldToAssociate, BackgroundProcessing bp )
        {
            #region trace

            Log.TraceStart( this.GetType().FullName, MethodBase.GetCurrentMethod().Name
                , new string[] { pcaPrjUid.ToString(), docId, fieldToAssociate } );

            #endregion

            List<long> uids = GetLegacyDocumentUids( docId );
            if( uids.Count == 0 )
            {
                throw new Exception( Localizer.GetValue( "UNABLE TO DETERMINE QUALIFIED DOCUMENTS WITH ID:" ) + " " + docId );
            }
            // Example: two legacy uids give a total of 3. The bar shows 1 before the project
            // update, then 2 and 3 as each legacy document is processed.
            int total = uids.Count + 1; //1 for the pcbaPrj, plus 1 for each legacy
            int progress = 1;
            if( bp != null )
            {
                bp.UpdateSecondaryProgressBar( progress, total );
            }

            // The project row is updated before any legacy document is processed and is not undone
            // if a later step fails. PcbaProjectUid is the same value DoWork passes as pcaPrjUid.
            bool ok = DBConnection.ExecuteCommand(
                String.Format( "UPDATE {0} SET {1} = '{2}' WHERE {3} = {4}"
                                , SharedCode.Localizer.DocTable, fieldToAssociate, docId.Replace( "'", "''" ), SharedCode.Localizer.UidField, PcbaProjectUid )
                );
            if( !ok )
            {
                throw new Exception( Localizer.GetValue( "FAILED TO UPDATE PROJECT <PRJUID> WITH DOCUMENT ID <DOCID> IN FIELD <FIELD>" )
                                        .Replace( "<PRJUID>", PcbaProjectUid.ToString() ).Replace( "<DOCID>", docId ).Replace( "<FIELD>", fieldToAssociate ) );
            }

            bool allOk = true;
            // Every legacy document is processed even after one fails, so as many as possible are
            // linked; a single exception afterwards reports the failure.
            foreach( long legacyDocUid in uids )
            {
                progress++;
                if( bp != null )
                {
                    bp.UpdateSecondaryProgressBar( progress );
                }

                ok = ProcessThisLegacyDocument( pcaPrjUid, legacyDocUid );
                if( !ok )
                {
                    allOk = false;
                }
            }
            if( !allOk )
            {
                throw new Exception( Localizer.GetValue( "FAILED TO ASSOCIATE ALL DOCUMENTS" ) );
            }



            #region end

            Log.TraceEnd( this.GetType().FullName, MethodBase.GetCurrentMethod().Name
                , new string[] { ok.ToString(), pcaPrjUid.ToString(), docId, fieldToAssociate } );

            #endregion
        }

        /// <summary>
        /// The steps run in order, and each needs the previous one to succeed: attachments move
        /// first, then the freeze. The description update and the script run only for a document
        /// that reached the obsolete state. The description update's result does not affect the
        /// return value.
        /// </summary>
        private bool ProcessThisLegacyDocument( long prjUid, long legacyDocUid )
        {
            #region trace

            Log.TraceStart( this.GetType().FullName, MethodBase.GetCurrentMethod().Name, new string[] { prjUid.ToString(), legacyDocUid.ToString() } );

            #endregion

            bool ok = true;

            // move all the attachments to the pcba project
            ok = MoveAttachments( prjUid, legacyDocUid );

            if( ok )
            {
                ok = ObsoleteDocument( legacyDocUid );
            }

            if( ok && opts.UpdateDescriptionOfLegacyDocuments )
            {
                UpdateLegacyDocumentDescription( legacyDocUid );
            }

            if( ok && opts.UseCS_OnAssociateLegacyDocuments )
            {
                new OnAssociateLegacyDocument_PostEvent( prjUid, legacyDocUid ).ExecuteScript();
            }

            #region end

            Log.TraceEnd( this.GetType().FullName, MethodBase.GetCurrentMethod().Name
                , new string[] { ok.ToString(), prjUid.ToString(), legacyDocUid.ToString() } );

            #endregion


            return ok;
        }

        /// <summary>
        /// Reassigns every attachment row of the legacy document to the project by changing its
        /// document uid; the files themselves stay where they are. The result is that of the
        /// database command.
        /// </summary>
        private bool MoveAttachments( long prjUid, long legacyDocUid )
        {
            #region trace

            Log.TraceStart( this.GetType().FullName, MethodBase.GetCurrentMethod().Name
                , new string[] { prjUid.ToString(), legacyDocUid.ToString() } );

            #endregion
            bool ok = true;

            if( ok )
            {
                string sql = String.Format( "UPDATE DBW_ATTACHMENTS SET {0} = {1} WHERE {2} = {3}"
                                            , SharedCode.Localizer.DocUidField, prjUid
                                            , SharedCode.Localizer.DocUidField, legacyDocUid );
                ok = DBConnection.ExecuteCommand( sql );
            }

            #region end

            Log.TraceEnd( this.GetType().FullName, MethodBase.GetCurrentMethod().Name
                , new string[] { ok.ToString(), prjUid.ToString(), legacyDocUid.ToString() } );

            #endregion
            return ok;
        }

        /// <summary>
        /// Freezes the legacy documents with these IDs, the ones associated with the project.
        /// </summary>
        public bool ObsoleteDocuments( IEnumerable<string> docIds )
        {
            #region trace

            Log.TraceStart( this.GetType().FullName, MethodBase.GetCurrentMethod().Name, new string[] { PcbaProjectUid.ToString() } );

            #endregion

            // Unlike the association path, this only freezes documents; attachments, descriptions
            // and the project row are left alone. Blank ids are skipped, and a failure is
            // remembered while the loop continues. An empty list returns true.
            bool ok = true;
            foreach( string docId in docIds )
            {
                if( !string.IsNullOrWhiteSpace( docId ) )
                {
                    foreach( long legacyDocUid in GetLegacyDocumentUids( docId ) )
                    {
                        if( !ObsoleteDocument( legacyDocUid ) )
                        {
                            ok = false;
                        }
                    }
                }
            }

            #region end

            Log.TraceEnd( this.GetType().FullName, MethodBase.GetCurrentMethod().Name, new string[] { ok.ToString(), PcbaProjectUid.ToString() } );

            #endregion

            return ok;
        }

        /// <summary>
        /// Freezes only documents currently in the released state, compared without case. The
        /// freeze counts as done only if a fresh read afterwards shows the obsolete state, so a
        /// successful command that leaves any other state still returns false.
        /// </summary>
        private bool ObsoleteDocument( long docUid )
        {
            #region trace

            Log.TraceStart( this.GetType().FullName, MethodBase.GetCurrentMethod().Name, new string[] { docUid.ToString() } );

            #endregion

            bool ok = true;

            // first check if currently in released state
            string state = DBConnection.GetDocumentValue( docUid, SharedCode.Localizer.StateField );
            if( state.ToUpper() != SharedCode.Localizer.ReleasedState.ToUpper() )
            {
                ok = false;
                Log.WriteError( string.Format( "Document {0} is not in the released state: {1}, cannot freeze it.", docUid, state )
                        , this.GetType().FullName, MethodBase.GetCurrentMethod().Name );
            }

            // freeze it if okay
            if( ok )
            {
                ok = SharedCode.MyMwPdmApi.CallCommandShell( "Freeze", new string[] { docUid.ToString() } );
                if( ok )
                {
                    // check the state again
                    state = DBConnection.GetDocumentValue( docUid, SharedCode.Localizer.StateField );
                    if( state.ToUpper() != SharedCode.Localizer.ObsoleteState.ToUpper() )
                    {
                        ok = false;
                        Log.WriteError( string.Format( "Document {0} did not change to Obsolete state after freeze command, current state: {1}", docUid, state )
                                                , this.GetType().FullName, MethodBase.GetCurrentMethod().Name );
                    }
                }
                else
                {
                    Log.WriteError( string.Format( "Freeze command failed for document {0}", docUid )
                        , this.GetType().FullName, MethodBase.GetCurrentMethod().Name );
                }
            }

            #region end

            Log.TraceEnd( this.GetType().FullName, MethodBase.GetCurrentMethod().Name, new string[] { ok.ToString(), docUid.ToString() } );

            #endregion

            return ok;
        }

        /// <summary>
        /// Writes the batch-wide legacyDescription into the legacy document's description column,
        /// with quotes doubled so the text fits in the SQL literal.
        /// </summary>
        private bool UpdateLegacyDocumentDescription( long docUid )
        {
            #region trace

            Log.TraceStart( this.GetType().FullName, MethodBase.GetCurrentMethod().Name, new string[] { docUid.ToString() } );

            #endregion

            bool ok = true;

            string sql = String.Format( "UPDATE {0} SET {1} = '{2}' WHERE {3} = {4}"
                                        , SharedCode.Localizer.DocTable, SharedCode.Localizer.Description
                                        , legacyDescription.Replace( "'", "''" )
                                        , SharedCode.Localizer.UidField, docUid );
            ok = DBConnection.ExecuteCommand( sql );

            #region end

            Log.TraceEnd( this.GetType().FullName, MethodBase.GetCurrentMethod().Name, new string[] { ok.ToString(), docUid.ToString() } );

            #endregion

            return ok;
        }

        /// <summary>
        /// Finds rows whose id column equals id exactly and that also pass the options'
        /// FileNameFilter. The filter is added as a raw SQL condition in parentheses, so an OR
        /// inside it cannot escape the id test. Values that do not parse as long are dropped, and a
        /// null or empty result gives an empty list.
        /// </summary>
        private List<long> GetLegacyDocumentUids( string id )
        {
            #region trace

            Log.TraceStart( this.GetType().FullName, MethodBase.GetCurrentMethod().Name, new string[] { id } );

            #endregion

            List<long> returnUids = new List<long>();

            string sql = "SELECT " + SharedCode.Localizer.UidField
                            + " FROM " + SharedCode.Localizer.DocTable
                            + " WHERE " + SharedCode.Localizer.IdField + " = '" + id.Replace( "'", "''" ) + "'"
                            + " AND (" + opts.FileNameFilter + ")";
            List<string> values = DBConnection.GetAllValues( sql );
            if( values != null && values.Count > 0 )
            {
                foreach( var text in values )
                {
                    long uid = 0;
                    if( long.TryParse( text, out uid ) )
                    {
                        returnUids.Add( uid );
                    }
                }
            }

            #region end

            Log.TraceEnd( this.GetType().FullName, MethodBase.GetCurrentMethod().Name, new string[] { returnUids.Count.ToString(), id } );

            #endregion

            return returnUids;
        }

        /// <summary>
        /// The main bar counts one step per pair in the dictionary. The secondary bar starts at a
        /// fixed total of 4, and AssociateThisDocument passes its own total for each pair.
        /// </summary>
        public override BackgroundValues GetInitialValues()
        {
            BackgroundValues values = new BackgroundValues();

            values.title = Localizer.GetValue( "ASSOCIATING DOCUMENTS" );
            values.msg = Localizer.GetValue( "PLEASE WAIT..." );

            values.totalMain = DocumentsToAssociate.Count;
            values.labelMain = Localizer.GetValue( "TOTAL PROGRESS" );

            values.totalSecondary = 4;
            values.labelSecondary = Localizer.GetValue( "PROGRESS THIS DOCUMENT" );

            return values;
        }

        #endregion
    }
}
