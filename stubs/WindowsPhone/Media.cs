// Stand-in of System.Windows.Media colours and of the phone's bitmaps (System.Windows.Media.Imaging):
// a bitmap knows the size of the picture it was given; nothing is drawn, and a saved JPEG is blank.
using System.IO;
using SkiaSharp;

namespace System.Windows.Media
{
    public struct Color : IEquatable<Color>
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        public bool Equals(Color other)
        {
            return A == other.A && R == other.R && G == other.G && B == other.B;
        }

        public override bool Equals(object obj)
        {
            return obj is Color && Equals((Color)obj);
        }

        public override int GetHashCode()
        {
            return (A << 24) | (R << 16) | (G << 8) | B;
        }

        public static bool operator ==(Color a, Color b) { return a.Equals(b); }

        public static bool operator !=(Color a, Color b) { return !a.Equals(b); }

        public override string ToString()
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }
    }

    public class ImageSource : DependencyObject
    {
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapSource : ImageSource
    {
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }

        public void SetSource(Stream streamSource)
        {
            var buffer = new MemoryStream();
            streamSource.CopyTo(buffer);
            buffer.Position = 0;
            using (var codec = SKCodec.Create(buffer))
            {
                if (codec == null) throw new Exception("The picture could not be read.");
                PixelWidth = codec.Info.Width;
                PixelHeight = codec.Info.Height;
            }
        }
    }

    public class BitmapImage : BitmapSource
    {
    }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(BitmapSource source)
        {
            PixelWidth = source.PixelWidth;
            PixelHeight = source.PixelHeight;
        }

        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
        }
    }

    public static class Extensions
    {
        /// <summary>Writes a blank JPEG of the asked size: the stand-in draws nothing.</summary>
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            using (var blank = new SKBitmap(Math.Max(1, targetWidth), Math.Max(1, targetHeight)))
            {
                blank.Erase(SKColors.Black);
                using (var image = SKImage.FromBitmap(blank))
                using (var data = image.Encode(SKEncodedImageFormat.Jpeg, quality))
                    data.SaveTo(targetStream);
            }
        }
    }
}
