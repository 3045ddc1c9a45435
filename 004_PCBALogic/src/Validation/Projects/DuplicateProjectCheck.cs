/*
 * Adds an error when a document already exists whose file name is the project's PCBA number plus
 * ".ZIP". Problems are recorded on the request rather than thrown, so the chain always continues.
 */
using PCBA.Data.Database;
using PCBA.Data.Interfaces;
using PCBA.Data.Localization;
using System;
using System.Reflection;

namespace PCBA.Logic.Validation.Projects
{
    class DuplicateProjectCheck : Handler<ProjectValidationLogic>
    {
        AppLocalization Localizer => AppLocalization.Instance;

        public DuplicateProjectCheck() : base()
        { }

        public override void Handle(ProjectValidationLogic request)
        {
            if(request.Project is IHavePcbaNumber)
            {
                IHavePcbaNumber dcProject = request.Project as IHavePcbaNumber;
                if(DuplicateProjectExists(dcProject))
                {
                    request.AddError($"{Localizer.GetValue("DUPLICATE PROJECT ALREADY REGISTERED:")} {dcProject.PcbaNumber}");
                }
            }
            else
            {
                // A project without a PCBA number cannot be checked, so it is recorded as an error
                // instead of being skipped.
                request.AddError($"{Localizer.GetValue("DUPLICATE PROJECT CHECK - INAPPROPRIATE TYPE:")} {request.Project}");
            }
            base.Handle(request);
        }

        private bool DuplicateProjectExists(IHavePcbaNumber request)
        {
            Log.TraceStart(GetType().FullName, MethodBase.GetCurrentMethod().Name, request.ToString());
            bool mbRtn = false;
            // For PCBA number 1234 the file name looked up is "1234.ZIP". A unique id found in any
            // document row means a duplicate.
            string fileName = request.PcbaNumber + ".ZIP";
            string sql = $"SELECT {SharedCode.Localizer.UidField} FROM {SharedCode.Localizer.DocTable} WHERE {SharedCode.Localizer.FileNameField} = '{fileName.Replace("'", "''")}'";
            if(DBConnection.Instance.Database.GetValue(sql) != "")
            {
                mbRtn = true;
            }
            Log.TraceEnd(GetType().FullName, MethodBase.GetCurrentMethod().Name, request.ToString(), mbRtn);
            return mbRtn;
        }
    }
}
