/*
 * Requires the PCBA BOM attachment, named like "1234_BOM.C.pdf" for PCBA number 1234, revision C,
 * extension ".pdf".
 */
namespace PCBA.Logic.Validation.Attachments
{
    class PcbaBomHandler : AttachmentHandlerBase
    {
        public PcbaBomHandler(string docExt) : base(docExt)
        { }

        protected override string GetFileName(IHaveAttachments request)
        {
            return $"{request.PcbaNumber.PcbaNumber}_BOM.{request.CurrentRev}{DocExt}";
        }
    }
}
