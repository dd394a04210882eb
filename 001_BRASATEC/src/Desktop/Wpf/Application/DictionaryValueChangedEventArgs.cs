using System;

namespace BRASATEC.Desktop.Wpf.Application
{
    /// <summary>
    /// Handles a change of one value of a BindableDynamicDictionary.
    /// </summary>
    public delegate void DictionaryValueChangedEventHandler(object sender, DictionaryValueChangedEventArgs e);

    /// <summary>
    /// The key whose value changed, with the value before and after.
    /// </summary>
    public class DictionaryValueChangedEventArgs : EventArgs
    {
        public DictionaryValueChangedEventArgs(string key, object oldValue, object newValue)
        {
            Key = key;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public string Key { get; }

        public object OldValue { get; }

        public object NewValue { get; }
    }
}
