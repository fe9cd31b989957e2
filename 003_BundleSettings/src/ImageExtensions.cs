/*
 * Encodes an image into a byte array by saving it to a memory stream; without a format argument
 * JPEG is used.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace BundleSettings
{
    public static class ImageExtensions
    {
        public static byte[] ToByteArray(this Image image, ImageFormat format)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                image.Save(ms, format);
                return ms.ToArray();
            }
        }

        public static byte[] ToByteArray(this Image image)
        {
            return ToByteArray(image, ImageFormat.Jpeg);
        }
    }
}
