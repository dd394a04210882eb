namespace BRASATEC.Extensions.Core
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
    }
}
