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
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(object), typeof(ValueEditor),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty FormatProviderProperty = DependencyProperty.Register(
            nameof(FormatProvider), typeof(IFormatProvider), typeof(ValueEditor));

        /// <summary>The edited value.</summary>
        public object Value
        {
            get { return GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>The type of the edited value.</summary>
        public Type ValueType { get; set; } = typeof(string);

        /// <summary>The value as text, formatted with <see cref="FormatProvider"/>.</summary>
        public string Text
        {
            get { return Value == null ? string.Empty : Convert.ToString(Value, FormatProvider); }
        }

        /// <summary>Formats and parses the value.</summary>
        public IFormatProvider FormatProvider
        {
            get { return (IFormatProvider)GetValue(FormatProviderProperty); }
            set { SetValue(FormatProviderProperty, value); }
        }
    }

    /// <summary>
    /// Text editor.
    /// </summary>
    public class XamTextEditor : ValueEditor
    {
        public static readonly DependencyProperty NullTextProperty = DependencyProperty.Register(
            nameof(NullText), typeof(string), typeof(XamTextEditor));

        /// <summary>Text shown while the value is empty.</summary>
        public string NullText
        {
            get { return (string)GetValue(NullTextProperty); }
            set { SetValue(NullTextProperty, value); }
        }
    }

    /// <summary>
    /// Editor whose input follows a mask.
    /// </summary>
    public class XamMaskedEditor : XamTextEditor
    {
        public static readonly DependencyProperty MaskProperty = DependencyProperty.Register(
            nameof(Mask), typeof(string), typeof(XamMaskedEditor));

        public static readonly DependencyProperty TrimFractionalZerosProperty = DependencyProperty.Register(
            nameof(TrimFractionalZeros), typeof(bool), typeof(XamMaskedEditor));

        public static readonly DependencyProperty PromptCharProperty = DependencyProperty.Register(
            nameof(PromptChar), typeof(char), typeof(XamMaskedEditor), new PropertyMetadata('_'));

        public static readonly DependencyProperty PadCharProperty = DependencyProperty.Register(
            nameof(PadChar), typeof(char), typeof(XamMaskedEditor), new PropertyMetadata(' '));

        public static readonly DependencyProperty SpinIncrementProperty = DependencyProperty.Register(
            nameof(SpinIncrement), typeof(object), typeof(XamMaskedEditor));

        /// <summary>The input mask, such as <c>{double:10.5}</c>.</summary>
        public string Mask
        {
            get { return (string)GetValue(MaskProperty); }
            set { SetValue(MaskProperty, value); }
        }

        /// <summary>Whether trailing zeros of the fraction are left out of the display.</summary>
        public bool TrimFractionalZeros
        {
            get { return (bool)GetValue(TrimFractionalZerosProperty); }
            set { SetValue(TrimFractionalZerosProperty, value); }
        }

        /// <summary>The character shown in empty mask positions.</summary>
        public char PromptChar
        {
            get { return (char)GetValue(PromptCharProperty); }
            set { SetValue(PromptCharProperty, value); }
        }

        /// <summary>The character that pads the value.</summary>
        public char PadChar
        {
            get { return (char)GetValue(PadCharProperty); }
            set { SetValue(PadCharProperty, value); }
        }

        /// <summary>The step of the spin buttons.</summary>
        public object SpinIncrement
        {
            get { return GetValue(SpinIncrementProperty); }
            set { SetValue(SpinIncrementProperty, value); }
        }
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
            nameof(IsThreeState), typeof(bool), typeof(XamCheckEditor));

        /// <summary>Whether the editor has an indeterminate state.</summary>
        public bool IsThreeState
        {
            get { return (bool)GetValue(IsThreeStateProperty); }
            set { SetValue(IsThreeStateProperty, value); }
        }
    }

    /// <summary>
    /// Combo box editor.
    /// </summary>
    public class XamComboEditor : ValueEditor
    {
    }
}
