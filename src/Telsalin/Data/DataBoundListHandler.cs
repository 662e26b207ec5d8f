/*
 * Presents a bound entry to data binding as an IBindingList with typed properties and
 * collection-change notices. The indexer, Add, Insert, Remove, RemoveAt and Clear call the base
 * Handler* methods with the list's _name and raise enabled. Those calls come back through
 * OnChanged here, which raises ListChanged and CollectionChanged. Count is the cached _rows, and
 * enumeration uses a DataEnumerator that fetches items on demand. Sorting, searching, indexing and
 * AddNew do nothing or return fixed values.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Telsalin.Data {

    public class DataBoundListHandler : DataBoundHandler, IBindingList, ITypedList, INotifyCollectionChanged {
        /// <summary>
        /// Stored as 0 or 1; BindAllowEdit converts to and from bool, and the field's default of 0
        /// means edits are off.
        /// </summary>
        private int _BindAllowEdit;
        /// <summary>
        /// Returned unchanged by GetItemProperties.
        /// </summary>
        private PropertyDescriptorCollection _props;
        public ListChangedEventArgs resetEvent;
        public ListChangedEventHandler onListChanged;
        public NotifyCollectionChangedEventHandler onCollectionChanged;

        /// <summary>
        /// The list contributes its name to the ElementChanged path.
        /// </summary>
        internal override Object Tag() {
            return _name;
        }

        public override void OnChanged(DATA_UPDATE_REASON why, int index, string name) {
            if (onListChanged != null) {
                ListChangedEventArgs e;

                // Index -1 becomes a Reset. Every call from DataBoundHandler passes -1, so
                // inserts, removals and item sets all surface as Reset rather than ItemChanged.
                if (-1 == index) {
                    e = new ListChangedEventArgs(ListChangedType.Reset, 0);
                }
                else {
                    e = new ListChangedEventArgs(ListChangedType.ItemChanged, index);
                }
                onListChanged(this, e);
            }
            if (onCollectionChanged != null) {
                NotifyCollectionChangedEventArgs e;

                if (-1 == index) {
                    e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
                }
                else {
                    // Passes the index boxed as the changed item, new and old, with its position.
                    e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, (object)index, (object)index, index);
                }

                onCollectionChanged(this, e);
            }
        }

        /// <summary>
        /// The getter returns null and the setter discards its value.
        /// </summary>
        public object BoundValue {
            get {
                return null;
            }
            set {
            }
        }
        public virtual event ListChangedEventHandler ListChanged {
            add {
                onListChanged = (ListChangedEventHandler)Delegate.Combine(onListChanged, value);
                GC.KeepAlive(this);
            }
            remove {
                onListChanged = (ListChangedEventHandler)Delegate.Remove(onListChanged, value);
                GC.KeepAlive(this);
            }
        }

        public bool BindAllowEdit {
            get {
                return 0 != _BindAllowEdit;
            }
            set {
                _BindAllowEdit = value ? 1 : 0;
            }
        }
        /// <summary>
        /// Mirrors BindAllowEdit, so it is false until that property is set.
        /// </summary>
        public virtual bool AllowEdit {
            get {
                return false != BindAllowEdit;
            }
        }

        public virtual bool AllowNew {
            get {
                return false;
            }
        }

        public virtual bool AllowRemove {
            get {
                return false;
            }
        }

        public virtual bool IsSorted {
            get {
                return false;
            }
        }

        public virtual bool SupportsChangeNotification {
            get {
                return true;
            }
        }

        public virtual bool SupportsSearching {
            get {
                return false;
            }
        }

        public virtual bool SupportsSorting {
            get {
                return false;
            }
        }

        public virtual ListSortDirection SortDirection {
            get {
                return ListSortDirection.Ascending;
            }
        }

        public virtual PropertyDescriptor SortProperty {
            get {
                return null;
            }
        }

        public virtual void AddIndex(PropertyDescriptor prop) { }
        public virtual Object AddNew() {
            return null;
        }
        public virtual void ApplySort(PropertyDescriptor property, ListSortDirection direction) { }
        public virtual int Find(PropertyDescriptor property, object key) {
            return -1;
        }
        public virtual void RemoveIndex(PropertyDescriptor property) { }
        public virtual void RemoveSort() { }

        public virtual PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors) {
            return _props;
        }
        public virtual String GetListName(PropertyDescriptor[] listAccessors) {
            return null;
        }

        public virtual bool IsFixedSize {
            get {
                return false;
            }
        }

        public virtual bool IsReadOnly {
            get {
                return true;
            }
        }

        /// <summary>
        /// Reads or writes the element at index under the list's name; the setter raises change
        /// events when the bridge reports a change.
        /// </summary>
        public virtual Object this[int index] {
            get {
                return HandlerGetItem(_name, index);
            }
            set {
                HandlerSetItem(_name, index, value, true);
            }
        }
        /// <summary>
        /// Returns the bridge's index for the new item, or -1 if the insert failed.
        /// </summary>
        public virtual int Add(Object value) {
            return HandlerAdd(_name, -1, value, true);
        }
        public virtual void Insert(int index, Object value) {
            HandlerAdd(_name, index, value, true);
        }
        /// <summary>
        /// Remove passes index -1 with the value, while RemoveAt passes the index with a null
        /// value, so the bridge must tell the two forms apart.
        /// </summary>
        public virtual void Remove(Object value) {
            HandlerRemove(_name, -1, value, true);
        }
        public virtual void RemoveAt(int index) {
            HandlerRemove(_name, index, null, true);
        }
        /// <summary>
        /// Replaces the named value with null; _rows then takes the count the bridge returns.
        /// </summary>
        public virtual void Clear() {
            HandlerReplace(_name, null);
        }
        public virtual bool Contains(Object value) {
            return -1 == HandlerIndexOf(value) ? false : true;
        }
        public virtual int IndexOf(Object value) {
            return HandlerIndexOf(value);
        }
        public virtual event NotifyCollectionChangedEventHandler CollectionChanged {
            add {
                onCollectionChanged = (NotifyCollectionChangedEventHandler)Delegate.Combine(onCollectionChanged, value);
                GC.KeepAlive(this);
            }
            remove {
                onCollectionChanged = (NotifyCollectionChangedEventHandler)Delegate.Remove(onCollectionChanged, value);
                GC.KeepAlive(this);
            }
        }
        public virtual void DoCollectionChangedEventReset() { }
        /// <summary>
        /// Served from the cached _rows, with no bridge call.
        /// </summary>
        public virtual int Count {
            get {
                return _rows;
            }
        }

        public virtual bool IsSynchronized {
            get {
                return false;
            }
        }

        public virtual object SyncRoot {
            get {
                return this;
            }
        }

        public virtual void CopyTo(Array array, int index) {
            int i, size;

            // When copying is disabled the array is left untouched and no error is raised.
            if (_SupportsCopyTo) {
                for (i = 0, size = _rows; i < size; i++) {
                    // Reads each item by the list's name, as the indexer does; element i goes to
                    // array slot index+i.
                    array.SetValue(HandlerGetItem(_name, i), i + index);
                }
            }

            GC.KeepAlive(this);
        }

        /// <summary>
        /// The enumerator captures Count now, so items added later are not visited.
        /// </summary>
        public virtual System.Collections.IEnumerator GetEnumerator() {
            return new DataEnumerator(Count, this);
        }
    }
}
