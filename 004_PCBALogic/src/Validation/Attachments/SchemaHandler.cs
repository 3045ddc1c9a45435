/*
 * Requires the schematic attachment, named like "1234.C.pdf" for schematic part number 1234,
 * revision C and extension ".pdf".
 */
namespace PCBA.Logic.Validation.Attachments
{
    class SchemaHandler : AttachmentHandlerBase
    {
        public SchemaHandler(string docExt) : base(docExt)
        { }

        protected override string GetFileName(IHaveAttachments request)
        {
            return $"{request.SchematicFiles.SchematicPartNumber}.{request.CurrentRev}{DocExt}";
        }
    }
}
