/*
 * Error collector for the project checks that also carries the project being checked.
 */
using PCBA.Data.Interfaces;

namespace PCBA.Logic.Validation.Projects
{
    class ProjectValidationLogic : ValidationLogicBase
    {
        public IAmAPcbaProject Project;

        public ProjectValidationLogic(IAmAPcbaProject project) : base()
        {
            Project = project;
        }
    }
}
