/*
 * Runs a PCBA project through a fixed chain of checks: required folders, PCBA file, PCB file,
 * schematic file, then duplicate project. Each check records errors instead of throwing, so all of
 * them run and their messages are combined. An exception anywhere yields false with only that
 * exception's message.
 */
using System;
using PCBA.Data.Interfaces;
using PCBA.Logic.Exceptions;

namespace PCBA.Logic.Validation.Projects
{
    public class PcbaProjectValidator
    {
        /// <summary>
        /// One shared instance, whose chain is built once and reused for every call.
        /// </summary>
        private static readonly Lazy<PcbaProjectValidator> _lazy = new Lazy<PcbaProjectValidator>(() => new PcbaProjectValidator());
        Handler<ProjectValidationLogic> myHandler;

        public static PcbaProjectValidator Instance => _lazy.Value;

        public PcbaProjectValidator()
        {
            myHandler = new NecessaryFoldersHandler();
            myHandler.SetNext(new PcbaFileHandler()).SetNext(new PcbFileHandler()).SetNext(new SchematicFileHandler()).SetNext(new DuplicateProjectCheck());
        }        
        
        public bool ValidationOk(IAmAPcbaProject project, out string errMsg)
        {
            bool mbRtn = true;
            errMsg = "";

            ProjectValidationLogic vLogic = new ProjectValidationLogic(project);
            try
            {
                myHandler.Handle(vLogic);
                mbRtn = vLogic.AllOk;
                errMsg = vLogic.ErrorMessage;
            }
            catch(Exception e)
            {
                mbRtn = false;
                errMsg = e.Message;
            }
            return mbRtn;
        }
    }
}
