/*
 * Checks whether a document, looked up by its id, can be used as a legacy document. The id is
 * resolved to a unique id among documents of the configured legacy file types. The result is then
 * wrapped in a DocumentRecord and run through the state check and the multiple-assignment check.
 * Either check signals failure by throwing, which ends the chain and becomes the error message.
 */
using PCBA.Data.Database;
using PCBA.Data.Interfaces;
using PCBA.Data.Localization;
using PCBA.Data.Options;
using System;
using System.Text;

namespace PCBA.Logic.Validation.LegacyDocuments
{
    public class LegacyDocumentValidator
    {
        private static readonly Lazy<LegacyDocumentValidator> _lazy = new Lazy<LegacyDocumentValidator>(() => new LegacyDocumentValidator());
        Handler<IHaveAUniqueId> myHandler;

        public static LegacyDocumentValidator Instance => _lazy.Value;
        AppLocalization Localizer => AppLocalization.Instance;

        /// <summary>
        /// State is checked first, so a document that is not released is reported as such before
        /// its assignments are queried.
        /// </summary>
        public LegacyDocumentValidator()
        {
            myHandler = new StateHandler();
            myHandler.SetNext(new MultipleAssignmentsHandler());
        }

        public bool ValidationOk(string id, out string errMsg)
        {
            bool mbRtn = true;
            errMsg = "";

            long uid = 0;
            // An empty or whitespace-only id fails at once with a localized message and no
            // database access.
            if(string.IsNullOrEmpty(id) || string.IsNullOrWhiteSpace(id))
            {
                mbRtn = false;
                errMsg = Localizer.GetValue("PLEASE PROVIDE A VALID DOCUMENT ID.");
            }

            if(mbRtn)
            {
                uid = GetUid(id);
                // GetUid returns 0 when no row matches, and that is reported as no record found
                // for the id.
                if(uid <= 0)
                {
                    mbRtn = false;
                    errMsg = $"{Localizer.GetValue("NO RECORD FOUND FOR ID:")} {id}";
                }
            }

            if(mbRtn)
            {
                IHaveAUniqueId legDoc = new DocumentRecord(uid);
                try
                {
                    // Handlers report problems only by throwing, so getting through the chain
                    // without an exception means the document passed.
                    myHandler.Handle(legDoc);
                }
                catch(Exception e)
                {
                    mbRtn = false;
                    errMsg = e.Message;
                }
            }

            return mbRtn;
        }

        private long GetUid(string id)
        {
            // NOTE: needed to add ORDER BY... because there are cases
            //          where multiple doc revs exist for the same ID.
            long uid = 0;
            string sql = $"SELECT {SharedCode.Localizer.UidField} FROM {SharedCode.Localizer.DocTable} WHERE {SharedCode.Localizer.IdField} = '{id.Replace("'", "''")}'";
            // With configured legacy types "a" and "b", the query gains AND (file name LIKE '%a'
            // OR file name LIKE '%b'), so only file names ending in one of them qualify. With none
            // configured, any file name matches.
            if(GlobalOptions.Instance.LegacyDocumentTypes.Count > 0)
            {
                StringBuilder sb = new StringBuilder("");
                foreach(string legExt in GlobalOptions.Instance.LegacyDocumentTypes)
                {
                    string fileNameStr = $"{SharedCode.Localizer.FileNameField} LIKE '%{legExt.Replace("'", "''")}'";
                    if(sb.ToString() == "")
                    {
                        sb.Append(fileNameStr);
                    }
                    else
                    {
                        sb.Append($" OR {fileNameStr}");
                    }
                }
                sql += $" AND ({sb.ToString()})";
            }
            sql += $" ORDER BY {SharedCode.Localizer.CreationDateField}";
            string uidStr = DBConnection.Instance.Database.GetValue(sql);
            if (uidStr != "")
            {
                uid = long.Parse(uidStr);
            }
            return uid;
        }
    }
}
