/*
 * Three classes each keep one static ToTelsalin object, built in their static constructor from the
 * executing assembly, "temp", their full type name, 1 and their type. Each instance registers
 * itself through InstanceCreate and keeps the int it gets back. The two web controls answer
 * ASP.NET postback and post-data calls by passing the method name, the arguments and that int to
 * api.Invoke, so what they do is decided behind the api object. SimpleCtl registers on
 * construction and releases through InstanceDispose, while TemperatureConverterCtl3 adds a
 * single-handler Export event.
 */
using Telsalin;
namespace DalvaTia
{
    public partial class TemperatureConverterCtl3 : System.Web.UI.Control, System.Web.UI.IPostBackEventHandler, System.Web.UI.IPostBackDataHandler
    {
        /// <summary>
        /// Shared by every instance; the static constructor assigns it before any instance
        /// constructor runs, so InstanceCreate never sees it unset.
        /// </summary>
        private static ToTelsalin api;
        /// <summary>
        /// Int returned by InstanceCreate for this instance; every forwarded call hands it back to
        /// api to say which instance is meant.
        /// </summary>
        private int compositeMask;
        private ExportDelegate exportHandler;

        static TemperatureConverterCtl3()
        {
            // Reading the bridge member first makes sure TelsalinLocalBridgeLoader is initialised
            // before the ToTelsalin object below is built.
            _ = Telsalin.TelsalinLocalBridgeLoader.bridge;
            api = new ToTelsalin(
                System.Reflection.Assembly.GetExecutingAssembly(),
                "temp",
                "DalvaTia.TemperatureConverterCtl3", 1, typeof(DalvaTia.TemperatureConverterCtl3));
            StaticTest();
        }

        public TemperatureConverterCtl3()
        {
            compositeMask = api.InstanceCreate(this, null);
        }

        private int __nb4e08a37812e71d5a920cacb() { return compositeMask; }

        void TestInvoke() { }

        static void StaticTest() { }

        public void RenderBase(System.Web.UI.HtmlTextWriter writer)
        {
            // Render is protected on Control, so this public method lets outside code reach the
            // base rendering directly.
            base.Render(writer);
        }

        public event ExportDelegate Export
        {
            add
            {
                // Export -= value runs the remove accessor, which clears exportHandler, so after
                // the next line only one handler is held: subscribing B after A drops A.
                Export -= value;
                exportHandler = value;
            }
            remove
            {
                // Clears the handler whatever delegate is passed, so removing one that was never
                // added still unsubscribes the current one.
                exportHandler = null;
            }
        }

        public void RaiseExport(object sender, ExportEventArgs e)
        {
            // With no subscriber the raise is skipped instead of throwing on a null delegate.
            if (exportHandler == null)
            {
                return;
            }
            exportHandler(sender, e);
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            api.Invoke(__nb4e08a37812e71d5a920cacb(), "RaisePostBackEvent", new object[] { eventArgument }, null);
        }

        public bool LoadPostData(string postDataKey, System.Collections.Specialized.NameValueCollection postCollection)
        {
            // Only the posted value under postDataKey is sent, not the whole collection; an absent
            // key yields null. typeof(bool) names the expected result, which is cast back to bool.
            return (bool)api.Invoke(__nb4e08a37812e71d5a920cacb(), "LoadPostData", new object[] { postDataKey, postCollection[postDataKey] }, typeof(bool));
        }

        public void RaisePostDataChangedEvent()
        {
            // An empty array is passed because this call carries no arguments.
            api.Invoke(__nb4e08a37812e71d5a920cacb(), "RaisePostDataChangedEvent", new object[0], null);
        }
    }

    public partial class TemperatureConverterCtl2 : System.Web.UI.Control, System.Web.UI.IPostBackEventHandler, System.Web.UI.IPostBackDataHandler
    {
        private static ToTelsalin api;
        private int compositeMask;

        static TemperatureConverterCtl2()
        {
            _ = Telsalin.TelsalinLocalBridgeLoader.bridge;
            api = new ToTelsalin(
                System.Reflection.Assembly.GetExecutingAssembly(),
                "temp",
                "DalvaTia.TemperatureConverterCtl2", 1, typeof(DalvaTia.TemperatureConverterCtl2));
            StaticTest();
        }

        public TemperatureConverterCtl2()
        {
            // Same registration as the other control; the int kept here routes the three postback
            // methods below.
            compositeMask = api.InstanceCreate(this, null);
        }

        private int __nb4e08a37812e71d5a920cacb() { return compositeMask; }

        void TestInvoke() { }

        static void StaticTest() { }

        public void RenderBase(System.Web.UI.HtmlTextWriter writer)
        {
            base.Render(writer);
        }

        public void RaisePostBackEvent(string eventArgument)
        {
            api.Invoke(__nb4e08a37812e71d5a920cacb(), "RaisePostBackEvent", new object[] { eventArgument }, null);
        }

        public bool LoadPostData(string postDataKey, System.Collections.Specialized.NameValueCollection postCollection)
        {
            return (bool)api.Invoke(__nb4e08a37812e71d5a920cacb(), "LoadPostData", new object[] { postDataKey, postCollection[postDataKey] }, typeof(bool));
        }

        public void RaisePostDataChangedEvent()
        {
            api.Invoke(__nb4e08a37812e71d5a920cacb(), "RaisePostDataChangedEvent", new object[0], null);
        }
    }

    public partial class SimpleCtl : System.IDisposable
    {
        private static ToTelsalin api;
        private int compositeMask;

        public SimpleCtl()
        {
            // Registration needs api, which the static constructor has set by the time any
            // instance is created.
            compositeMask = api.InstanceCreate(this, null);
        }

        public void Dispose()
        {
            // Releases this instance through api using the int stored at construction.
            api.InstanceDispose(__nb4e08a37812e71d5a920cacb(), 1, 0);
        }

        static SimpleCtl()
        {
            _ = Telsalin.TelsalinLocalBridgeLoader.bridge;
            api = new ToTelsalin(
                System.Reflection.Assembly.GetExecutingAssembly(),
                "temp",
                "DalvaTia.SimpleCtl", 1, typeof(DalvaTia.SimpleCtl));
            StaticTest();
        }

        private int __nb4e08a37812e71d5a920cacb() { return compositeMask; }

        void TestInvoke() { }

        static void StaticTest() { }
    }

    /// <summary>
    /// Carries no data beyond EventArgs; handlers learn only the sender passed to RaiseExport.
    /// </summary>
    public class ExportEventArgs : System.EventArgs
    {
    }

    public delegate void ExportDelegate(object sender, ExportEventArgs e);
}
