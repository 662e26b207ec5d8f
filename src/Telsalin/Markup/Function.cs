/*
 * Markup extension that supplies a delegate for an event from the function named Name. It always
 * uses the host interface pointer and finds the event being set through IProvideValueTarget. It
 * then asks SyncDoDataBind with kind TYPE_GET_DELEGATE for a value of that event's handler type.
 */
using System;
using System.Windows.Markup;
using System.Reflection;

namespace Telsalin.Markup
{
    public class Function : MarkupBase
    {
        private string _Name;

        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
            }
        }

        public override unsafe Object ProvideValue(IServiceProvider serviceProvider)
        {
            Type t = null;
            object result = null;
            
            InitSTelsalin();

            IProvideValueTarget target = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;

            if (target != null)
            {
                EventInfo ei = target.TargetProperty as EventInfo;
                if (ei != null)
                    t = ei.EventHandlerType;
            }
            // No target service, or a target that is not an event (a plain property, for
            // instance), leaves t null and is rejected.
            if (null == t)
                throw new MarkupException("A function cannot be assigned to this member");

            int currentThreadId = 0, outer_error_code = 0;

            BridgeModule.SyncDoDataBind(_sdyalog, DATA_HANDLER_INFO.TYPE_GET_DELEGATE, ref currentThreadId, ref outer_error_code, _Name, 0/*guiThread*/, 0,
                t, ref result);
            GC.KeepAlive(this);
            return result;
        }
    }
}
