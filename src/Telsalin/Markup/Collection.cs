/*
 * Markup extension that resolves Name to a bound value. InitSTelsalin picks the interface pointer:
 * the host's when Workspace is empty, otherwise the one loaded for Workspace and Name.
 * SyncDoDataBind with kind TYPE_XML_COLLECTION then fills result, which becomes the extension's
 * value.
 */
using System;
using System.Windows.Markup;

namespace Telsalin.Markup
{
    public class Collection : MarkupBase
    {
        private string _Name;
        private string _Workspace;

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

        public string Workspace
        {
            get
            {
                return _Workspace;
            }
            set
            {
                _Workspace = value;
            }
        }

        public override unsafe Object ProvideValue(IServiceProvider serviceProvider)
        {
            object result = null;
            InitSTelsalin(_Workspace, _Name);

            // Both are passed by reference and start at 0; their values after the call are not
            // read.
            int currentThreadId = 0, outer_error_code = 0;
          
            BridgeModule.SyncDoDataBind(_sdyalog, DATA_HANDLER_INFO.TYPE_XML_COLLECTION, ref currentThreadId, ref outer_error_code, _Name, 0/*guiThread*/, 0,
                null, ref result);
            GC.KeepAlive(this);
            return result;
        }
    }
}
