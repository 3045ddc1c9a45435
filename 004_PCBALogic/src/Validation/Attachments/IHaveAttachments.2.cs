using PCBA.Data.Interfaces;

namespace PCBA.Logic.Validation.Attachments
{
    public interface IHaveAttachments
    {
        long DocUid { get; }
        string CurrentRev { get; }
        bool CurrentRevOnly { get; }
        IHavePcbaNumber PcbaNumber { get; }
        IHavePcbNumber PcbNumber { get; }
        IHaveSchematicFiles SchematicFiles { get; }
        int ErrorCount { get; set; }
        string ErrorMessage { get; set; }
    }
}
