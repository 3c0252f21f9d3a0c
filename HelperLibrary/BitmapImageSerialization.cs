/*
 * Encodes a BitmapImage as JPEG bytes and decodes such bytes back into a BitmapImage, so an image
 * can be kept or passed around as a byte array. Because the encoding is JPEG, a round trip through
 * both methods is lossy.
 */
using System.IO;
using System.Windows.Media.Imaging;

namespace HelperLibrary
{
    public class BitmapImageSerialization
    {
        public static byte[] ImageToByteArray(BitmapImage bitmapImage)
        {
            byte[] result;

            using (MemoryStream memoryStream = new MemoryStream())
            {
                WriteableBitmap wb = new WriteableBitmap(bitmapImage);
                wb.SaveJpeg(memoryStream, bitmapImage.PixelWidth, bitmapImage.PixelHeight, 0, 100);
                // SaveJpeg leaves the stream positioned at its end, so it is rewound here; without
                // this, Read would copy no bytes.
                memoryStream.Seek(0, SeekOrigin.Begin);
                result = new byte[memoryStream.Length];
                memoryStream.Read(result, 0, result.Length);
            }

            return result;
        }

        public static BitmapImage ByteArraytoBitmap(byte[] byteArray)
        {
            MemoryStream ms = new MemoryStream(byteArray);
            BitmapImage bitmap = new BitmapImage();
            bitmap.SetSource(ms);
            return bitmap;
        }



    }
}
