/*
 * Holds the MWElectrical settings behind a lazily created shared instance. The constructor applies
 * defaults and then calls LoadOptions, which reads key=value lines from MWElectrical.par in the
 * PAR_DIR folder. Only the fields whose keys appear with a usable value are overwritten, so
 * everything else keeps its default. Attachment types are parsed into RequiredAttachment objects,
 * and the legacy document types feed a cached filter expression that is cleared whenever that list
 * is replaced. The remaining methods build a file-type filter string, set the parent project in
 * memory and choose the local cache folder.
 */
using GARVAREN.Common.Logging;
using PCBA.Data.Enums;
using PCBA.Data.Interfaces;
using PCBA.Data.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;

namespace PCBA.Data.Options
{
    public class GlobalOptions : IGlobalOptions
    {
        /// <summary>
        /// FullFileName joins this name to the PAR_DIR option value.
        /// </summary>
        private const string fileName = "MWElectrical.par";
        private static readonly Lazy<GlobalOptions> _lazy = new Lazy<GlobalOptions>(() => new GlobalOptions());

        /// <summary>
        /// Built on first read, which happens in the constructor through LoadOptions, and then
        /// cached for the life of the instance, so PAR_DIR is asked for only once; an empty string
        /// marks it as not yet built.
        /// </summary>
        public string FullFileName
        {
            get
            {
                if (fullFileName == "")
                {
                    fullFileName = Path.Combine(SharedCode.MyMwPdmApi.GetOption("PAR_DIR"), fileName);
                }
                return fullFileName;
            }
        }

        public static GlobalOptions Instance { get { return _lazy.Value; } }
        private static ILogger Log { get { return AppLogger.Instance.Logger; } }

        private string fullFileName = "";
        /// <summary>
        /// Cached result of FileNameFilter; empty means it must be rebuilt, and ResetFileNameFilter
        /// sets it back to empty when the legacy type list changes.
        /// </summary>
        private string fileNameFilter = "";

        /// <summary>
        /// Builds one LIKE test per legacy document type against
        /// SharedCode.Localizer.FileNameField, joined with OR, with any single quote in a type
        /// doubled. The default .DWG gives &lt;field&gt; LIKE '%.DWG', and .DWG;.DXF gives
        /// &lt;field&gt; LIKE '%.DWG' OR &lt;field&gt; LIKE '%.DXF'. An empty type list yields an
        /// empty string, which is then rebuilt on every read.
        /// </summary>
        public string FileNameFilter
        {
            get
            {
                if (fileNameFilter == "")
                {
                    System.Text.StringBuilder sb = new System.Text.StringBuilder("");

                    foreach (string s in LegacyDocumentTypes)
                    {
                        string newString = SharedCode.Localizer.FileNameField + " LIKE '%" + s.Replace("'", "''") + "'";
                        // Only the first term goes in without a leading OR.
                        if (sb.ToString() == "")
                        {
                            sb.Append(newString);
                        }
                        else
                        {
                            sb.Append(" OR " + newString);
                        }
                    }
                    fileNameFilter = sb.ToString();
                }
                return fileNameFilter;
            }
        }

        #region Properties - From File

        /// <summary>
        /// Stays zero until the file sets PARENT_PROJECT_UID or SetParentProject is called.
        /// </summary>
        private long parentProjectUid = 0;
        public long ParentProjectUid { get { return parentProjectUid; } }

        private string pcbaField = "";
        public string PcbaField { get { return pcbaField; } }

        private string pcbField = "";
        public string PcbField { get { return pcbField; } }

        private string schemaField = "";
        public string SchemaField { get { return schemaField; } }

        private string legacyPcbaField = "";
        public string LegacyPcbaField { get { return legacyPcbaField; } }

        private string legacyPcbField = "";
        public string LegacyPcbField { get { return legacyPcbField; } }

        private string legacySchemaField = "";
        public string LegacySchemaField { get { return legacySchemaField; } }

        private string browseFolder = "";
        public string BrowseFolder { get { return browseFolder; } }

