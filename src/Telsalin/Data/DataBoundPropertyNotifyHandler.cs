/*
 * Turns each OnChanged into a PropertyChanged event carrying the changed name. It also provides
 * uncached GetItem and SetItem that go straight to the bridge by name. Writes through SetItem use
 * HandlerReplace, which calls OnChanged and so raises PropertyChanged. MyProperties returns null
 * here; subclasses override it to supply column names.
 */
using System;
using System.ComponentModel;

namespace Telsalin.Data {
    public class DataBoundPropertyNotifyHandler : DataBoundHandler, INotifyPropertyChanged {
        private PropertyChangedEventHandler onPropertyChanged;

        internal void OnPropertyChanged(String name) {
            if (onPropertyChanged != null)
                onPropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// Contributes the handler's name to the ElementChanged path.
        /// </summary>
        internal override Object Tag() {
            return _name;
        }

        public override void OnChanged(DATA_UPDATE_REASON why, int index, String name) {
            OnPropertyChanged(name);
        }

        public virtual event PropertyChangedEventHandler PropertyChanged {
            add {
                onPropertyChanged = (PropertyChangedEventHandler)Delegate.Combine(onPropertyChanged, value);
                GC.KeepAlive(this);
            }

            remove {
                onPropertyChanged = (PropertyChangedEventHandler)Delegate.Remove(onPropertyChanged, value);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// col and type are ignored; the whole named value is read with index -1.
        /// </summary>
        unsafe public Object GetItem(int col, String name, Type type) {
            return HandlerGetItem(name, -1);
        }

        unsafe public void SetItem(int col, String name, Object value) {
            HandlerReplace(name, value);
        }

        virtual public TelsalinRowPropertyDescriptor MyProperties() {
            return null;
        }
    }
}
