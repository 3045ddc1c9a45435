/*
 * Base link of a handler chain: Handle forwards to the next link, if there is one, so overrides
 * continue the chain by calling base.Handle. SetNext returns its argument, so calls can be
 * chained.
 */
using PCBA.Data.Logging;
using PCBA.Logic.Interfaces;

namespace PCBA.Logic.Validation
{
    abstract class Handler<T> : IHandler<T> where T : class
    {
        protected GARVAREN.Common.Logging.ILogger Log;
        IHandler<T> Next { get; set; }

        public Handler()
        {
            Log = PCBA.Data.Logging.AppLogger.Instance.Logger;
        }

        public IHandler<T> SetNext(IHandler<T> next)
        {
            Next = next;
            return Next;
        }

        public virtual void Handle(T request)
        {
            Next?.Handle(request);
        }
    }
}
