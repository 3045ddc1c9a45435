/*
 * Prepares the attachment-added script: OnAddMWElectricalAttachment.LST in the custom script
 * folder, with matching .IN and .OUT temp files. Its inputs are the project id, the file path, the
 * archiving flag and both attachment roots, ready for ExecuteScript.
 */
using PCBA.Data.Options;
using SharedCode;
using System;

namespace PCBA.Data.CustomScripts
{
    public class OnAddPcbaAttachment : CustomScript
    {
        public OnAddPcbaAttachment(long prjUid, string filePath, Boolean archiving)
        {
            _fileDirectory = Constants.CustomScriptFolder;
            _fileNameNoExt = "OnAddMWElectricalAttachment";
            _fileExt = ".LST";
            _inputFile = _fileNameNoExt + ".IN";
            _outputFile = _fileNameNoExt + ".OUT";

            InputValues.Add("@PCBA_UNIQUE_ID", prjUid.ToString());
            InputValues.Add("@FILE_PATH", filePath);
            InputValues.Add("@ARCHIVING", General.ConverToInt(archiving).ToString());
            InputValues.Add("@ATTACHMENTS_ROOT", GlobalOptions.Instance.AttachmentsFolder);
            InputValues.Add("@ARCHIVED_ATTACHMENTS_ROOT", GlobalOptions.Instance.ArchiveAttachmentsFolder);
        }
    }
}
