/*
 * Saves the shared options singleton to its text file as one KEY=VALUE line per setting and then
 * reloads it. SetParentProject changes the singleton in memory and then calls SaveOptions with
 * that same instance. SaveOptions accepts any IGlobalOptions but always writes to the singleton's
 * file path and reloads the singleton, so the saved values become the live options. List-valued
 * settings are flattened into semicolon-separated strings; GetRequiredAttachmentString formats
 * each attachment entry.
 */
using System;
using System.IO;
using System.Text;
using PCBA.Data.Interfaces;
using PCBA.Data.Logging;
using SharedCode;
using PCBA.Data;
using PCBA.Data.Options;

namespace PCBA.Logic.Admin
{
    public static class GlobalOptions
    {
        private const string NAMESPACE = "Logic.Admin.GlobalOptions";

        /// <summary>
        /// Each access returns the current singleton instance; its file path and its reload are
        /// used whichever options object is being saved.
        /// </summary>
        private static PCBA.Data.Options.GlobalOptions options
        {
            get
            {
                return PCBA.Data.Options.GlobalOptions.Instance;
            }
        }

        private static GARVAREN.Common.Logging.ILogger Log
        {
            get
            {
                return AppLogger.Instance.Logger;
            }
        }

        /// <summary>
        /// The in-memory change is made before saving and is not rolled back if the save fails; the
        /// return value only reports whether the file was written.
        /// </summary>
        public static bool SetParentProject(long docUid)
        {
            const string METHOD = "SetParentProject";
            Log.TraceStart(NAMESPACE, METHOD, docUid.ToString());

            options.SetParentProject(docUid);
            bool isOk = SaveOptions(options);

            Log.TraceEnd(NAMESPACE, METHOD, new Object[] { docUid, isOk });
            return isOk;
        }

        /// <summary>
        /// Returns false when writing throws. Reloading happens only after a successful write, so
        /// the singleton is refreshed from a complete file.
        /// </summary>
        public static bool SaveOptions(IGlobalOptions opts)
        {
            const string METHOD = "SaveOptions";
            Log.TraceStart(NAMESPACE, METHOD);

            bool isOk = true;
            // The writer opens with append set to false, so the existing file is truncated and
            // fully rewritten. An exception partway through can leave a partial file, and in that
            // case no reload follows.
            try
            {
                //open or create the file
                using (StreamWriter sw = new StreamWriter(options.FullFileName, false))
                {
                    //write the values
                    sw.WriteLine(string.Format("PARENT_PROJECT_UID={0}", opts.ParentProjectUid));
                    sw.WriteLine("PCBA_FIELD=" + opts.PcbaField);
                    sw.WriteLine("PCB_FIELD=" + opts.PcbField);
                    sw.WriteLine("SCHEMA_FIELD=" + opts.SchemaField);
                    sw.WriteLine("LEGACY_PCBA_FIELD=" + opts.LegacyPcbaField);
                    sw.WriteLine("LEGACY_PCB_FIELD=" + opts.LegacyPcbField);
                    sw.WriteLine("LEGACY_SCHEMA_FIELD=" + opts.LegacySchemaField);
                    sw.WriteLine("BROWSE_FOLDER=" + opts.BrowseFolder);
                    sw.WriteLine(string.Format("ALLOWED_TO_APPROVE_WITHOUT_ATTACHMENTS={0}",
                        General.ConverToInt(opts.AllowedToApproveWithoutAttachments)));
                    sw.WriteLine(string.Format("UPDATE_DESCRIPTION_OF_LEGACY_DOCUMENTS={0}",
                        General.ConverToInt(opts.UpdateDescriptionOfLegacyDocuments)));
                    sw.WriteLine(string.Format("SHOW_CONFIRMATION_WHEN_ASSOCIATING_LEGACY_DOCUMENTS={0}",
                        General.ConverToInt(opts.ShowConfirmationWhenAssociatingLegacyDocuments)));
                    sw.WriteLine("ATTACHMENTS_FOLDER=" + opts.AttachmentsFolder);
                    sw.WriteLine("ARCHIVE_ATTACHMENTS_FOLDER=" + opts.ArchiveAttachmentsFolder);
                    sw.WriteLine("LEGACY_DOCUMENT_DESCRIPTION_FORMAT=" + opts.LegacyDocumentDescriptionFormat);
                    sw.WriteLine(string.Format("USE_CS_ON_ASSOCIATE_LEGACY_DOCUMENT={0}",
                        General.ConverToInt(opts.UseCS_OnAssociateLegacyDocuments)));
                    // Enum settings are written as their underlying integer values, not their
                    // names.
                    sw.WriteLine(string.Format("ATTACHMENT_SUB_FOLDER={0}", (int)opts.AttachmentSubFolder));
                    sw.WriteLine(string.Format("LOCAL_VIEWING_FOLDER_OPTION={0}", (int)opts.LocalViewingFolderOption));
                    sw.WriteLine(string.Format("LOCAL_CHECKOUT_MODE={0}", General.ConverToInt(opts.LocalCheckoutMode)));
                    sw.WriteLine(string.Format("REQUIRE_ATTACHMENTS_TO_BEGIN_WITH_PROJECT_NUMBER={0}",
                        General.ConverToInt(opts.RequireAttachmentsToBeginWithProjectNumber)));
                    sw.WriteLine(string.Format("REQUIRE_ATTACHMENTS_TO_END_WITH_REVISION={0}",
                        General.ConverToInt(opts.RequireAttachmentsToEndWithRevision)));

                    // Entries are trimmed, blanks are skipped and a leading dot is added where
                    // missing, then joined with semicolons. For example, " dwg", "" and ".pdf"
                    // become ".dwg;.pdf".
                    var sbLegacy = new StringBuilder("");
                    foreach (string s in opts.LegacyDocumentTypes)
                    {
                        string ext = s.Trim();

                        if (string.IsNullOrEmpty(ext) || string.IsNullOrWhiteSpace(ext))
                        {
                            continue;
                        }

                        if (!ext.StartsWith("."))
                        {
                            ext = "." + ext;
                        }

                        // An empty builder marks the first kept entry, so the separator is only
                        // placed between entries.
                        if (sbLegacy.ToString() == "")
                        {
                            sbLegacy.Append(ext);
                        }
                        else
                        {
                            sbLegacy.Append(";" + ext);
                        }
                    }
                    sw.WriteLine("LEGACY_DOCUMENT_TYPES=" + sbLegacy.ToString());

                    //write the file attachments
                    var sbAttachments = new StringBuilder("");
                    // One formatted entry per attachment type, joined with semicolons. The same
                    // approval flag is passed to each, so all entries share one shape.
                    foreach (IRequiredAttachment ra in opts.AttachmentFileTypes)
                    {
                        string s = GetRequiredAttachmentString(ra, opts.AllowedToApproveWithoutAttachments);
                        if (sbAttachments.ToString() == "")
                        {
                            sbAttachments.Append(s);
                        }
                        else
                        {
                            sbAttachments.Append(";" + s);
                        }
                    }
                    sw.WriteLine("ATTACHMENT_FILE_TYPES=" + sbAttachments.ToString());

                    //close the file
                    sw.Close();
                }
            }
            catch (Exception ex)
            {
                Log.WriteError(ex, "Unable to write to options file", NAMESPACE, METHOD);
                isOk = false;
            }


            //reload
            if (isOk) options.LoadOptions();

            Log.TraceEnd(NAMESPACE, METHOD, new Object[] { isOk });
            return isOk;
        }


