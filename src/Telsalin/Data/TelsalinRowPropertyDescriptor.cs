/*
 * Holds column names and their types in two public arrays; DataBoundNamespace sizes its cache from
 * the length of _prop_names.
 */
using System;

namespace Telsalin.Data {
    public class TelsalinRowPropertyDescriptor {
        public String[] _prop_names;
        public Type[] _prop_types;

        public TelsalinRowPropertyDescriptor() {
        }
    }
}
