/*
 * Builds the attachment-check request from a PCBA project, starting with a zero error count and an
 * empty message so handlers can append to it.
 */
using PCBA.Data.Database;
using PCBA.Data.Interfaces;

namespace PCBA.Logic.Validation.Attachments
{
    public class PcbaProjectAttachments : IHaveAttachments
    {
        public long DocUid { get; private set; }
        public string CurrentRev { get; private set; }
        public bool CurrentRevOnly { get; private set; }
        public IHavePcbaNumber PcbaNumber { get; private set; }
        public IHavePcbNumber PcbNumber { get; private set; }
        public IHaveSchematicFiles SchematicFiles { get; private set; }
        public int ErrorCount { get; set; }
        public string ErrorMessage { get; set; }

        public PcbaProjectAttachments(IAmAPcbaProject pcbaProject, bool currentRevOnly)
        {
            ErrorCount = 0;
            ErrorMessage = "";
            DocUid = pcbaProject.UniqueId;
            // The revision is read from the database once here, so a later revision change is not
            // seen by the handlers.
            CurrentRev = DBConnection.Instance.Database.GetDocumentValue(DocUid, SharedCode.Localizer.RevField);
            CurrentRevOnly = currentRevOnly;            
            // One project object is the source of all three numbers used to build file names.
            PcbaNumber = pcbaProject; 
            PcbNumber = pcbaProject; 
            SchematicFiles = pcbaProject;
        }
    }
}
