/*
 * Requires the PCBA attachment, named like "1234.C.pdf" for PCBA number 1234, revision C and
 * extension ".pdf".
 */
namespace PCBA.Logic.Validation.Attachments
{
    class PcbaHandler : AttachmentHandlerBase
    {
        public PcbaHandler(string docExt) : base(docExt)
        { }

        protected override string GetFileName(IHaveAttachments request)
        {
            return $"{request.PcbaNumber.PcbaNumber}.{request.CurrentRev}{DocExt}";
        }
    }
}
