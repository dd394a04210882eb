// Stand-in for Infragistics.Windows.Editors (Infragistics WPF editors): text, masked, numeric, check and combo
// editors as plain WPF controls with the dependency properties the app sets.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Infragistics.Windows.Editors
{
    /// <summary>
    /// Base of the value editors.
    /// </summary>
    public abstract class ValueEditor : Control
    {
        public static readonly DependencyProperty FormatProviderProperty = DependencyProperty.Register(
            "FormatProvider", typeof(IFormatProvider), typeof(ValueEditor));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(ValueEditor));

        private object _value;

        /// <summary>The edited value; a change raises <see cref="ValueChanged"/>.</summary>
        public object Value
        {
            get { return _value; }
            set
            {
                var oldValue = _value;
                _value = value;
                if (!Equals(oldValue, value))
                    RaiseEvent(new RoutedPropertyChangedEventArgs<object>(oldValue, value, ValueChangedEvent));
            }
        }

        /// <summary>Raised when <see cref="Value"/> changes.</summary>
        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        /// <summary>The type of the edited value.</summary>
        public Type ValueType { get; set; } = typeof(string);

        /// <summary>The value as text, formatted with the editor's format provider.</summary>
        public string Text
        {
            get { return Value == null ? string.Empty : Convert.ToString(Value, (IFormatProvider)GetValue(FormatProviderProperty)); }
        }
    }

    /// <summary>
    /// Text editor.
    /// </summary>
    public class XamTextEditor : ValueEditor
    {
        public static readonly DependencyProperty NullTextProperty = DependencyProperty.Register(
            "NullText", typeof(string), typeof(XamTextEditor));
    }

    /// <summary>
    /// Editor whose input follows a mask.
    /// </summary>
    public class XamMaskedEditor : XamTextEditor
    {
        public static readonly DependencyProperty MaskProperty = DependencyProperty.Register(
            "Mask", typeof(string), typeof(XamMaskedEditor));

        public static readonly DependencyProperty TrimFractionalZerosProperty = DependencyProperty.Register(
            "TrimFractionalZeros", typeof(bool), typeof(XamMaskedEditor));

        public static readonly DependencyProperty PromptCharProperty = DependencyProperty.Register(
            "PromptChar", typeof(char), typeof(XamMaskedEditor), new PropertyMetadata('_'));

        public static readonly DependencyProperty PadCharProperty = DependencyProperty.Register(
            "PadChar", typeof(char), typeof(XamMaskedEditor), new PropertyMetadata(' '));

        public static readonly DependencyProperty SpinIncrementProperty = DependencyProperty.Register(
            "SpinIncrement", typeof(object), typeof(XamMaskedEditor));
    }

    /// <summary>
    /// Numeric editor.
    /// </summary>
    public class XamNumericEditor : XamMaskedEditor
    {
    }

    /// <summary>
    /// Check box editor.
    /// </summary>
    public class XamCheckEditor : ValueEditor
    {
        public static readonly DependencyProperty IsThreeStateProperty = DependencyProperty.Register(
            "IsThreeState", typeof(bool), typeof(XamCheckEditor));
    }

    /// <summary>
    /// Combo box editor.
    /// </summary>
    public class XamComboEditor : ValueEditor
    {
    }
}
