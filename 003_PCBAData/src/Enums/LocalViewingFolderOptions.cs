/*
 * Values of IGlobalOptions.LocalViewingFolderOption: CTemp is 0 and DTemp is 1.
 */
namespace PCBA.Data.Enums
{
    public enum LocalViewingFolderOptions
    {
        CTemp,
        DTemp
    }
}
