/*
 * Requires the PCB BOM attachment, named like "1234_BOM.C.pdf" for PCB number 1234, revision C,
 * extension ".pdf".
 */
namespace PCBA.Logic.Validation.Attachments
{
    class PcbBomHandler : AttachmentHandlerBase
    {
        public PcbBomHandler(string docExt) : base(docExt)
        { }

        protected override string GetFileName(IHaveAttachments request)
        {
            return $"{request.PcbNumber.PcbNumber}_BOM.{request.CurrentRev}{DocExt}";
        }
    }
}
