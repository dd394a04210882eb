namespace BRASATEC.Desktop.Wpf.Extensions
{
    /// <summary>
    /// Extension methods on WPF colours.
    /// </summary>
    public static class ColorExtensions
    {
        /// <summary>
        /// The same colour as a System.Drawing colour.
        /// </summary>
        public static System.Drawing.Color ToDrawingColor(this System.Windows.Media.Color color)
        {
            return System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        /// <summary>
        /// The same colour as a System.Drawing colour; no colour stays none.
        /// </summary>
        public static System.Drawing.Color? ToDrawingColor(this System.Windows.Media.Color? color)
        {
            return color.HasValue ? ToDrawingColor(color.Value) : (System.Drawing.Color?)null;
        }
    }
}
