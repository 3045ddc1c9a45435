/*
 * Requires the schematic BOM attachment, named like "1234_BOM.C.pdf" for schematic part number
 * 1234, revision C, extension ".pdf".
 */
namespace PCBA.Logic.Validation.Attachments
{
    class SchemaBomHandler : AttachmentHandlerBase
    {
        public SchemaBomHandler(string docExt) : base(docExt)
        { }

        protected override string GetFileName(IHaveAttachments request)
        {
            return $"{request.SchematicFiles.SchematicPartNumber}_BOM.{request.CurrentRev}{DocExt}";
        }
    }
}
