/*
 * Wraps the current WCF operation context, if any, so callers read incoming message headers and
 * properties through overridable members.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;

using Zentevik.iX.DependencyInjection;

namespace Zentevik.Platform
{
    public class OperationContextProvider : IComponentResolvable
    {
        public virtual bool TryGetOperationContext(out OperationContextEx context)
        {
            // Outside a service operation there is no current context, so false is returned with a
            // null context.
            if (OperationContext.Current == null)
            {
                context = null;
                return false;
            }
            // A new wrapper is created on each call.
            context = new OperationContextEx(OperationContext.Current);
            return true;
        }
    }

    public class OperationContextEx
    {
        readonly OperationContext _context;

        public OperationContextEx(OperationContext context)
        {
            _context = context;
        }

        public virtual MessageHeaders IncomingMessageHeaders => _context.IncomingMessageHeaders;

        public virtual MessageProperties IncomingMessageProperties => _context.IncomingMessageProperties;
    }
}