        private bool allowedToApproveWithoutAttachments = false;
        public bool AllowedToApproveWithoutAttachments { get { return allowedToApproveWithoutAttachments; } }

        /// <summary>
        /// File name suffixes used by FileNameFilter; SetDefaultOptions adds .DWG.
        /// </summary>
        private List<string> legacyDocumentTypes = new List<string>();
        public List<string> LegacyDocumentTypes { get { return legacyDocumentTypes; } }

        private bool updateDescriptionOfLegacyDocuments = true;
        public bool UpdateDescriptionOfLegacyDocuments { get { return updateDescriptionOfLegacyDocuments; } }

        private bool showConfirmationWhenAssociatingLegacyDocuments = true;
        public bool ShowConfirmationWhenAssociatingLegacyDocuments { get { return showConfirmationWhenAssociatingLegacyDocuments; } }

        private string attachmentsFolder = "";
        public string AttachmentsFolder { get { return attachmentsFolder; } }

        private bool useCS_OnAssociateLegacyDocuments = false;
        public bool UseCS_OnAssociateLegacyDocuments { get { return useCS_OnAssociateLegacyDocuments; } }

        private string archiveAttachmetsFolder = "";
        public string ArchiveAttachmentsFolder { get { return archiveAttachmetsFolder; } }

        /// <summary>
        /// Stays RootFolder unless ATTACHMENT_SUB_FOLDER names a defined member; SetDefaultOptions
        /// does not touch it.
        /// </summary>
        private AttachmentSubFolderOption attachmentSubFolder = AttachmentSubFolderOption.RootFolder;
        public AttachmentSubFolderOption AttachmentSubFolder { get { return attachmentSubFolder; } }

        /// <summary>
        /// Selects the drive that GetFullLocalCacheFolder uses.
        /// </summary>
        private LocalViewingFolderOptions localViewingFolderOption = LocalViewingFolderOptions.CTemp;
        public LocalViewingFolderOptions LocalViewingFolderOption { get { return localViewingFolderOption; } }

        /// <summary>
        /// Starts with five extension-only entries from SetDefaultOptions, which
        /// ATTACHMENT_FILE_TYPES in the file replaces.
        /// </summary>
        private List<IRequiredAttachment> attachmentFileTypes = new List<IRequiredAttachment>();
        public List<IRequiredAttachment> AttachmentFileTypes { get { return attachmentFileTypes; } }

        private string legacyDocumentDescriptionFormat = "";
        public string LegacyDocumentDescriptionFormat { get { return legacyDocumentDescriptionFormat; } }

        private bool localCheckoutMode = false;
        public bool LocalCheckoutMode { get { return localCheckoutMode; } }

        private bool requireAttachmentsToBeginWithProjectNumber = true;
        public bool RequireAttachmentsToBeginWithProjectNumber { get { return requireAttachmentsToBeginWithProjectNumber; } }

        private bool requireAttachmentsToEndWithRevision = true;
        public bool RequireAttachmentsToEndWithRevision { get { return requireAttachmentsToEndWithRevision; } }

        #endregion

        /// <summary>
        /// Defaults must be set before LoadOptions, so that values from the file overwrite them and
        /// keys absent from the file keep them.
        /// </summary>
        public GlobalOptions()
        {
            AppLogger.Instance.Logger.TraceStart(nameof(GlobalOptions), MethodBase.GetCurrentMethod().Name);
            SetDefaultOptions();
            LoadOptions();
            AppLogger.Instance.Logger.TraceEnd(nameof(GlobalOptions), MethodBase.GetCurrentMethod().Name);
        }

