/*
 * Prepares OnAssociateLegacyDocument.LST from the custom script folder, with matching .IN and .OUT
 * temp files, and passes the project and legacy document unique ids as inputs for ExecuteScript.
 */
namespace PCBA.Data.CustomScripts
{
    public class OnAssociateLegacyDocument_PostEvent : CustomScript
    {
        public OnAssociateLegacyDocument_PostEvent(long prjUid, long legacyDocUid)
        {
            _fileDirectory = Constants.CustomScriptFolder;
            _fileNameNoExt = "OnAssociateLegacyDocument";
            _fileExt = ".LST";
            _inputFile = _fileNameNoExt + ".IN";
            _outputFile = _fileNameNoExt + ".OUT";

            InputValues.Add("@PCBA_UNIQUE_ID", prjUid.ToString());
            InputValues.Add("@DOCUMENT_UNIQUE_ID", legacyDocUid.ToString());
        }
    }
}
