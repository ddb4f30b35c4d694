// Stands in for Android.Graphics of Mono.Android: enough to draw. A Canvas here draws nothing;
// BitmapFactory decodes only the app's drawable ids (fields of its Resource.Drawable class) and,
// like Android, returns null for any other id. A decoded drawable is a 64x64 bitmap.
using System;
using System.Linq;
using System.Reflection;

namespace Android.Graphics
{
    public struct Color
    {
        private readonly int _argb;

        public Color(int argb)
        {
            _argb = argb;
        }

        public Color(int r, int g, int b) : this(r, g, b, 255)
        {
        }

        public Color(int r, int g, int b, int a)
        {
            _argb = (a << 24) | ((r & 0xff) << 16) | ((g & 0xff) << 8) | (b & 0xff);
        }

        public byte A => (byte)(_argb >> 24);
        public byte R => (byte)(_argb >> 16);
        public byte G => (byte)(_argb >> 8);
        public byte B => (byte)_argb;

        public int ToArgb() => _argb;

        public static Color Argb(int alpha, int red, int green, int blue) => new Color(red, green, blue, alpha);
        public static Color Rgb(int red, int green, int blue) => new Color(red, green, blue);

        public static Color Black => new Color(0, 0, 0);
        public static Color Blue => new Color(0, 0, 255);
        public static Color DarkGray => new Color(0x44, 0x44, 0x44);
        public static Color Gray => new Color(0x88, 0x88, 0x88);
        public static Color Green => new Color(0, 255, 0);
        public static Color LightGray => new Color(0xcc, 0xcc, 0xcc);
        public static Color Red => new Color(255, 0, 0);
        public static Color Transparent => new Color(0, 0, 0, 0);
        public static Color White => new Color(255, 255, 255);
        public static Color Yellow => new Color(255, 255, 0);
    }

    public class Rect : Java.Lang.Object
    {
        public Rect()
        {
        }

        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public int Left { get; set; }
        public int Top { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }

        public int Width() => Right - Left;
        public int Height() => Bottom - Top;
        /// <summary>
        /// Dividing rounds toward zero, so left -3 and right 0 give -1, where Android's Rect shifts
        /// right and gives -2.
        /// </summary>
        public int CenterX() => (Left + Right) / 2;
        public int CenterY() => (Top + Bottom) / 2;
    }

    public class RectF : Java.Lang.Object
    {
        public RectF()
        {
        }

        public RectF(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public float Left { get; set; }
        public float Top { get; set; }
        public float Right { get; set; }
        public float Bottom { get; set; }

        public float Width() => Right - Left;
        public float Height() => Bottom - Top;
        public float CenterX() => (Left + Right) / 2;
        public float CenterY() => (Top + Bottom) / 2;
    }

    /// <summary>
    /// A Path here records nothing, whereas Android's Path keeps each added segment for drawing and
    /// bounds.
    /// </summary>
    public class Path : Java.Lang.Object
    {
        public void MoveTo(float x, float y)
        {
        }

        public void LineTo(float x, float y)
        {
        }

        public void ArcTo(RectF oval, float startAngle, float sweepAngle)
        {
        }

        public void AddCircle(float x, float y, float radius, Direction dir)
        {
        }

        public void Close()
        {
        }

        public void Reset()
        {
        }

        public sealed class Direction : Java.Lang.Object
        {
            public static readonly Direction Cw = new Direction();
            public static readonly Direction Ccw = new Direction();
        }
    }

    [Flags]
    public enum PaintFlags
    {
        AntiAlias = 1
    }

    public class Paint : Java.Lang.Object
    {
        private Style _style = Style.Fill;

        public Paint()
        {
        }

        public Paint(PaintFlags flags)
        {
            AntiAlias = flags.HasFlag(PaintFlags.AntiAlias);
        }

        public bool AntiAlias { get; set; }
        public Color Color { get; set; } = Color.Black;
        /// <summary>
        /// Alpha is kept apart from Color in this stub, whereas Android's setAlpha changes the
        /// alpha of the paint's color.
        /// </summary>
        public int Alpha { get; set; } = 255;
        public float StrokeWidth { get; set; }
        public float TextSize { get; set; } = 12;
        public Align TextAlign { get; set; } = Align.Left;

