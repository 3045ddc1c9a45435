/*
 * Read-only settings used across the data layer: attachment folders and rules, legacy-document
 * field names and behaviour, the parent project, the PCBA, PCB and schematic field names, and
 * local viewing and checkout choices. AboutInfo reads BrowseFolder, ParentProjectUid and PcbaField
 * from it.
 */
using PCBA.Data.Enums;
using System.Collections.Generic;

namespace PCBA.Data.Interfaces
{
    public interface IGlobalOptions
    {
        bool AllowedToApproveWithoutAttachments { get; }
        string ArchiveAttachmentsFolder { get; }
        List<IRequiredAttachment> AttachmentFileTypes { get; }
        string AttachmentsFolder { get; }

        string BrowseFolder { get; }
        List<string> LegacyDocumentTypes { get; }
        string LegacyPcbaField { get; }
        string LegacyPcbField { get; }
        string LegacySchemaField { get; }
        /// <summary>
        /// AboutInfo treats a value of zero or below as no parent project.
        /// </summary>
        long ParentProjectUid { get; }
        /// <summary>
        /// AboutInfo counts document rows in which the column named here is not null.
        /// </summary>
        string PcbaField { get; }
        string PcbField { get; }
        string SchemaField { get; }
        bool ShowConfirmationWhenAssociatingLegacyDocuments { get; }
        bool UpdateDescriptionOfLegacyDocuments { get; }
        string LegacyDocumentDescriptionFormat { get; }
        bool UseCS_OnAssociateLegacyDocuments { get; }

        AttachmentSubFolderOption AttachmentSubFolder { get; }
        LocalViewingFolderOptions LocalViewingFolderOption { get; }
        bool LocalCheckoutMode { get; }
        bool RequireAttachmentsToBeginWithProjectNumber { get; }
        bool RequireAttachmentsToEndWithRevision { get; }
    }
}
