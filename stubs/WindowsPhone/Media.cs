// Stand-in of System.Windows.Media (colours, brushes, transforms, fonts) and of the phone's bitmaps
// (System.Windows.Media.Imaging): a bitmap knows the size of the picture it was given; nothing is drawn,
// and a saved JPEG is a blank picture of the asked size.
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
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

        /// <summary>Reads "#AARRGGBB", "#RRGGBB" or a colour name of <see cref="Colors"/>.</summary>
        internal static Color Parse(string text)
        {
            text = text.Trim();
            if (text.StartsWith("#"))
            {
                string hex = text.Substring(1);
                if (hex.Length == 6) hex = "FF" + hex;
                uint argb = Convert.ToUInt32(hex, 16);
                return FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
            }
            PropertyInfo named = typeof(Colors).GetProperty(text, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
            if (named == null) throw new FormatException("Unknown colour " + text);
            return (Color)named.GetValue(null);
        }
    }

    public sealed class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
        public static Color Red { get { return Color.FromArgb(255, 255, 0, 0); } }
        public static Color Green { get { return Color.FromArgb(255, 0, 128, 0); } }
        public static Color Blue { get { return Color.FromArgb(255, 0, 0, 255); } }
        public static Color Gray { get { return Color.FromArgb(255, 128, 128, 128); } }
        public static Color DarkGray { get { return Color.FromArgb(255, 169, 169, 169); } }
        public static Color LightGray { get { return Color.FromArgb(255, 211, 211, 211); } }
        public static Color Orange { get { return Color.FromArgb(255, 255, 165, 0); } }
        public static Color Yellow { get { return Color.FromArgb(255, 255, 255, 0); } }
        public static Color Purple { get { return Color.FromArgb(255, 128, 0, 128); } }
        public static Color Brown { get { return Color.FromArgb(255, 165, 42, 42); } }
        public static Color Cyan { get { return Color.FromArgb(255, 0, 255, 255); } }
        public static Color Magenta { get { return Color.FromArgb(255, 255, 0, 255); } }
    }

    public class Brush : DependencyObject
    {
        public double Opacity { get; set; }

        public Brush()
        {
            Opacity = 1;
        }
    }

    public class SolidColorBrush : Brush
    {
        public Color Color { get; set; }

        public SolidColorBrush()
        {
        }

        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public override string ToString()
        {
            return Color.ToString();
        }
    }

    public class ImageBrush : Brush
    {
        public ImageSource ImageSource { get; set; }
        public Stretch Stretch { get; set; }
    }

    public enum Stretch { None, Fill, Uniform, UniformToFill }

    public class FontFamily
    {
        public string Source { get; private set; }

        public FontFamily(string familyName)
        {
            Source = familyName;
        }
    }

    public class Geometry : DependencyObject
    {
        /// <summary>The path markup it was given; the stand-in draws nothing.</summary>
        internal string Data { get; set; }
    }

    public class Transform : DependencyObject
    {
    }

    public class CompositeTransform : Transform
    {
        /// <summary>
        /// Only TranslateX and TranslateY are dependency properties in this stub. The other
        /// transform values are plain properties, so they can't be bound or animated, whereas on
        /// the phone every CompositeTransform value is a dependency property.
        /// </summary>
        public static readonly DependencyProperty TranslateXProperty = DependencyProperty.Register("TranslateX", typeof(double), typeof(CompositeTransform), new PropertyMetadata(0.0));
        public static readonly DependencyProperty TranslateYProperty = DependencyProperty.Register("TranslateY", typeof(double), typeof(CompositeTransform), new PropertyMetadata(0.0));

        public double TranslateX
        {
            get { return (double)GetValue(TranslateXProperty); }
            set { SetValue(TranslateXProperty, value); }
        }

        public double TranslateY
        {
            get { return (double)GetValue(TranslateYProperty); }
            set { SetValue(TranslateYProperty, value); }
        }

        public double Rotation { get; set; }
        public double ScaleX { get; set; }
        public double ScaleY { get; set; }
        public double SkewX { get; set; }
        public double SkewY { get; set; }
        public double CenterX { get; set; }
        public double CenterY { get; set; }

        public CompositeTransform()
        {
            ScaleX = 1;
            ScaleY = 1;
        }
    }

    public class RotateTransform : Transform
    {
        public double Angle { get; set; }
        public double CenterX { get; set; }
        public double CenterY { get; set; }
    }

    public class ImageSource : DependencyObject
    {
    }

    public class GeneralTransform : DependencyObject
    {
        public Rect TransformBounds(Rect rect)
        {
            // The rectangle is returned unchanged in this stub, while the real GeneralTransform
            // maps it through the transform.
            return rect;
        }
    }

    public static class VisualTreeHelper
    {
        public static DependencyObject GetParent(DependencyObject reference)
        {
            var element = reference as FrameworkElement;
            // Only a FrameworkElement's Parent is followed here, and any other object gives null,
            // whereas the phone walks the visual tree.
            return element == null ? null : element.Parent;
        }

        /// <summary>Nothing is drawn, so no element is found at any point.</summary>
        public static IEnumerable<UIElement> FindElementsInHostCoordinates(Rect intersectingRect, UIElement subtree)
        {
            if (subtree == null) throw new ArgumentNullException("subtree");
            return new List<UIElement>();
        }
    }
}

