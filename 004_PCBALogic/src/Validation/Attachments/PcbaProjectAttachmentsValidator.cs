/*
 * Builds a chain of attachment checks from the flags of a required-attachment setting and runs it
 * against a project. Each set flag adds one handler, all using the same extension, in a fixed
 * order: PCBA, PCB, schematic, then the three BOMs. Missing files are therefore listed in that
 * order in the project's error message.
 */
using PCBA.Data.Interfaces;
using System;

namespace PCBA.Logic.Validation.Attachments
{
    public class PcbaProjectAttachmentsValidator
    {
        /// <summary>
        /// Head and tail of the chain; both stay null when no flag is set.
        /// </summary>
        Handler<IHaveAttachments> myHandler;
        Handler<IHaveAttachments> lastHandler;

        public PcbaProjectAttachmentsValidator(IRequiredAttachment requiredAttachment)
        {
            if(requiredAttachment.RequirePcba)
            {
                AddHandler(new PcbaHandler(requiredAttachment.DocExt));
            }

            if(requiredAttachment.RequirePcb)
            {
                AddHandler(new PcbHandler(requiredAttachment.DocExt));
            }

            if(requiredAttachment.RequireSchema)
            {
                AddHandler(new SchemaHandler(requiredAttachment.DocExt));
            }

            if(requiredAttachment.RequirePcbaBom)
            {
                AddHandler(new PcbaBomHandler(requiredAttachment.DocExt));
            }

            if(requiredAttachment.RequirePcbBom)
            {
                AddHandler(new PcbBomHandler(requiredAttachment.DocExt));
            }

            if(requiredAttachment.RequireSchemaBom)
            {
                AddHandler(new SchemaBomHandler(requiredAttachment.DocExt));
            }            
        }

        /// <summary>
        /// The first handler becomes the head; each later one is linked from the current tail,
        /// which then moves to it.
        /// </summary>
        private void AddHandler(Handler<IHaveAttachments> handler)
        {
            if(myHandler == null)
            {
                myHandler = handler;                
            }
            else
            {
                lastHandler.SetNext(handler);
            }
            lastHandler = handler;
        }

        /// <summary>
        /// Returns false when a handler counted a miss or one threw. Missing file names end up in
        /// project.ErrorMessage, while errMsg carries only an exception's message.
        /// </summary>
        public bool ValidationOk(IHaveAttachments project, out string errMsg)
        {
            bool mbRtn = true;
            errMsg = "";

            // With no handler configured nothing is checked and the result is true.
            if(myHandler != null)
            {
                try
                {
                    myHandler.Handle(project);
                }
                catch(Exception e)
                {
                    mbRtn = false;
                    if(project.ErrorMessage == "")
                    {
                        project.ErrorMessage = e.Message;
                    }
                    else
                    {
                        project.ErrorMessage = project.ErrorMessage + Environment.NewLine + e.Message;
                    }
                    errMsg = e.Message;
                }
                // The count is read from the project as it stands, so a project object that
                // already carries errors fails even when every attachment is present.
                if(project.ErrorCount > 0)
                {
                    mbRtn = false;
                }
            }
            return mbRtn;
        }
    }
}