        /// <summary>
        /// Returns the extension with a leading dot, followed by six comma-separated 1/0 flags only
        /// when approval without attachments is not allowed. For example, DocExt "pdf" with only
        /// RequirePcba set becomes ".pdf,1,0,0,0,0"; with approval allowed it is just ".pdf".
        /// </summary>
        private static string GetRequiredAttachmentString(IRequiredAttachment attachment, bool allowApprove)
        {
            const string METHOD = "GetRequiredAttachmentString";
            Log.TraceStart(NAMESPACE, METHOD, new Object[] { attachment.ToString(), allowApprove });

            var sb = new StringBuilder();
            if (attachment.DocExt.StartsWith("."))
            {
                sb.Append(attachment.DocExt);
            }
            else
            {
                sb.Append("." + attachment.DocExt);
            }

            // The flag order is PCBA, PCB, schema, PCBA BOM, PCB BOM, schema BOM. Each value's
            // meaning in the saved file depends on its position, so reordering changes what the
            // file says.
            if (!allowApprove)
            {
                if (attachment.RequirePcba)
                {
                    sb.Append(",1");
                }
                else
                {
                    sb.Append(",0");
                }

                if (attachment.RequirePcb)
                {
                    sb.Append(",1");
                }
                else
                {
                    sb.Append(",0");
                }

                if (attachment.RequireSchema)
                {
                    sb.Append(",1");
                }
                else
                {
                    sb.Append(",0");
                }

                if (attachment.RequirePcbaBom)
                {
                    sb.Append(",1");
                }
                else
                {
                    sb.Append(",0");
                }

                if (attachment.RequirePcbBom)
                {
                    sb.Append(",1");
                }
                else
                {
                    sb.Append(",0");
                }

                if (attachment.RequireSchemaBom)
                {
                    sb.Append(",1");
                }
                else
                {
                    sb.Append(",0");
                }
            }

            string rVal = sb.ToString();
            Log.TraceEnd(NAMESPACE, METHOD, new Object[] { attachment.ToString(), allowApprove, rVal });
            return rVal;
        }
    }
}
