/*
 * Requires the PCB attachment, named like "1234.C.pdf" for PCB number 1234, revision C and
 * extension ".pdf".
 */
namespace PCBA.Logic.Validation.Attachments
{
    class PcbHandler : AttachmentHandlerBase
    {
        public PcbHandler(string docExt) : base(docExt)
        { }

        protected override string GetFileName(IHaveAttachments request)
        {
            return $"{request.PcbNumber.PcbNumber}.{request.CurrentRev}{DocExt}";
        }
    }
}
