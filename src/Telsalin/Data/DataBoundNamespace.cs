/*
 * Adds a per-column cache to a property-notifying handler: _prop_value holds the last fetched
 * value and _prop_dirty marks stale entries. Column names come from MyProperties, which subclasses
 * supply. GetItem fetches from the bridge only when a column is dirty, and SetItem writes through
 * and then caches the value. OnChanged marks the named column dirty and raises PropertyChanged.
 * The handler's Tag is an id/token reference.
 */
using System;

namespace Telsalin.Data {

    public class DataBoundNamespace : DataBoundPropertyNotifyHandler, ITelsalinCollection {
        /// <summary>
        /// Indexed by column, in the same order as MyProperties()._prop_names.
        /// </summary>
        private bool[] _prop_dirty;
        private object[] _prop_value;

        internal override Object Tag() {
            return new DataBoundNamespaceReference(_id, _token);
        }
        /// <summary>
        /// Sizes the cache from MyProperties, every column dirty, as RowInit does for a row.
        /// </summary>
        public DataBoundNamespace() {
            // MyProperties is virtual and is called here, during construction. If it returns null
            // the arrays stay null, so GetItem and OnChanged require a non-null MyProperties.
            TelsalinRowPropertyDescriptor props = MyProperties();
            if (props != null) {
                _prop_dirty = new bool[props._prop_names.Length];
                _prop_value = new object[props._prop_names.Length];
                for (int ii = 0; ii < props._prop_names.Length; ii++)
                    _prop_dirty[ii] = true;
            }
        }

        public DataBoundNamespaceReference @ref() {
            return new DataBoundNamespaceReference(_id, _token);
        }

        public virtual DataBoundHandler GetHandler() {
            return this;
        }

        public virtual ITelsalinCollection GetParentCollection() {
            return null;
        }

        public virtual void SetParentCollection(ITelsalinCollection value) {
            throw new System.NotSupportedException();
        }

        public virtual void InnerCollectionChanged(InnerCollectionChangedArgs args) {
        }

        virtual public unsafe int GetPickVector(int* pick) {
            return 0;
        }

        public override void OnChanged(DATA_UPDATE_REASON why, int index, string name) {
            // Looks the name up among the columns. For names ["A","B"] and "B", i = 1 is marked
            // dirty and PropertyChanged("B") is raised. Names that are not columns raise nothing.
            int i = ((new System.Collections.Generic.List<string>(this.MyProperties()._prop_names))).IndexOf(name);
            if (i != -1) {
                _prop_dirty[i] = true;
                OnPropertyChanged(name);
            }
        }

        // append the data from src to ourselves sharing
        // the interface pointer
        protected void FixShallowCopy(DataBoundNamespace src) {
            base.FixShallowCopy(src);
        }
        /// <summary>
        /// Hides the inherited GetItem. A dirty column costs one bridge read; after that the cached
        /// value is returned until the column is marked dirty again.
        /// </summary>
        protected object GetItem(int col, string name, Type type) {
            if (_prop_dirty[col]) {
                object res = HandlerGetItem(name,-1);
                _prop_value[col] = res;
                _prop_dirty[col] = false;
            }
            return _prop_value[col];
        }
        protected void SetItem(int col, string name, object value) {
            // HandlerReplace runs OnChanged, which marks the column dirty. The next two lines then
            // cache the written value as clean, so the next read returns it without a bridge call.
            HandlerReplace(name, value);
            _prop_value[col] = value;
            _prop_dirty[col] = false;
        }
    }
}
