/*
 * Attached properties for a TextBlock: one strips whitespace-only runs once the block has loaded,
 * and the other swaps a single bound inline in and out of the block's inlines. Both act only when
 * the target is a TextBlock; on other objects they just store the value.
 */
namespace BRASATEC.Desktop.Wpf.Simulator.App {
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;

    internal static class TextBlockExtension {
        public static readonly DependencyProperty RemoveEmptyRunsProperty = DependencyProperty.RegisterAttached("RemoveEmptyRuns", typeof(bool), typeof(TextBlockExtension), new PropertyMetadata(true));
        public static readonly DependencyProperty FormattedTextProperty = DependencyProperty.RegisterAttached("FormattedText", typeof(Inline), typeof(TextBlockExtension), new PropertyMetadata(null, OnFormattedTextChanged));

        public static bool GetRemoveEmptyRuns(DependencyObject obj) => (bool)obj.GetValue(RemoveEmptyRunsProperty);

        /// <summary>
        /// Only this setter hooks Loaded, and only when it is given true. The default of true does
        /// not subscribe by itself, so empty runs stay unless the setter is called.
        /// </summary>
        public static void SetRemoveEmptyRuns(DependencyObject obj, bool value) {
            obj.SetValue(RemoveEmptyRunsProperty, value);

            if (value) {
                if (obj is TextBlock textblock)
                    textblock.Loaded += TextBlock_Loaded;
            }
        }

        private static void TextBlock_Loaded(object sender, RoutedEventArgs e) {
            var textblock = sender as TextBlock;
            // Unhooking first makes the cleanup run once per subscription. ToList then takes a
            // snapshot of the matching runs, because removing items from Inlines while enumerating
            // it would throw.
            textblock.Loaded -= TextBlock_Loaded;
            (textblock.Inlines.Where(r => r is Run run && string.IsNullOrWhiteSpace(run.Text))).ToList().ForEach(s => textblock.Inlines.Remove(s));
        }

        public static Inline GetFormattedText(DependencyObject obj) => (Inline)obj.GetValue(FormattedTextProperty);
        public static void SetFormattedText(DependencyObject obj, Inline value) => obj.SetValue(FormattedTextProperty, value);

        private static void OnFormattedTextChanged(DependencyObject o, DependencyPropertyChangedEventArgs e) {
            var tb = o as TextBlock;
            if (tb is null)
                return;

            var inline = e.NewValue as Inline;
            // A null value clears every inline, not just the one this property added.
            if (inline == null) {
                tb.Inlines.Clear();
                return;
            }

            // A non-null value replaces the inline set before it; other inlines stay in place.
            if (e.OldValue is Inline oldInline)
                tb.Inlines.Remove(oldInline);
            // Example: inlines [A, Old, B] with a new value N become [A, B, N], because the new
            // inline is always added at the end.
            tb.Inlines.Add(inline);
        }
    }
}
