/*
 * Registers a file in the document vault through the API's command shell, and reads or writes
 * document and revision rows with SQL text. The table and column names in that SQL come from
 * SharedCode.Localizer. Every method writes a trace entry on entry and exit. The three bool
 * methods report failure through their return value and a localized message in an out parameter,
 * and do not throw for the cases they check. RegisterFile yields the document uid that the update,
 * lookup and check-out methods then take as their row key.
 */
using PCBA.Data;
using PCBA.Data.Database;
using System.Data;
using System.Linq;

namespace PCBA.Logic.Utility
{
    public static class Database
    {
        #region Private Constants
        /// <summary>
        /// These are expression-bodied properties, so each use reads the singleton's current
        /// instance instead of caching one when the class initializes.
        /// </summary>
        private static PCBA.Data.Localization.AppLocalization Localizer => Data.Localization.AppLocalization.Instance;
        private static GARVAREN.Common.Logging.ILogger Log => Data.Logging.AppLogger.Instance.Logger;
        /// <summary>
        /// Internal, so other classes in this assembly can run queries on the same connection these
        /// methods use.
        /// </summary>
        internal static IDatabaseConnection DBConnection => PCBA.Data.Database.DBConnection.Instance.Database;
        #endregion

        #region Private Variables
        /// <summary>
        /// Supplies ParentProjectUid, which RegisterFile passes to AddDocument as the project that
        /// receives the new file.
        /// </summary>
        private static Data.Options.GlobalOptions opts => Data.Options.GlobalOptions.Instance;
        #endregion

        /// <summary>
        /// Adds an existing file to the vault under the parent project taken from the global
        /// options. It then finds the new row's uid by matching directory plus file name against
        /// the full path. docUid stays 0 and eMsg is set when the file is missing, when AddDocument
        /// fails, or when no row matches.
        /// </summary>
        public static bool RegisterFile(string fullFileName, out long docUid, out string eMsg)
        {
            Log.TraceStart("Logic.Utility.Database", System.Reflection.MethodBase.GetCurrentMethod().Name, fullFileName);
            // retVal gates each later stage, so a failure skips the remaining work but still
            // reaches TraceEnd.
            bool retVal = true;
            docUid = 0;
            eMsg = "";

            // If the file doesn't exist, return false….
            if (!System.IO.File.Exists(fullFileName))
            {
                retVal = false;
                eMsg = Localizer.GetValue("FILE DOES NOT EXIST:") + " " + fullFileName;
            }

            if (retVal)
            {
                // Set these options to bypass customization when registering return zip file.
                string useCustomizedScriptOnAddDocument = SharedCode.MyMwPdmApi.GetOption("USE_CUSTOMIZED_SCRIPT_ON_ADD_DOCUMENT");
                string autoCheckinOnSaveAs = SharedCode.MyMwPdmApi.GetOption("AUTOCHECKIN_ON_SAVEAS");
                // The two customization options are read first so their previous values can be put
                // back after the command. SILENT_MODE is not read; it is forced on for this call
                // and set to "0" afterwards.
                SharedCode.MyMwPdmApi.SetOption("USE_CUSTOMIZED_SCRIPT_ON_ADD_DOCUMENT", "0");
                SharedCode.MyMwPdmApi.SetOption("AUTOCHECKIN_ON_SAVEAS", "0");
                SharedCode.MyMwPdmApi.SetOption("SILENT_MODE", "1");

                // Add the document to the Pdm Vault as a secondary file
                retVal = SharedCode.MyMwPdmApi.CallCommandShell("AddDocument", new string[] { fullFileName, opts.ParentProjectUid.ToString() });
                // Only the message is set here; the option restore below runs whether or not the
                // command succeeded.
                if (!retVal) eMsg = Localizer.GetValue("UNABLE TO REGISTER ZIP FILE");

                // Set this option back.
                SharedCode.MyMwPdmApi.SetOption("USE_CUSTOMIZED_SCRIPT_ON_ADD_DOCUMENT", useCustomizedScriptOnAddDocument);
                SharedCode.MyMwPdmApi.SetOption("AUTOCHECKIN_ON_SAVEAS", autoCheckinOnSaveAs);
                SharedCode.MyMwPdmApi.SetOption("SILENT_MODE", "0");
            }

            if (retVal)
            {
                // Now find the Doc_Uid in PM Data to use as a reference for the new zip file.
                string uidValue = DBConnection.GetValue("SELECT " + SharedCode.Localizer.UidField + " FROM " + SharedCode.Localizer.DocTable +
                                        " WHERE " + SharedCode.Localizer.FileDirectoryField + " + " + SharedCode.Localizer.FileNameField +
                                        " = '" + fullFileName.Replace("'", "''") +
                                        "' ORDER BY " + SharedCode.Localizer.CreationDateField + " DESC");
                // The query above compares the directory column joined with the file name column
                // to the full path. A match therefore needs the stored directory to end in a
                // separator, as in C:\Jobs\ + A.ZIP = C:\Jobs\A.ZIP. Quotes are doubled, so
                // it's.zip becomes it''s.zip inside the literal. Ordering by creation date
                // descending puts the newest row first when one path was registered more than
                // once.
                if (!string.IsNullOrEmpty(uidValue) && !string.IsNullOrWhiteSpace(uidValue))
                {
                    docUid = long.Parse(uidValue);
                }
                else
                {
                    // A blank lookup counts as a failed registration even though AddDocument
                    // reported success.
                    retVal = false;
                    eMsg = Localizer.GetValue("UNABLE TO REGISTER ZIP FILE");
                }
            }
            Log.TraceEnd("Logic.Utility.Database", System.Reflection.MethodBase.GetCurrentMethod().Name, retVal, fullFileName);
            return retVal;
        }
        /// <summary>
        /// Builds a single UPDATE for the document row whose SET clause pairs each key, used as a
        /// column name, with its quoted value. For example, {DESC: "Board", REV: "A"} gives DESC =
        /// 'Board', REV = 'A'.
        /// </summary>
        public static bool UpdateFieldValues(long docUid, System.Collections.Generic.Dictionary<string, string> fields, out string eMsg)
        {
            Log.TraceStart("Logic.Utility.Database", System.Reflection.MethodBase.GetCurrentMethod().Name, docUid, fields.Count());
            bool retVal = true;
            eMsg = "";

            System.Text.StringBuilder propVals = new System.Text.StringBuilder("");
            foreach (System.Collections.Generic.KeyValuePair<string, string> entry in fields)
            {
                // The builder is empty only before the first entry. Every appended entry contains
                // at least " = ''", so the separator is added before every later entry and never
                // before the first.
                if (propVals.ToString().Equals(""))
                {
                    propVals.Append(entry.Key + " = '" + entry.Value.Replace("'", "''") + "'");
                }
                else
                {
                    propVals.Append(", " + entry.Key + " = '" + entry.Value.Replace("'", "''") + "'");
                }
            }
            // docUid is a long, so it goes into the WHERE clause unquoted.
            retVal = DBConnection.ExecuteCommand($"UPDATE {SharedCode.Localizer.DocTable} SET {propVals.ToString()} " +
                $"WHERE {SharedCode.Localizer.UidField} = {docUid}");

            if (!retVal)
                eMsg = Localizer.GetValue("UNABLE TO UPDATE THE DATABASE FIELDS.") + " " + Localizer.GetValue("PLEASE SEE THE LOG FOR MORE DETAILS.");

            Log.TraceEnd("Logic.Utility.Database", System.Reflection.MethodBase.GetCurrentMethod().Name, retVal, docUid, fields.Count());
            return retVal;
        }

