/*
 * Wraps a document's unique id and reads its id field once, at construction. ToString returns that
 * id, which the legacy handlers put into their error messages.
 */
using PCBA.Data.Database;
using PCBA.Data.Interfaces;

namespace PCBA.Logic.Validation.LegacyDocuments
{
    class DocumentRecord : IHaveAUniqueId
    {
        long uniqueId;
        string id;

        public long UniqueId => uniqueId;

        public DocumentRecord(long uid)
        {
            uniqueId = uid;
            id = DBConnection.Instance.Database.GetDocumentValue(uniqueId, SharedCode.Localizer.IdField);
        }

        public override string ToString()
        {
            return id;
        }
    }
}
