/*
 * Supplies the application name, the custom script folder and extension, the full paths of two
 * named script files, and the wildcard patterns used to spot system files. The script folder is
 * read from the shared PDM API option on first use and kept after that.
 */
using System.Collections.Generic;
using System.IO;

namespace PCBA.Data
{
    public static class Constants
    {
        public const string AppName = "ZenlaBex";

        public static string CustomScriptFolder
        {
            get
            {
                // An empty value marks "not read yet", so if the option itself comes back empty it
                // is asked for again on the next access.
                if(_customScriptFolder == "")
                {
                    _customScriptFolder = SharedCode.SharedCode.MyMwPdmApi.GetOption("LST_DIR");
                }
                return _customScriptFolder;
            }
        }

        public const string CustomScriptExt = ".LST";

        public const string OnAddPcbaAttachmentFileNameNoExt = "OnAddMWElectricalAttachment";

        public static string OnAddPcbaAttachmentFullFileName
        {
            get { return Path.Combine(CustomScriptFolder, OnAddPcbaAttachmentFileNameNoExt + CustomScriptExt); }
        }
        public const string OnAssociateLegacyDocumentFileNameNoExt = "OnAssociateLegacyDocument";

        public static string OnAssociateLegacyDocumentFullFileName
        {
            get { return Path.Combine(CustomScriptFolder, OnAssociateLegacyDocumentFileNameNoExt + CustomScriptExt); }
        }

        public static readonly IList<string> SystemFiles = new List<string>() { "*.GZ", "*.TREE", "__DBWUNCHK__*" };

        private static string _customScriptFolder = "";
    }
}
