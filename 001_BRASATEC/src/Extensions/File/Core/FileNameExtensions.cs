using System.IO;
using System.Linq;

namespace BRASATEC.Extensions.File.Core
{
    /// <summary>
    /// Extension methods for file names.
    /// </summary>
    public static class FileNameExtensions
    {
        private static readonly char[] InvalidChars = Path.GetInvalidFileNameChars();

        /// <summary>
        /// The text with each character that a file name may not hold replaced by '_'.
        /// </summary>
        public static string MakeFileNameCompatible(this string text)
        {
            return new string(text.Select(c => InvalidChars.Contains(c) ? '_' : c).ToArray());
        }
    }
}
