/*
 * Rejects a document whose state field is not the released state, throwing a ValidationException
 * that names the document and its actual state; otherwise it passes the request on.
 */
using PCBA.Data.Database;
using PCBA.Data.Interfaces;
using PCBA.Data.Localization;
using PCBA.Logic.Exceptions;

namespace PCBA.Logic.Validation.LegacyDocuments
{
    class StateHandler : Handler<IHaveAUniqueId>
    {
        AppLocalization Localizer => AppLocalization.Instance; 

        public StateHandler() : base()
        { }

        public override void Handle(IHaveAUniqueId request)
        {
            if(!HasValidState(request, out string state))
            {
                string mesg = Localizer.GetValue("DOCUMENT <ID> IS IN AN INAPPROPRIATE STATE:").Replace("<ID>", request.ToString());
                string errMsg = $"{mesg} {state}";
                throw new ValidationException(errMsg);
            }
            base.Handle(request);
        }

        private bool HasValidState(IHaveAUniqueId request, out string state)
        {
            bool mbRtn = true;
            state = DBConnection.Instance.Database.GetDocumentValue(request.UniqueId, SharedCode.Localizer.StateField);
            // Both sides are upper-cased, so a stored state that differs only in letter case still
            // passes.
            if(state.ToUpper() != SharedCode.Localizer.ReleasedState.ToUpper())
            {
                mbRtn = false;
            }
            return mbRtn;
        }
    }
}
