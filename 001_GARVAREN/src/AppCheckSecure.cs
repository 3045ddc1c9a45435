/*
 * Where the maker's products keep their shared (default) licence files.
 */
namespace GARVAREN
{
    internal static class AppCheckSecure
    {
        internal const string sharedLicensesFolder = @"C:\Program Files (x86)\Common Files\Dalderio\GARVAREN\Shared";
    }
}
