/*
 * Walks indexes 0 to count-1 of a handler, fetching each item from the bridge only when Current is
 * read. The fetched item is cached until the next MoveNext or Reset. count is fixed when the
 * enumerator is built.
 */
using System;
using System.Collections;

namespace Telsalin.Data {

    /// <summary>
    /// An enumerator that enumerates the elements of a bound list.
    /// </summary>
    public class DataEnumerator : IEnumerator {
        private object current;
        private int index;
        private int count;
        private DataBoundHandler comm;

        internal DataEnumerator(int _count, DataBoundHandler _comm) {
            this.count = _count;
            this.comm = _comm;
            Reset();
        }

        public virtual object Current {
            get {
                // A null cache triggers a fetch, so an item that is itself null is fetched again
                // on every read.
                if (null == current)
                    current = comm.HandlerGetItem(comm._name, index);
                GC.KeepAlive(this);
                return current;
            }
        }

        public virtual bool MoveNext() {
            int i, value, size;
            value = index + 1;
            size = count;
            // The index is clamped at count. With count 2, MoveNext gives 0 and 1 (true), then 2
            // (false), and stays at 2 on later calls.
            i = (size < value ? size : value);
            this.index = i;
            current = null;
            return i < size;
        }

        public virtual void Reset() {
            index = -1;
            current = null;
        }
    }
}