        public void SetStyle(Style style) => _style = style;

        public Style GetStyle() => _style;

        public void SetARGB(int a, int r, int g, int b) => Color = new Color(r, g, b, a);

        // Half the text size per character.
        public float MeasureText(string text) => text == null ? 0 : text.Length * TextSize / 2;

        public sealed class Style : Java.Lang.Object
        {
            public static readonly Style Fill = new Style();
            public static readonly Style Stroke = new Style();
            public static readonly Style FillAndStroke = new Style();
        }

        public sealed class Align : Java.Lang.Object
        {
            public static readonly Align Left = new Align();
            public static readonly Align Center = new Align();
            public static readonly Align Right = new Align();
        }
    }

    public class Bitmap : Java.Lang.Object
    {
        internal Bitmap(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }

        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(width, height);

        /// <summary>
        /// The source and filter are ignored and a new bitmap is always returned, whereas Android
        /// can return the source itself when it is immutable and already that size.
        /// </summary>
        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) => new Bitmap(dstWidth, dstHeight);

        /// <summary>
        /// Does nothing here; on Android, recycling frees the pixels and drawing the bitmap
        /// afterwards throws.
        /// </summary>
        public void Recycle()
        {
        }

        public sealed class Config : Java.Lang.Object
        {
            public static readonly Config Argb8888 = new Config();
        }
    }

    public static class BitmapFactory
    {
        private const int DrawableSize = 64;

        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id)
        {
            return DrawableIds().Contains(id) ? new Bitmap(DrawableSize, DrawableSize) : null;
        }

        // The int fields of the application's Resource.Drawable class: the one named by an
        // application ResourceDesignerAttribute, else any loaded class Resource with a nested Drawable.
        private static int[] DrawableIds()
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            Type resource = assemblies
                .SelectMany(a => a.GetCustomAttributes<Android.Runtime.ResourceDesignerAttribute>().Where(d => d.IsApplication).Select(d => a.GetType(d.FullName)))
                .FirstOrDefault(t => t != null);
            Type drawable = resource?.GetNestedType("Drawable");
            if (drawable == null)
            {
                drawable = assemblies
                    .Where(a => !a.IsDynamic)
                    .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                    .FirstOrDefault(t => t.Name == "Drawable" && t.DeclaringType?.Name == "Resource");
            }
            if (drawable == null)
            {
                return new int[0];
            }
            return drawable.GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => f.FieldType == typeof(int))
                .Select(f => (int)f.GetValue(null))
                .ToArray();
        }
    }

    /// <summary>
    /// A drawing surface; drawing calls do nothing.
    /// </summary>
    public class Canvas : Java.Lang.Object
    {
        /// <summary>
        /// Any bitmap is accepted here, whereas Android throws for an immutable bitmap such as one
        /// from DecodeResource.
        /// </summary>
        public Canvas(Bitmap bitmap)
        {
            Width = bitmap.Width;
            Height = bitmap.Height;
        }

        internal Canvas(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Width { get; }
        public int Height { get; }

        /// <summary>
        /// Always 1, whereas Android returns the save count before the call, which grows with each
        /// unmatched Save.
        /// </summary>
        public int Save() => 1;
        public void Restore() { }
        public void Rotate(float degrees) { }
        public void Rotate(float degrees, float px, float py) { }
        public void Translate(float dx, float dy) { }
        public void Scale(float sx, float sy) { }
        public void DrawColor(Color color) { }
        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint) { }
        public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint) { }
        public void DrawBitmap(Bitmap bitmap, Rect src, RectF dst, Paint paint) { }
        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint) { }
        public void DrawCircle(float cx, float cy, float radius, Paint paint) { }
        public void DrawRect(float left, float top, float right, float bottom, Paint paint) { }
        public void DrawRect(Rect rect, Paint paint) { }
        public void DrawRect(RectF rect, Paint paint) { }
        public void DrawRoundRect(RectF rect, float rx, float ry, Paint paint) { }
        public void DrawOval(RectF oval, Paint paint) { }
        public void DrawArc(RectF oval, float startAngle, float sweepAngle, bool useCenter, Paint paint) { }
        public void DrawPath(Path path, Paint paint) { }
        public void DrawText(string text, float x, float y, Paint paint) { }
    }
}
