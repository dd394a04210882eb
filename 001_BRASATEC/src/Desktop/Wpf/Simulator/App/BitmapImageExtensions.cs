/*
 * Converts between WPF BitmapImage objects and byte arrays, writing PNG bytes in one direction and
 * decoding any bytes WPF can read in the other.
 */
using System.IO;
using System.Windows.Media.Imaging;

namespace BRASATEC.Desktop.Wpf.Simulator.App
{
    /// <summary>
    /// Simulator App specific BitmapImage extensions.
    /// </summary>
    static class BitmapImageExtensions
    {
        public static byte[] ToByteArray(this BitmapImage bmp)
        {
            using (var memoryStream = new MemoryStream())
            {
                // The output is always PNG, whatever format the image was first loaded from.
                var encoder = new PngBitmapEncoder();
				encoder.Frames.Add(BitmapFrame.Create(bmp));
                encoder.Save(memoryStream);
                return memoryStream.ToArray();
            }
        }

        public static BitmapImage ToBitmapImage(this byte[] bytes)
        {
            // adapted from this StackOverflow answer (developers.stackoverflow.com/questions/5601034/wpf-imagesource-imagebrush-from-a-byte)
            try
            {
                // A null or empty array gives null rather than an empty image.
                if (bytes == null || bytes.Length == 0)
                    return null;

                var temp = new BitmapImage();
                using (System.IO.MemoryStream strm = new System.IO.MemoryStream(bytes))
                {
                    strm.Position = 0;
                    temp.BeginInit();
                    temp.CreateOptions = BitmapCreateOptions.PreservePixelFormat;
                    // OnLoad decodes the whole stream during EndInit, so the image stays usable
                    // after the using block disposes the stream.
                    temp.CacheOption = BitmapCacheOption.OnLoad;
                    temp.UriSource = null;
                    temp.StreamSource = strm;
                    temp.EndInit();
                }
                // Freezing makes the image immutable, so it can be shared with other threads.
                temp.Freeze();
                return temp;
            }
            catch
            {
                // Any decoding failure is turned into null, so callers must check for null instead
                // of catching.
                return null;
            }
        }
    }
}
