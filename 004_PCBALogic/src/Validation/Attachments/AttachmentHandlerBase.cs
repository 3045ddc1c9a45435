/*
 * Checks that one required attachment of a document exists, both as a database record and as a
 * file on disk. Each subclass supplies only the expected file name. The base class then looks up
 * the stored directory for that name and document, tests the file and records a miss on the
 * request. It always hands the request to the next handler, so every missing attachment in the
 * chain is collected.
 */
using GARVAREN.Common.Logging;
using PCBA.Data.Database;
using PCBA.Data.Logging;
using System;
using System.IO;
using System.Reflection;

namespace PCBA.Logic.Validation.Attachments
{
    internal abstract class AttachmentHandlerBase : Handler<IHaveAttachments>
    {
        private string _docExt = "";

        protected IDatabaseConnection DBConnection => PCBA.Data.Database.DBConnection.Instance.Database;
        protected abstract string GetFileName(IHaveAttachments request);
        public string DocExt => _docExt;

        /// <summary>
        /// A leading dot is added when missing, so "pdf" and ".pdf" both become ".pdf" and
        /// subclasses can append DocExt directly.
        /// </summary>
        public AttachmentHandlerBase(string docExt) : base()
        {
            if(docExt.StartsWith("."))
            {
                _docExt = docExt;
            }
            else
            {
                _docExt = "." + docExt;
            }
        }

        public override void Handle(IHaveAttachments request)
        {
            if(!AttachmentExists(request))
            {
                string fileName = GetFileName(request);
                // A miss adds one to the count and appends the file name on its own line, building
                // a newline-separated list of missing files.
                request.ErrorCount += 1;
                if(request.ErrorMessage == "")
                {
                    request.ErrorMessage = fileName;
                }
                else
                {
                    request.ErrorMessage = request.ErrorMessage + Environment.NewLine + fileName;
                }
            }
            base.Handle(request);
        }

        protected bool AttachmentExists(IHaveAttachments request)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().Name);
            bool rtnVal = false;
            string fileName = GetFileName(request);
            string sql = $"SELECT {SharedCode.Localizer.FileDirectoryField} FROM DBW_ATTACHMENTS WHERE {SharedCode.Localizer.DocUidField} = {request.DocUid} AND {SharedCode.Localizer.FileNameField} = '{fileName.Replace("'", "''")}'";
            // The query yields the directory of the matching attachment row; the full path is that
            // value concatenated with the file name, with no separator added in between.
            string dirPath = DBConnection.GetValue(sql);
            if(!string.IsNullOrEmpty(dirPath) && !string.IsNullOrWhiteSpace(dirPath))
            {
                if(File.Exists(dirPath + fileName))
                {
                    rtnVal = true;
                }
                else
                {
                    Log.WriteDebug($"Attachment file does not exist: {dirPath + fileName}", GetType().FullName, MethodBase.GetCurrentMethod().Name);
                }
            }
            else
            {
                Log.WriteDebug($"Attachment record does not exist: {fileName}", GetType().FullName, MethodBase.GetCurrentMethod().Name);
            }
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().Name, rtnVal, fileName);
            return rtnVal;
        }
    }
}