namespace System.Windows.Media.Imaging
{
    public enum BitmapCreateOptions { None, DelayCreation, IgnoreImageCache, BackgroundCreation }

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
        public BitmapImage()
        {
        }

        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
            // Only http and https addresses are fetched in this stub. A relative or package
            // address leaves the size at 0 and raises neither ImageOpened nor ImageFailed, while
            // the phone loads it from the app.
            if (uriSource.IsAbsoluteUri && uriSource.Scheme.StartsWith("http")) Download(uriSource);
        }

        /// <summary>A picture on the internet is fetched: ImageOpened once its size is read, else ImageFailed.</summary>
        private void Download(Uri uri)
        {
            WebRequest request = WebRequest.Create(uri);
            request.BeginGetResponse(result =>
            {
                var data = new MemoryStream();
                Exception error = null;
                try
                {
                    using (WebResponse response = request.EndGetResponse(result)) response.GetResponseStream().CopyTo(data);
                    data.Position = 0;
                }
                catch (Exception e)
                {
                    error = e;
                }
                Dispatcher.BeginInvoke(() =>
                {
                    try
                    {
                        if (error == null) SetSource(data);
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    if (error == null && ImageOpened != null) ImageOpened(this, new RoutedEventArgs());
                    if (error != null && ImageFailed != null) ImageFailed(this, new ExceptionRoutedEventArgs { ErrorException = error });
                });
            }, null);
        }

        /// <summary>Where the picture comes from; a picture on the internet is fetched from it.</summary>
        public Uri UriSource { get; set; }
        public BitmapCreateOptions CreateOptions { get; set; }

        public event EventHandler<RoutedEventArgs> ImageOpened;
        public event EventHandler<ExceptionRoutedEventArgs> ImageFailed;

        public override string ToString()
        {
            // Gives the address or the size here, whereas the real class gives its type name.
            return UriSource == null ? "bitmap " + PixelWidth + "x" + PixelHeight : UriSource.OriginalString;
        }
    }

    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(BitmapSource source)
        {
            // Only the size is copied in this stub, and no pixels, while the phone copies the
            // source's pixels.
            PixelWidth = source.PixelWidth;
            PixelHeight = source.PixelHeight;
        }

        public WriteableBitmap(int pixelWidth, int pixelHeight)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
        }

        public WriteableBitmap(UIElement element, Transform transform)
        {
            // The element and transform are used only for the size here, and nothing is drawn,
            // unlike the phone, which renders the element into the bitmap.
            PixelWidth = (int)element.RenderSize.Width;
            PixelHeight = (int)element.RenderSize.Height;
        }

        /// <summary>
        /// Does nothing in this stub, whereas the phone draws the element into the bitmap.
        /// </summary>
        public void Render(UIElement element, Transform transform)
        {
        }

        public void Invalidate()
        {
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

namespace System.Windows
{
    public class ExceptionRoutedEventArgs : RoutedEventArgs
    {
        public Exception ErrorException { get; internal set; }
    }
}