        /// <summary>
        /// Reads the file line by line if it exists; with no file every option keeps its current
        /// value. Exceptions from opening or reading the file are not caught here and reach the
        /// caller.
        /// </summary>
        public void LoadOptions()
        {
            if (File.Exists(FullFileName))
            {
                using (StreamReader sr = new StreamReader(FullFileName))
                {
                    while (!sr.EndOfStream)
                    {
                        string currentLine = sr.ReadLine();
                        // A line is a comment only when an apostrophe is its first character; one
                        // preceded by spaces is parsed like any other line.
                        if (!currentLine.StartsWith("'"))
                        {
                            int indexOfEqual = currentLine.IndexOf("=");
                            // Requires a key before the first '=' and at least one character after
                            // it, so PCB_FIELD= is skipped and the default stays. PCB_FIELD=
                            // followed only by a space passes this test and sets an empty value
                            // after trimming. A=B=C gives key A and value B=C.
                            if ((indexOfEqual > 0) && (indexOfEqual < (currentLine.Length - 1)))
                            {
                                // Keys are compared in upper case, so pcb_field matches PCB_FIELD;
                                // values keep their case apart from trimming.
                                string key = currentLine.Substring(0, indexOfEqual).Trim().ToUpper();
                                string value = currentLine.Substring(indexOfEqual + 1).Trim();

                                // Unknown keys are ignored, and a key that appears twice takes the
                                // value from the later line.
                                switch (key)
                                {
                                    case "PARENT_PROJECT_UID":
                                        long tempPPUID = 0;
                                        // A value that is not a whole number leaves the previous
                                        // UID in place.
                                        if (long.TryParse(value, out tempPPUID))
                                        {
                                            parentProjectUid = tempPPUID;
                                        }
                                        break;
                                    case "PCBA_FIELD":
                                        pcbaField = value;
                                        break;
                                    case "PCB_FIELD":
                                        pcbField = value;
                                        break;
                                    case "SCHEMA_FIELD":
                                        schemaField = value;
                                        break;
                                    case "LEGACY_PCBA_FIELD":
                                        legacyPcbaField = value;
                                        break;
                                    case "LEGACY_PCB_FIELD":
                                        legacyPcbField = value;
                                        break;
                                    case "LEGACY_SCHEMA_FIELD":
                                        legacySchemaField = value;
                                        break;
                                    case "BROWSE_FOLDER":
                                        browseFolder = value;
                                        break;
                                    case "ALLOWED_TO_APPROVE_WITHOUT_ATTACHMENTS":
                                        allowedToApproveWithoutAttachments = General.ConvertToBool(value);
                                        break;
                                    case "LEGACY_DOCUMENT_TYPES":
                                        legacyDocumentTypes.Clear();
                                        // Entries are split on ';' and trimmed, so ' .DWG ; .DXF '
                                        // gives .DWG and .DXF; the cached filter is cleared so
                                        // that the next FileNameFilter read uses the new list.
                                        legacyDocumentTypes = value.Split(';').Select(s => s.Trim()).ToList();
                                        ResetFileNameFilter();
                                        break;
                                    case "UPDATE_DESCRIPTION_OF_LEGACY_DOCUMENTS":
                                        updateDescriptionOfLegacyDocuments = General.ConvertToBool(value);
                                        break;
                                    case "SHOW_CONFIRMATION_WHEN_ASSOCIATING_LEGACY_DOCUMENTS":
                                        showConfirmationWhenAssociatingLegacyDocuments = General.ConvertToBool(value);
                                        break;
                                    case "ATTACHMENTS_FOLDER":
                                        attachmentsFolder = value;
                                        break;
                                    case "ARCHIVE_ATTACHMENTS_FOLDER":
                                        archiveAttachmetsFolder = value;
                                        break;
                                    case "ATTACHMENT_FILE_TYPES":
                                        {
                                            // The defaults are dropped first, so the file's list
                                            // fully replaces them. Entries that
                                            // GetRequiredAttachment rejects are logged there and
                                            // left out, so '.PDF;;.DOC' keeps .PDF and .DOC.
                                            attachmentFileTypes.Clear();
                                            List<string> atts = value.Split(';').Select(s => s.Trim()).ToList();
                                            foreach (string att in atts)
                                            {
                                                IRequiredAttachment reqAtt = GetRequiredAttachment(att);
                                                if (reqAtt != null)
                                                {
                                                    attachmentFileTypes.Add(reqAtt);
                                                }
                                            }
                                        }
                                        break;
                                    case "LEGACY_DOCUMENT_DESCRIPTION_FORMAT":
                                        legacyDocumentDescriptionFormat = value;
                                        break;
                                    case "USE_CS_ON_ASSOCIATE_LEGACY_DOCUMENT":
                                        useCS_OnAssociateLegacyDocuments = General.ConvertToBool(value);
                                        break;
                                    case "ATTACHMENT_SUB_FOLDER":
                                        // Needs an integer that is a defined member of
                                        // AttachmentSubFolderOption; text such as abc, or an
                                        // undefined number, is logged and the previous setting
                                        // stays.
                                        if (int.TryParse(value, out int subfolder) && Enum.IsDefined(typeof(AttachmentSubFolderOption), subfolder))
                                        {
                                            try
                                            {
                                                attachmentSubFolder = (AttachmentSubFolderOption)subfolder;
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.WriteError(ex, "ATTACHMENT_SUB_FOLDER option invalid setting: " + value, this.GetType().FullName, MethodBase.GetCurrentMethod().Name);
                                            }
                                        }
                                        else
                                        {
                                            Log.WriteError("ATTACHMENT_SUB_FOLDER option invalid setting: " + value, this.GetType().FullName, MethodBase.GetCurrentMethod().Name);
                                        }
                                        break;
                                    case "LOCAL_VIEWING_FOLDER_OPTION":
                                        // Same rule as ATTACHMENT_SUB_FOLDER, checked against
                                        // LocalViewingFolderOptions.
                                        if (int.TryParse(value, out int lvfOption) && Enum.IsDefined(typeof(LocalViewingFolderOptions), lvfOption))
                                        {
                                            try
                                            {
                                                localViewingFolderOption = (LocalViewingFolderOptions)lvfOption;
                                            }
                                            catch (Exception ex)
                                            {
                                                Log.WriteError(ex, "LOCAL_VIEWING_FOLDER_OPTION option invalid setting: " + value, this.GetType().FullName, MethodBase.GetCurrentMethod().Name);
                                            }
                                        }
                                        else
                                        {
                                            Log.WriteError("LOCAL_VIEWING_FOLDER_OPTION option invalid setting: " + value, this.GetType().FullName, MethodBase.GetCurrentMethod().Name);
                                        }
                                        break;
                                    case "LOCAL_CHECKOUT_MODE":
                                        localCheckoutMode = General.ConvertToBool(value);
                                        break;
                                    case "REQUIRE_ATTACHMENTS_TO_BEGIN_WITH_PROJECT_NUMBER":
                                        requireAttachmentsToBeginWithProjectNumber = General.ConvertToBool(value);
                                        break;
                                    case "REQUIRE_ATTACHMENTS_TO_END_WITH_REVISION":
                                        requireAttachmentsToEndWithRevision = General.ConvertToBool(value);
                                        break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Parses one attachment entry, split on commas and trimmed. One part gives an extension
        /// with all six flags false. Seven parts give the extension followed by the PCBA, PCB,
        /// schema, PCBA BOM, PCB BOM and schema BOM flags, in that order. Any other count, such as
        /// '.PDF, x, y' with three parts, is logged and returns null, as does an empty or blank
        /// entry; LoadOptions skips a null result.
        /// </summary>
        private IRequiredAttachment GetRequiredAttachment(string fileType)
        {
            IRequiredAttachment reqAtt = null;
            if (!string.IsNullOrEmpty(fileType) && !string.IsNullOrWhiteSpace(fileType))
            {
                List<string> atts = fileType.Split(',').Select(s => s.Trim()).ToList();
                if (atts.Count == 1)
                {
                    reqAtt = new RequiredAttachment(atts[0]);
                }
                else if (atts.Count == 7)
                {
                    // An exception thrown while converting the flags is logged, and the result
                    // stays null.
                    try
                    {
                        string docExt = atts[0];
                        bool requirePcba = General.ConvertToBool(atts[1]);
                        bool requirePcb = General.ConvertToBool(atts[2]);
                        bool requireSchema = General.ConvertToBool(atts[3]);
                        bool requirePcbaBom = General.ConvertToBool(atts[4]);
                        bool requirePcbBom = General.ConvertToBool(atts[5]);
                        bool requireSchemaBom = General.ConvertToBool(atts[6]);

                        reqAtt = new RequiredAttachment(docExt, requirePcba, requirePcb, requireSchema, requirePcbaBom, requirePcbBom, requireSchemaBom);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteError(ex, "Unable to extract RequiredAttachment, exception: " + fileType, this.GetType().FullName, MethodBase.GetCurrentMethod().Name);
                    }
                }
                else
                {
                    Log.WriteError("Unable to extract RequiredAttachment, wrong number of parameters: " + fileType, this.GetType().FullName, MethodBase.GetCurrentMethod().Name);
                }
            }
            else
            {
                Log.WriteError("Unable to extract RequiredAttachment: parameter is empty", this.GetType().FullName, MethodBase.GetCurrentMethod().Name);
            }

            return reqAtt;
        }

        /// <summary>
        /// Adds to the lists instead of replacing them, which relies on a fresh instance whose
        /// lists are still empty. Fields not assigned here, such as the archive folder, description
        /// format and sub-folder option, keep their initializer values.
        /// </summary>
        private void SetDefaultOptions()
        {
            parentProjectUid = 0;
            pcbaField = "PCBA_NUMBER";
            pcbField = "PCB_NUMBER";
            schemaField = "SCHEMATIC_NUMBER";
            legacyPcbaField = "LEGACY_PCBA_NUMBER";
            legacyPcbField = "LEGACY_PCB_NUMBER";
            legacySchemaField = "LEGACY_SCHEMATIC_NUMBER";
            browseFolder = "";
            allowedToApproveWithoutAttachments = false;
            legacyDocumentTypes.Add(".DWG");
            ResetFileNameFilter();
            updateDescriptionOfLegacyDocuments = true;
            showConfirmationWhenAssociatingLegacyDocuments = true;
            attachmentsFolder = "";
            requireAttachmentsToBeginWithProjectNumber = true;
            requireAttachmentsToEndWithRevision = true;
            attachmentFileTypes.Add(new RequiredAttachment(".DOC"));
            attachmentFileTypes.Add(new RequiredAttachment(".DOCX"));
            attachmentFileTypes.Add(new RequiredAttachment(".XLS"));
            attachmentFileTypes.Add(new RequiredAttachment(".XLSX"));
            attachmentFileTypes.Add(new RequiredAttachment(".PDF"));
            localViewingFolderOption = LocalViewingFolderOptions.CTemp;
            localCheckoutMode = false;
        }

        /// <summary>
        /// Clearing the cache makes the next FileNameFilter read rebuild it from
        /// LegacyDocumentTypes.
        /// </summary>
        private void ResetFileNameFilter()
        {
            fileNameFilter = "";
        }

        /// <summary>
        /// Reads the shared instance's list and emits each extension twice, as label then pattern,
        /// all joined by '|'. The defaults give
        /// *.DOC|*.DOC|*.DOCX|*.DOCX|*.XLS|*.XLS|*.XLSX|*.XLSX|*.PDF|*.PDF, and an empty list gives
        /// an empty string.
        /// </summary>
        public string GetAttachmentFileTypes()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder("");

            foreach (IRequiredAttachment att in GlobalOptions.Instance.AttachmentFileTypes)
            {
                string type = "*" + att.DocExt + "|*" + att.DocExt;
                // The first pair is appended without a leading separator.
                if (sb.ToString() == "")
                {
                    sb.Append(type);
                }
                else
                {
                    sb.Append("|" + type);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Changes only the in-memory value and writes nothing to the file; a later LoadOptions
        /// call with PARENT_PROJECT_UID in the file replaces it.
        /// </summary>
        public void SetParentProject(long docUid)
        {
            parentProjectUid = docUid;
        }

        /// <summary>
        /// Returns the D: folder only for DTemp; CTemp and any other option give the C: folder.
        /// </summary>
        public string GetFullLocalCacheFolder()
        {
            string folder = @"C:\Temp\MWElectrical";
            if (LocalViewingFolderOption == LocalViewingFolderOptions.DTemp)
            {
                folder = @"D:\Temp\MWElectrical";
            }
            return folder;
        }
    }
}
