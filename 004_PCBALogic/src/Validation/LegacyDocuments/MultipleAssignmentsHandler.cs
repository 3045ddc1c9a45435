/*
 * Rejects a document whose id is already referenced by another document through one of the
 * configured legacy PCBA, PCB or schematic fields. A hit throws a ValidationException naming the
 * referencing document, which stops the chain; otherwise the request goes on to the next handler.
 */
using PCBA.Data.Database;
using PCBA.Data.Interfaces;
using PCBA.Data.Localization;
using PCBA.Data.Options;
using System.Collections.Generic;

namespace PCBA.Logic.Validation.LegacyDocuments
{
    class MultipleAssignmentsHandler : Handler<IHaveAUniqueId>
    {
        AppLocalization Localizer => AppLocalization.Instance;

        public MultipleAssignmentsHandler() : base()
        { }

        public override void Handle(IHaveAUniqueId request)
        {
            if(HasMultipleAssignments(request, out string otherId))
            {
                string mesg = Localizer.GetValue("DOCUMENT <ID> IS ALREADY ASSIGNED:").Replace("<ID>", request.ToString());
                string errMsg = $"{mesg} {otherId}";
                throw new PCBA.Logic.Exceptions.ValidationException(errMsg);
            }
            base.Handle(request);
        }

        /// <summary>
        /// The fields are tried in the order PCBA, PCB, schematic, and the search stops at the
        /// first one that finds a referencing document.
        /// </summary>
        private bool HasMultipleAssignments(IHaveAUniqueId request, out string otherId)
        {
            bool mbRtn = false;
            otherId = "";
            List<string> fields = new List<string>();
            fields.Add(GlobalOptions.Instance.LegacyPcbaField);
            fields.Add(GlobalOptions.Instance.LegacyPcbField);
            fields.Add(GlobalOptions.Instance.LegacySchemaField);

            // The id is read again from the database by unique id rather than taken from the
            // request's ToString.
            string origId = DBConnection.Instance.Database.GetDocumentValue(request.UniqueId, SharedCode.Localizer.IdField);

            foreach(string field in fields)
            {
                if(AlreadyAssignedToField(origId, field, out string id))
                {
                    mbRtn = true;
                    otherId = id;
                    break;
                }
            }
            return mbRtn;
        }

        /// <summary>
        /// Any row whose given field equals the id counts. An empty result from GetValue means no
        /// such row and so no assignment.
        /// </summary>
        private bool AlreadyAssignedToField(string origId, string field, out string id)
        {
            bool mbRtn = false;
            id = "";
            string sql = $"SELECT {SharedCode.Localizer.IdField} FROM {SharedCode.Localizer.DocTable} WHERE {field} = '{origId.Replace("'", "''")}'";
            id = DBConnection.Instance.Database.GetValue(sql);
            if(id != "")
            {
                mbRtn = true;
            }
            return mbRtn;
        }
    }
}