        /// <summary>
        /// Writes the revision to two places. The first is the revision-table rows of this document
        /// that have neither an approver nor an approval date, so approved revisions are left
        /// untouched. The second is the revision column on the document row itself.
        /// </summary>
        public static bool UpdateRevisionLevel(long docUid, string revision, out string eMsg)
        {
            Log.TraceStart("Logic.Utility.Database", System.Reflection.MethodBase.GetCurrentMethod().Name, docUid, revision);
            bool retVal = true;
            eMsg = "";

            retVal = DBConnection.ExecuteCommand($"UPDATE {SharedCode.Localizer.RevTable} SET {SharedCode.Localizer.RevField} = '{revision.Replace("'", "''")}' " +
                $"WHERE {SharedCode.Localizer.DocUidField} = {docUid} " +
                $"AND {SharedCode.Localizer.ApprovedByField} IS NULL " +
                $"AND {SharedCode.Localizer.ApprovalDateField} IS NULL");

            if (retVal)
            {
                // This runs only when the revision-table update reported success, so the document
                // row is not changed after that update fails.
                retVal = DBConnection.ExecuteCommand($"UPDATE {SharedCode.Localizer.DocTable} SET {SharedCode.Localizer.RevField} = '{revision.Replace("'", "''")}' " +
                    $"WHERE {SharedCode.Localizer.UidField} = {docUid}");
            }

            if (!retVal)
                eMsg = Localizer.GetValue("UNABLE TO SET REVISION LEVEL.") + " " + Localizer.GetValue("PLEASE SEE THE LOG FOR MORE DETAILS.");

            Log.TraceEnd("Logic.Utility.Database", System.Reflection.MethodBase.GetCurrentMethod().Name, retVal, docUid, revision);
            return retVal;
        }
        /// <summary>
        /// Returns directory plus file name with the same concatenation RegisterFile matches on.
        /// The value comes straight from GetValue, so callers such as UnzipFile check it for blank.
        /// </summary>
        public static string GetFullFile(long docUid)
        {
            Log.TraceStart("Logic.Utility.Database", System.Reflection.MethodBase.GetCurrentMethod().Name, docUid);

            string retVal = DBConnection.GetValue($"SELECT {SharedCode.Localizer.FileDirectoryField} + {SharedCode.Localizer.FileNameField} " +
                                $"FROM {SharedCode.Localizer.DocTable} WHERE {SharedCode.Localizer.UidField} = {docUid}");
            Log.TraceEnd("Logic.Utility.Database", System.Reflection.MethodBase.GetCurrentMethod().Name, docUid, retVal);
            return retVal;
        }

        public static bool IsRecordCheckedOutToMe(long docUid)
        {
            Log.TraceStart("Logic.Utility.Database", System.Reflection.MethodBase.GetCurrentMethod().Name, docUid);
            bool retVal = false;
            // Both comparisons upper-case each side, so case differences in the state text or the
            // user name are ignored. && skips the second record read when the state is not checked
            // out.
            if ((DBConnection.GetDocumentValue(docUid, SharedCode.Localizer.StateField)).ToUpper().Equals(SharedCode.Localizer.CheckedOutString.ToUpper()) &&
                DBConnection.GetDocumentValue(docUid, SharedCode.Localizer.CheckOutBy).ToUpper().Equals(SharedCode.MyMwPdmApi.MyUserName.ToUpper()))
            {
                retVal = true;
            }
            Log.TraceEnd("Logic.Utility.Database", System.Reflection.MethodBase.GetCurrentMethod().Name, retVal, docUid);
            return retVal;
        }
    }

}
