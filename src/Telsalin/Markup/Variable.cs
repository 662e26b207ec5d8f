/*
 * Markup extension that binds a target property two ways to the member Name of a bound value. It
 * fetches the value as Collection does, then builds a Binding whose path is Name and whose source
 * is that value. It attaches the binding to the target and returns what the binding provides.
 * Example: a Name of Total gives a binding to the source's Total.
 */
using System;
using System.Windows.Markup;
using System.Windows.Data;
using System.Windows;

namespace Telsalin.Markup
{
    public class Variable : MarkupBase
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

            int currentThreadId = 0, outer_error_code = 0;

            BridgeModule.SyncDoDataBind(_sdyalog, DATA_HANDLER_INFO.TYPE_XML_COLLECTION, ref currentThreadId, ref outer_error_code, _Name, 0/*guiThread*/, 0,
                null, ref result);

            IProvideValueTarget target = serviceProvider.GetService(typeof(IProvideValueTarget)) as IProvideValueTarget;

            object recursive_result = null;

            // Without a target service no binding is made and null is returned, not the fetched
            // value. The casts below require a DependencyObject target and a DependencyProperty.
            if (target != null)
            {
                Binding binding = new Binding(_Name);
                binding.Source = result;
                binding.Mode = BindingMode.TwoWay;

                DependencyProperty _Input = (DependencyProperty)target.TargetProperty;
                BindingOperations.SetBinding((DependencyObject)target.TargetObject, _Input, binding);

                recursive_result = binding.ProvideValue(serviceProvider);
            }

            GC.KeepAlive(this);
            
            return recursive_result;
        }
    }
}
