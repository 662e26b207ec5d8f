/*
 * Backs one row of a bound collection with a per-column cache. Subclasses supply the column names
 * and types through MyProperties; RowInit sizes the cache from them and marks every column dirty.
 * GetItem reads a dirty column from the collection, which must be a DataBoundHandler, by the pair
 * row and column, and caches it; SetItem writes through and caches. SendChanged marks columns
 * dirty again, raises PropertyChanged and passes the change on to nested handlers. ItemArray and
 * the detached-value methods turn the cache into plain arrays, expanding nested rows and
 * collections.
 */
using System;
using System.ComponentModel;

namespace Telsalin.Data
{
    public partial class TelsalinDataObservableRow : INotifyPropertyChanged, ITelsalinRow
    {
        private PropertyChangedEventHandler onPropertyChanged;

        private object[] _detached_values;

        internal ITelsalinCollection _collection;

        protected int _row;
        protected Int64 _token;

        /// <summary>
        /// Parallel to the descriptor's _prop_names: true means the entry of _prop_value at that
        /// index must be re-read before use.
        /// </summary>
        protected bool[] _prop_dirty;
        protected object[] _prop_value;

        /// <summary>
        /// Returns null here, so a subclass must override it: the constructor reaches it through
        /// RowInit, which dereferences the result.
        /// </summary>
        public virtual TelsalinRowPropertyDescriptor MyProperties()
        {
            return null;
        }

        public virtual void RowInit(ITelsalinCollection collection, int row)
        {
            _row = row;
            _collection = collection;

            // Only the first call sizes the cache; later calls rebind the row and collection and
            // leave the cached values and flags unchanged.
            if (_prop_dirty == null)
            {
                TelsalinRowPropertyDescriptor props = MyProperties();

                _prop_dirty = new bool[props._prop_names.Length];
                _prop_value = new object[props._prop_names.Length];

                for (int ii = 0; ii < props._prop_names.Length; ii++)
                    _prop_dirty[ii] = true;
            }
        }

        public TelsalinDataObservableRow()
        {
            RowInit(null, -1);
        }

        public virtual int GetRow()
        {
            return _row;
        }

        public virtual void SetRow(int row)
        {
            _row = row;
        }

        public virtual Int64 GetToken()
        {
            return _token;
        }

        public virtual void SetToken(Int64 token)
        {
            _token = token;
        }

        public virtual object[] ItemArray(bool deep)
        {
            // A shallow copy: without deep, null entries for columns never read stay null.
            object[] temp = (object[])_prop_value.Clone();

            if (deep)
            {
                for (Int32 i = 0; i < temp.Length; ++i)
                {
                    TelsalinRowPropertyDescriptor props = MyProperties();

                    if (temp[i] == null)
                    {
                        // GetItem reads only a dirty column, so a clean column cached as null
                        // stays null.
                        temp[i] = GetItem(i, props._prop_names[i], props._prop_types[i]);
                    }

                    object val = temp[i];

                    ITelsalinCollection ary = val as ITelsalinCollection;
                    if (ary != null)
                    {
                        System.Collections.IList list = ary as System.Collections.IList;

                        Int32 num_rows = list.Count;
                        Int32 num_cols;

                        // The column count comes from the first row's shallow array, and an empty
                        // collection gives object[0,0]. Example: three rows of two columns become
                        // object[3,2], each row filled from its own deep array.
                        if (num_rows > 0)
                        {
                            num_cols = (list[0] as ITelsalinRow).ItemArray(false).Length;
                        }
                        else
                        {
                            num_cols = 0;
                        }

                        object[,] tarray = new object[num_rows, num_cols];

                        for (Int32 j = 0; j < list.Count; ++j)
                        {
                            ITelsalinRow row = list[j] as ITelsalinRow;

                            object[] item_array = row.ItemArray(true);

                            for (Int32 k = 0; k < num_cols; ++k)
                            {
                                tarray[j, k] = item_array[k];
                            }
                        }

                        temp[i] = tarray;
                    }
                    else
                    {
                        ITelsalinRow row = val as ITelsalinRow;
                        if (row != null)
                        {
                            temp[i] = row.ItemArray(true);
                        }
                    }
                }
            }

            GC.KeepAlive(this);

            return temp;
        }

        public virtual void SaveDetachedValues()
        {
            // A deep snapshot; GetDetachedValues returns it from now on instead of reading live
            // values.
            _detached_values = ItemArray(true);
        }

        public virtual object[] GetDetachedValues()
        {
            object[] temp = _detached_values;

            if (temp != null)
                return temp;

            else
                return ItemArray(true);
        }

        public void OnPropertyChanged(string name)
        {
            if (onPropertyChanged != null)
            {
                onPropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        public virtual event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                onPropertyChanged += value;
                GC.KeepAlive(this);
            }

            remove
            {
                onPropertyChanged -= value;
                GC.KeepAlive(this);
            }
        }

        public unsafe void SendColumnChanged(TelsalinRowPropertyDescriptor props, int col)
        {
            // Marking the column dirty forces the next GetItem to read the cell again; the old
            // value stays cached, which is what lets a nested handler be found below.
            _prop_dirty[col] = true;
            OnPropertyChanged(props._prop_names[col]);

            IHandlerNotify handler = _prop_value[col] as IHandlerNotify;
            if (handler != null)
            {
                // A cached value that is itself a handler is notified with reason ITEM.
                handler.ManyChanged(DATA_UPDATE_REASON.ITEM, -1, null, 0, null);
            }

            GC.KeepAlive(this);
        }

        public virtual void SendChanged(int col)
        {
            TelsalinRowPropertyDescriptor props = MyProperties();

            // A col of -1 sends the change for every column in descriptor order.
            if (col == -1)
            {
                for (int ii = 0; ii < props._prop_names.Length; ii++)
                    SendColumnChanged(props, ii);
            }
            else
            {
                SendColumnChanged(props, col);
            }
        }

        /// <summary>
        /// The cell of this row's column col, read from the collection when the column is dirty and
        /// cached until it is marked dirty again.
        /// </summary>
        public virtual unsafe object GetItem(int col, string name, Type type)
        {
            if (_prop_dirty[col])
            {
                // The cell address is the pair row, col, passed with its length 2; the row is the
                // one last given to RowInit or SetRow.
                int* pick = stackalloc int[2];
                pick[0] = _row;
                pick[1] = col;
                _prop_value[col] = ((DataBoundHandler)_collection).HandlerGetCell(pick, 2, type);
                _prop_dirty[col] = false;
            }
            return _prop_value[col];
        }

        /// <summary>
        /// Writes the cell of this row's column col through the collection and caches the value.
        /// </summary>
        public virtual unsafe void SetItem(int col, string name, object value)
        {
            int* pick = stackalloc int[2];
            pick[0] = _row;
            pick[1] = col;
            ((DataBoundHandler)_collection).HandlerSetCell(pick, 2, value);
            // Caching the value and clearing the flag lets the next GetItem return it without a
            // read; no change notification is raised here.
            _prop_value[col] = value;
            _prop_dirty[col] = false;
        }
    }
}
