// Stand-in for Silverlight's media types: colours and brushes, transforms, storyboards that jump to their
// end values, and bitmaps decoded, scaled and written as JPEG through SkiaSharp.
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using SkiaSharp;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color { A = a, R = r, G = g, B = b }; }
        public static bool operator ==(Color x, Color y) { return x.A == y.A && x.R == y.R && x.G == y.G && x.B == y.B; }
        public static bool operator !=(Color x, Color y) { return !(x == y); }
        public override bool Equals(object obj) { return obj is Color && (Color)obj == this; }
        public override int GetHashCode() { return (A << 24) | (R << 16) | (G << 8) | B; }
        public override string ToString() { return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B); }
    }

    public static class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Gray { get { return Color.FromArgb(255, 128, 128, 128); } }
        public static Color Orange { get { return Color.FromArgb(255, 255, 165, 0); } }
        public static Color Purple { get { return Color.FromArgb(255, 128, 0, 128); } }
        public static Color Red { get { return Color.FromArgb(255, 255, 0, 0); } }
        public static Color Green { get { return Color.FromArgb(255, 0, 128, 0); } }
        public static Color Blue { get { return Color.FromArgb(255, 0, 0, 255); } }
        public static Color Brown { get { return Color.FromArgb(255, 165, 42, 42); } }
        public static Color Yellow { get { return Color.FromArgb(255, 255, 255, 0); } }
    }

    public class Brush { }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
        public override string ToString() { return Color.ToString(); }
    }

    public enum Stretch { None, Fill, Uniform, UniformToFill }

    public class ImageSource { }

    public class ImageBrush : Brush
    {
        public ImageSource ImageSource { get; set; }
        public Stretch Stretch { get; set; }
        public override string ToString() { return "image " + (ImageSource == null ? "none" : ImageSource.ToString()); }
    }

    public class Transform { }

    public class CompositeTransform : Transform
    {
        public double TranslateX { get; set; }
    }
}

namespace System.Windows.Media.Animation
{
    public struct Duration
    {
        public Duration(TimeSpan timeSpan) { TimeSpan = timeSpan; }
        public TimeSpan TimeSpan { get; private set; }
        public static implicit operator Duration(TimeSpan timeSpan) { return new Duration(timeSpan); }
    }

    public class Timeline
    {
        internal DependencyObject Target;
        internal PropertyPath TargetProperty;
        public bool AutoReverse { get; set; }
        public TimeSpan? BeginTime { get; set; }
        public Duration Duration { get; set; }
    }

    public class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }
    }

    public class Storyboard : Timeline
    {
        public List<Timeline> Children { get; } = new List<Timeline>();

        public static void SetTarget(Timeline element, DependencyObject value) { element.Target = value; }
        public static void SetTargetProperty(Timeline element, PropertyPath path) { element.TargetProperty = path; }

        /// <summary>Each animation's target property takes its end value at once: To, or From when it reverses.</summary>
        public void Begin()
        {
            // BeginTime and Duration are ignored, and only DoubleAnimation children take effect,
            // all synchronously inside Begin, whereas Silverlight animates every child timeline
            // over its Duration, starting after its BeginTime.
            foreach (var animation in Children.OfType<DoubleAnimation>())
            {
                double? value = animation.AutoReverse ? animation.From : animation.To;
                string path = animation.TargetProperty.Path;
                // "Prop", "Owner.Prop" and "(Owner.Prop)" name Prop; steps in parentheses chain with '.'
                var steps = path.Contains("(") ? Regex.Matches(path, @"\(([^)]*)\)").Select(m => m.Groups[1].Value) : new[] { path };
                object target = animation.Target;
                Reflection.PropertyInfo property = null;
                foreach (var step in steps)
                {
                    if (property != null) target = property.GetValue(target);
                    property = target.GetType().GetProperty(step.Substring(step.LastIndexOf('.') + 1));
                }
                if (value.HasValue) property.SetValue(target, value.Value);
            }
        }
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapSource : ImageSource
    {
        internal SKBitmap Bitmap;
        public int PixelWidth { get { return Bitmap == null ? 0 : Bitmap.Width; } }
        public int PixelHeight { get { return Bitmap == null ? 0 : Bitmap.Height; } }
        public override string ToString() { return PixelWidth + "x" + PixelHeight; }
    }

    public class BitmapImage : BitmapSource
    {
        public void SetSource(Stream streamSource)
        {
            Bitmap = SKBitmap.Decode(streamSource);
            if (Bitmap == null) throw new InvalidOperationException("The stream holds no image");
        }
    }

    public class WriteableBitmap : BitmapSource
    {
        /// <summary>
        /// The new bitmap shares the source's SKBitmap instead of taking its own copy of the
        /// pixels, as Silverlight's WriteableBitmap does.
        /// </summary>
        public WriteableBitmap(BitmapSource source) { Bitmap = source.Bitmap; }
    }

    public static class Extensions
    {
        /// <summary>Writes the bitmap, scaled to the given size, as a JPEG of the given quality.</summary>
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            using (var scaled = bitmap.Bitmap.Resize(new SKImageInfo(targetWidth, targetHeight), new SKSamplingOptions(SKFilterMode.Linear)))
                scaled.Encode(targetStream, SKEncodedImageFormat.Jpeg, quality);
        }
    }
}
