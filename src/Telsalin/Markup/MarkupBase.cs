/*
 * Base for the markup extensions here. A static host interface pointer, shared by every instance,
 * is copied into the instance's _sdyalog by InitSTelsalin, or replaced there by a per-workspace
 * pointer from LoadDataLibrary. On its own, ProvideValue yields null.
 */
using System;
using System.Windows.Markup;

namespace Telsalin.Markup
{
    public class MarkupBase : MarkupExtension
    {
        /// <summary>
        /// Interface pointer used by this instance; it is chosen by one of the InitSTelsalin
        /// overloads.
        /// </summary>
        internal unsafe sTelsalinInterfaces* _sdyalog;
        private static unsafe sTelsalinInterfaces* _host_sdyalog;

        internal static unsafe sTelsalinInterfaces* host_sdyalog
        {
            get { return _host_sdyalog; }
            set { _host_sdyalog = value; }
        }

        internal unsafe void InitSTelsalin()
        {
            _sdyalog = host_sdyalog;
            GC.KeepAlive(this);
        }

        internal unsafe void InitSTelsalin(string ws, string data)
        {
            // An empty or null workspace name falls back to the host pointer.
            if (String.IsNullOrEmpty(ws))
                _sdyalog = host_sdyalog;
            else
                _sdyalog = BridgeModule.LoadDataLibrary(ws, data);
            GC.KeepAlive(this);
        }

        public override Object ProvideValue(IServiceProvider serviceProvider)
        {
            return null;
        }
    }
}
