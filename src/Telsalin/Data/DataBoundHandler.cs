/*
 * Wraps one entry of a data index, named by _id and _token, and routes every read, write, insert
 * and removal through BridgeModule.SyncDoDataBind. Each call selects its operation with a numeric
 * action code and passes the shared _sdyalog pointer. A local row count, _rows, is adjusted after
 * successful adds and removals rather than queried back. Change notices go two ways: to the
 * virtual OnChanged, which subclasses turn into list or property events, and to InnerChanged,
 * which climbs the _parent chain collecting tags. The parameterless constructor leaves _sdyalog
 * unset, so HandlerInit or FixShallowCopy must run before any bridge call.
 */
using System;

namespace Telsalin.Data {

    public class DataBoundHandler : IHandlerNotify {
        /// <summary>
        /// Interface pointer passed to every bridge call; set by HandlerInit or copied from a
        /// source by FixShallowCopy.
        /// </summary>
        unsafe private sTelsalinInterfaces* _sdyalog;
        /// <summary>
        /// Backing delegate for ElementChanged; NeedCallback tests it on this handler and on each
        /// ancestor.
        /// </summary>
        private ElementChangedEventHandler onElementChanged;



        /// <summary>
        /// Gates CopyTo in list subclasses; HandlerInit sets it true, then replaces it with the
        /// parent's value when a parent is given.
        /// </summary>
        protected bool _SupportsCopyTo;

        internal int _token;
        internal int _rows;                  // rows==0 means a scalar, or block rather than a (Nx?) array.
        internal int _cols;

        // id/token identities refer to entries in the data index
        internal int _id;
        /// <summary>
        /// Target that InnerChanged forwards to when this level has no ElementChanged subscribers.
        /// </summary>
        internal DataBoundHandler _parent;
        /// <summary>
        /// Item name used by list subclasses for bridge calls, and returned as the Tag by some
        /// subclasses.
        /// </summary>
        internal String _name;

        // append the data from src to ourselves sharing
        // the interface pointer
        protected unsafe void FixShallowCopy(DataBoundHandler src) {
            // Copies the identity and pointer from src, then runs action 5 with this object as the
            // by-ref value. _rows and _cols are not copied.
            _name = src._name;
            _parent = src._parent;
            _sdyalog = src._sdyalog;
            _id = src._id;
            _token = src._token;
            object ignore = this;
            BridgeModule.SyncDoDataBind(_sdyalog,5/*CASE SYNC_DATABIND_ACTION.COPY_FROM */, ref _id, ref _token, null, 0, 0, null, ref ignore);
            GC.KeepAlive(this);
        }

        public bool GetSupportsCopyTo() {
            return _SupportsCopyTo;
        }
        public void SetSupportsCopyTo(bool value) {
            _SupportsCopyTo = value;
        }

        unsafe internal DataBoundHandler(sTelsalinInterfaces* _sdyalog, tagGCHANDLE* parent, int id, int token) {
            this.HandlerInit(_sdyalog, parent, id, token, 0, 0, null);
        }
        unsafe internal DataBoundHandler(sTelsalinInterfaces* _sdyalog, tagGCHANDLE* parent, int id, int token, int rows, int cols, String name) {
            HandlerInit(_sdyalog, parent, id, token, rows, cols, name);
        }

        internal DataBoundHandler() {
        }

        /// <summary>
        /// The parent arrives as a saved GC handle and is resolved through GetSavedObject; it must
        /// hold a DataBoundHandler, or the cast throws.
        /// </summary>
        unsafe internal void HandlerInit(sTelsalinInterfaces* sdyalog, tagGCHANDLE* parent, int id, int token, int rows, int cols, String name) {
            _rows = rows;
            _cols = cols;
            _id = id;
            _token = token;
            this._name = name;

            _SupportsCopyTo = true;
            if (parent != null) {
                Object parentObj;
                parentObj = BridgeModule.GetSavedObject(parent);
                _parent = (DataBoundHandler)parentObj;
                _SupportsCopyTo = ((DataBoundHandler)parentObj)._SupportsCopyTo;
            }

            _sdyalog = sdyalog;
        }

        internal DataBoundNamespaceReference GetReference() {
            return new DataBoundNamespaceReference(_id, _token);
        }

