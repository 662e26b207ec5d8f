/*
 * Payload for ElementChanged: the changed name, the Path of tags gathered from the changed level
 * upward, and the affected indices. The single-index constructor wraps its index in a one-element
 * array.
 */
using System;

namespace Telsalin.Data {
    public class ElementChangedEventArgs {
        private string path;
        public string Name;
        public object[] Path;
        public int[] Indices;

        public ElementChangedEventArgs(String _name, String _path, object[] _Path, int _index) {
            Name = _name;
            path = _path;
            Path = _Path;
            Indices = new int[1];
            Indices[0] = _index;
        }

        public ElementChangedEventArgs(String _name, String _path, object[] _Path, int[] _indices) {
            Name = _name;
            path = _path;
            Path = _Path;
            Indices = _indices;
        }
    }
}
