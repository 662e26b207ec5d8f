/*
 * Describes a change to an inner collection. The reason enum is stored as its name string; for
 * example, NestedAdd is stored as "NestedAdd". No constructor here sets SourceName, and the
 * two-argument form leaves Value null.
 */
using System;

namespace Telsalin.Data {
    public enum InnerCollectionChangedType : uint {
        Add,
        NestedAdd,
        NestedRemove
    }
    public class InnerCollectionChangedArgs {
        public String Reason;
        public object Path;
        public Object Value;
        public String SourceName;

        internal InnerCollectionChangedArgs(InnerCollectionChangedType _reason, Object _path, Object _value) {
            Reason = ((InnerCollectionChangedType)_reason).ToString();
            Path = _path;
            Value = _value;
        }
        internal InnerCollectionChangedArgs(InnerCollectionChangedType _reason, Object _path) {
            Reason = ((InnerCollectionChangedType)_reason).ToString();
            Path = _path;
        }

        internal InnerCollectionChangedArgs() { }
    }
}