        /// <summary>
        /// Returns the cached count, not a fresh value from the bridge.
        /// </summary>
        internal int HandlerGetCount() {
            return _rows;
        }

        unsafe internal int HandlerAdd(String name, int i, Object value, bool raise) {
            int r;
            DataBoundHandler h;
            // A bound object is swapped for an id/token reference, so the bridge receives the
            // entry's identity rather than the managed object.
            if (value != null && typeof(Telsalin.Data.DataBoundHandler).IsAssignableFrom(value.GetType())) {
                // Support passing of data bound objects as (assumed) by value params.
                h = (DataBoundHandler)value;
                value = new DataBoundNamespaceReference(h._id, h._token);
            }
            r = BridgeModule.SyncDoDataBind(_sdyalog, 1 /*SYNC_DATABIND_ACTION.ADD*/, ref _id, ref _token, null, i, 0, null, ref value);

            // Only a result other than -1 counts as an insert. For example, r = 3 moves _rows from
            // 3 to 4, while r = -1 leaves it unchanged.
            int added = r != -1 ? 1 : 0;
            _rows += added;

            // OnChanged gets index -1, which list subclasses report as a Reset. InnerChanged gets
            // r, the index the bridge reported.
            if (raise) {
                OnChanged(DATA_UPDATE_REASON.UPD_INSERTED, -1, null);
                InnerChanged(DATA_UPDATE_REASON.UPD_INSERTED, r /* index*/, name);
            }
            return r;
        }

        unsafe internal int HandlerRemove(String name, int i, Object value, bool raise) {
            int r;
            r = BridgeModule.SyncDoDataBind(_sdyalog, 2 /*SYNC_DATABIND_ACTION.REMOVE*/, ref _id, ref _token, null, i, 0, null, ref value);

            // Uses the same -1 rule as HandlerAdd. InnerChanged receives the requested i, which is
            // -1 when removing by value.
            int removed = r != -1 ? 1 : 0;
            _rows -= removed;

            if (raise) {
                OnChanged(DATA_UPDATE_REASON.UPD_REMOVED, -1, null);
                InnerChanged(DATA_UPDATE_REASON.UPD_REMOVED, i /*index*/, name);
            }
            return r;
        }

        unsafe internal Object HandlerGetItem(String name, int i) {
            Object r = null;
            // Index -1 reads the whole named value; HandlerGetValue relies on this.
            BridgeModule.SyncDoDataBind(_sdyalog, 0 /*SYNC_DATABIND_ACTION.GET_ITEM_VALUE*/, ref _id, ref _token, name, i, 0, null, ref r);
            GC.KeepAlive(this);
            return r;
        }

        unsafe internal void HandlerSetItem(String name, int i, Object value, bool raise) {
            int r = BridgeModule.SyncDoDataBind(_sdyalog, 3 /*SYNC_DATABIND_ACTION.SET_ITEM_VALUE*/, ref _id, ref _token, name, i, 0, null, ref value);
            // Events are raised only when the bridge returns non-zero, and only if raise is set.
            if (0 != r) {
                if (raise) {
                    OnChanged(DATA_UPDATE_REASON.UPD_CHANGED, -1, name);
                    InnerChanged(DATA_UPDATE_REASON.UPD_CHANGED, i /*index*/, name);
                }
            }
        }

        unsafe internal int HandlerIndexOf(Object value) {
            // Null returns -1 without calling the bridge.
            if (null == value)
                return -1;
            int r = BridgeModule.SyncDoDataBind(_sdyalog, 4 /*SYNC_DATABIND_ACTION.INDEX_OF*/, ref _id, ref _token, null, -1, 0, null, ref value);
            GC.KeepAlive(this);
            return r;
        }

        unsafe internal int HandlerAddRow(int row_index, int* pick, int npick, Object value) {
            int r = BridgeModule.SyncDoDataBind(_sdyalog, 11 /*SYNC_DATABIND_ACTION.ADDROW*/, ref _id, ref _token, row_index, pick, npick, null, ref value);
            // Row-level insert: _rows grows by one whenever the bridge result is not -1.
            if (r != -1) {
                _rows++;
            }
            return r;
        }

