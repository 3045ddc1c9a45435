/*
 * Stand-in for the file helpers of GARVAREN.Common, the maker's shared library beside the host.
 */
using System.IO;

namespace GARVAREN.Common
{
    public static class Files
    {
        /// <summary>Deletes a file, clearing its read-only flag first; true when it is gone.</summary>
        public static bool DeleteFileSafe(string fileName)
        {
            try
            {
                if (File.Exists(fileName))
                {
                    File.SetAttributes(fileName, FileAttributes.Normal);
                    File.Delete(fileName);
                }
                return !File.Exists(fileName);
            }
            catch (System.Exception)
            {
                return false;
            }
        }
    }
}
