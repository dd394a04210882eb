using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using System.Linq;

namespace BRASATEC.Desktop.Wpf.Application
{
    /// <summary>
    /// A row of named values that WPF binds to as if each key were a property. The keys keep the
    /// order they were added in, which is the column order of the grids bound to the rows.
    /// </summary>
    public class BindableDynamicDictionary : DynamicObject, INotifyPropertyChanged
    {
        private readonly List<string> _keys = new List<string>();
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public BindableDynamicDictionary()
        {
        }

        /// <summary>
        /// Starts with the keys and values of <paramref name="source"/>, in its order.
        /// </summary>
        public BindableDynamicDictionary(IDictionary<string, object> source)
        {
            if (source == null)
                return;
            foreach (var pair in source)
            {
                _keys.Add(pair.Key);
                _values[pair.Key] = pair.Value;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private event DictionaryValueChangedEventHandler _valueChanged;

        /// <summary>
        /// Raised after a value changes. A handler is added only once.
        /// </summary>
        public event DictionaryValueChangedEventHandler ValueChanged
        {
            add
            {
                var tmp = _valueChanged;
                if (tmp == null || !tmp.GetInvocationList().Contains(value))
                    _valueChanged += value;
            }
            remove { _valueChanged -= value; }
        }

        /// <summary>
        /// Gets the value of the key, or null when the key is absent; setting an absent key adds it.
        /// </summary>
        public object this[string key]
        {
            get
            {
                _values.TryGetValue(key, out object value);
                return value;
            }
            set { SetValue(key, value); }
        }

        public int Count => _keys.Count;

        /// <summary>
        /// Whether the row is selected in its grid, kept under the key "Selected".
        /// </summary>
        public bool Selected
        {
            get => this["Selected"] is bool selected && selected;
            set => this["Selected"] = value;
        }

        public bool ContainsKey(string key)
        {
            return _values.ContainsKey(key);
        }

        public bool TryGetValue(string key, out object value)
        {
            return _values.TryGetValue(key, out value);
        }

        public void RemoveKey(string key)
        {
            if (_values.Remove(key))
            {
                _keys.Remove(key);
                RaisePropertyChanged(key);
            }
        }

        /// <summary>
        /// Renames a key in place, keeping its value and its position.
        /// </summary>
        public void ChangeKey(string oldKey, string newKey)
        {
            if (oldKey == newKey || !_values.TryGetValue(oldKey, out object value))
                return;
            if (_values.ContainsKey(newKey))
                throw new ArgumentException("The key '" + newKey + "' already exists.", nameof(newKey));
            int index = _keys.IndexOf(oldKey);
            _keys[index] = newKey;
            _values.Remove(oldKey);
            _values[newKey] = value;
            RaisePropertyChanged(oldKey);
            RaisePropertyChanged(newKey);
        }

        /// <summary>
        /// A copy with the same keys and values (the values themselves are not copied).
        /// </summary>
        public BindableDynamicDictionary Clone()
        {
            var clone = (BindableDynamicDictionary)Activator.CreateInstance(GetType());
            foreach (var key in _keys)
            {
                clone._keys.Add(key);
                clone._values[key] = _values[key];
            }
            return clone;
        }

        /// <summary>
        /// A copy with the same keys and no values.
        /// </summary>
        public BindableDynamicDictionary EmptyCopy()
        {
            var copy = (BindableDynamicDictionary)Activator.CreateInstance(GetType());
            foreach (var key in _keys)
            {
                copy._keys.Add(key);
                copy._values[key] = null;
            }
            return copy;
        }

        /// <summary>
        /// A copy of the row's keys and values as a plain dictionary.
        /// </summary>
        public static explicit operator Dictionary<string, object>(BindableDynamicDictionary row)
        {
            return row?._keys.ToDictionary(k => k, k => row._values[k]);
        }

        public override IEnumerable<string> GetDynamicMemberNames()
        {
            return _keys.ToArray();
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            return _values.TryGetValue(binder.Name, out result);
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            SetValue(binder.Name, value);
            return true;
        }

        public override bool TryGetIndex(GetIndexBinder binder, object[] indexes, out object result)
        {
            result = null;
            return indexes.Length == 1 && indexes[0] is string key && _values.TryGetValue(key, out result);
        }

        public override bool TrySetIndex(SetIndexBinder binder, object[] indexes, object value)
        {
            if (indexes.Length != 1 || !(indexes[0] is string key))
                return false;
            SetValue(key, value);
            return true;
        }

        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private void SetValue(string key, object value)
        {
            bool exists = _values.TryGetValue(key, out object oldValue);
            if (!exists)
                _keys.Add(key);
            _values[key] = value;
            if (exists && Equals(oldValue, value))
                return;
            RaisePropertyChanged(key);
            _valueChanged?.Invoke(this, new DictionaryValueChangedEventArgs(key, oldValue, value));
        }
    }
}