        unsafe internal int HandlerRemoveRow(int row_index, int* pick, int npick) {
            int r;
            Object ignore = null;
            r = BridgeModule.SyncDoDataBind(_sdyalog, 10 /*SYNC_DATABIND_ACTION.REMOVEROW*/, ref _id, ref _token, row_index, pick, npick, null, ref ignore);
            // Unlike HandlerRemove, this decrements _rows only when the bridge returns exactly 0.
            if (r == 0) {
                _rows--;
            }
            return r;
        }

        unsafe internal Object HandlerGetCell(int* pick, int npick, Type type) {
            Object r = null;
            // Passes the requested Type so the bridge can produce a value of that type; the row
            // index is fixed at -1.
            BridgeModule.SyncDoDataBind(_sdyalog, 8 /*SYNC_DATABIND_ACTION.GET_CELL*/, ref _id, ref _token, -1, pick, npick, type, ref r);
            GC.KeepAlive(this);
            return r;
        }

        unsafe internal int HandlerSetCell(int* pick, int npick, Object value) {
            int r = BridgeModule.SyncDoDataBind(_sdyalog, 9 /*SYNC_DATABIND_ACTION.SET_CELL*/, ref _id, ref _token, -1, pick, npick, null, ref value);
            GC.KeepAlive(this);
            return r;
        }

        /// <summary>
        /// Walks from this handler up through _parent and returns true as soon as any level has
        /// subscribers. InnerChanged uses it to skip building a history when nobody listens.
        /// </summary>
        internal bool NeedCallback() {
            for (DataBoundHandler current = this; current != null; current = current._parent) {
                if (current.onElementChanged != null)
                    return true;
            }

            GC.KeepAlive(this);
            return false;
        }

        public virtual void InnerChanged(DATA_UPDATE_REASON why, int index, String name) {
            if (NeedCallback())
                InnerChanged(why, index, name, new System.Collections.ArrayList());
        }

        /// <summary>
        /// Adds this level's Tag, then either raises the event here or forwards up to the parent.
        /// The history therefore lists tags from the changed level up to the subscriber. A level
        /// with no subscribers and no parent would dereference a null _parent, so callers first
        /// check NeedCallback.
        /// </summary>
        internal void InnerChanged(DATA_UPDATE_REASON why, int index, String name, System.Collections.ArrayList history) {
            history.Add(Tag());
            if (onElementChanged != null) {
                Telsalin.Data.ElementChangedEventArgs ea = new Telsalin.Data.ElementChangedEventArgs(name, name, history.ToArray(), index);
                onElementChanged.Invoke(this, ea);
            }
            else {
                _parent.InnerChanged(why, index, name, history);
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// The default tag is the handler itself; subclasses return a name or an id/token reference
        /// instead.
        /// </summary>
        internal virtual Object Tag() {
            return this;
        }

        /// <summary>
        /// Overwrites the cached count and raises no events.
        /// </summary>
        public virtual void SetCount(DATA_UPDATE_REASON why, int rows) {
            this._rows = rows;
        }

        /// <summary>
        /// The base implementation ignores its input and reports false.
        /// </summary>
        public virtual unsafe bool ManyChanged(DATA_UPDATE_REASON why, int new_count, int* indices, int count, string name) {
            return false;
        }

        public virtual void OnChanged(DATA_UPDATE_REASON why, int index, String name) {
        }



        public event ElementChangedEventHandler ElementChanged {
            add {
                onElementChanged = (ElementChangedEventHandler)Delegate.Combine(onElementChanged, value);
                GC.KeepAlive(this);
            }
            remove {
                onElementChanged = (ElementChangedEventHandler)Delegate.Remove(onElementChanged, value);
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Index -1 reads the whole named value rather than one element.
        /// </summary>
        unsafe public Object HandlerGetValue(String name) {
            return HandlerGetItem(name, -1);
        }

        public unsafe int HandlerReplace(String name, Object value) {
            // The bridge result becomes the new row count. For example, Clear passes null and
            // stores whatever count the bridge returns. Both change notices are then raised with
            // index -1, regardless of that result.
            int r = BridgeModule.SyncDoDataBind(_sdyalog, 3 /*SYNC_DATABIND_ACTION.SET_ITEM_VALUE*/, ref _id, ref _token, name, -1, 0, null, ref value);
            this._rows = r;
            OnChanged(DATA_UPDATE_REASON.UPD_CHANGED, -1, name);
            InnerChanged(DATA_UPDATE_REASON.UPD_CHANGED, -1, name);
            return r;
        }
    }
}
