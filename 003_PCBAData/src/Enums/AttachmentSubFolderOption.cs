/*
 * Values of IGlobalOptions.AttachmentSubFolder, numbered 0, 1 and 2 in declared order.
 */
namespace PCBA.Data.Enums
{
    public enum AttachmentSubFolderOption
    {
        RootFolder,
        ByPcbaNumber,
        CustomScript
    }
}
