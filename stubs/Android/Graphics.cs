// Stand-in for Mono.Android's Android.Graphics: the Canvas records what is drawn (text with its
// position, size and colour; paths and bitmaps counted); Paint measures text plainly, its length
// times its size; bitmaps and typefaces are plain handles.
using System;
using System.Collections.Generic;
using System.IO;

namespace Android.Graphics
{
	public struct Color
	{
		public byte R, G, B, A;
		public Color(int r, int g, int b, int a) { R = (byte)r; G = (byte)g; B = (byte)b; A = (byte)a; }
	}

	public struct Rect
	{
		public int Left, Top, Right, Bottom;
		public Rect(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
	}

	public class Typeface
	{
		public string assetName { get; private set; }
		public static Typeface CreateFromAsset(Android.Content.Res.AssetManager assets, string path)
		{
			using (assets.Open(path)) { }
			return new Typeface { assetName = path };
		}
	}

	[Flags]
	public enum PaintFlags { AntiAlias = 1 }

	public class PathEffect { }
	public class DashPathEffect : PathEffect
	{
		public DashPathEffect(float[] intervals, float phase) { }
	}

	public class Paint
	{
		public enum Align { Left, Center, Right }
		public enum Style { Fill, Stroke, FillAndStroke }
		public class FontMetrics { public float Top; public float Ascent; public float Descent; public float Bottom; }

		public Paint() { }
		public Paint(PaintFlags flags) { }
		public Align TextAlign { get; set; }
		public float TextSize { get; set; } = 12;
		public Color Color { get; set; }
		public float StrokeWidth { get; set; }
		public Typeface typeface { get; private set; }
		public Style style { get; private set; }
		public void SetStyle(Style style) { this.style = style; }
		public Typeface SetTypeface(Typeface typeface) { this.typeface = typeface; return typeface; }
		/// <summary>
		/// The effect is returned but not kept, unlike Android, which sets it on the paint.
		/// </summary>
		public PathEffect SetPathEffect(PathEffect effect) { return effect; }
		/// <summary>
		/// Width is the character count times the text size, e.g. "abc" at 12 gives 36; Android
		/// measures the glyph advances of the typeface.
		/// </summary>
		public float MeasureText(string text) { return text.Length * TextSize; }
		/// <summary>
		/// These are fixed fractions of the text size, not read from the typeface as on Android.
		/// </summary>
		public FontMetrics GetFontMetrics() { return new FontMetrics { Top = -TextSize, Ascent = -0.8f * TextSize, Descent = 0.2f * TextSize, Bottom = 0.25f * TextSize }; }
	}

	public class Path
	{
		public enum FillType { Winding, EvenOdd }
		public int pointCount { get; private set; }
		public void MoveTo(float x, float y) { pointCount++; }
		public void LineTo(float x, float y) { pointCount++; }
		public void QuadTo(float x1, float y1, float x2, float y2) { pointCount += 2; }
		public void SetFillType(FillType type) { }
	}

	public class Bitmap : IDisposable
	{
		public enum Config { Argb8888 }
		public int Width { get; }
		public int Height { get; }
		/** What was drawn on the bitmap. */
		public readonly List<DrawnItem> drawn = new List<DrawnItem>();
		Bitmap(int width, int height) { Width = width; Height = height; }
		public static Bitmap CreateBitmap(Android.Util.DisplayMetrics metrics, int width, int height, Config config) { return new Bitmap(width, height); }
		public static Bitmap create(int width, int height) { return new Bitmap(width, height); }
		public void Dispose() { }
	}

	public static class BitmapFactory
	{
		/** Reads the size from a PNG header; null when the stream holds no PNG. */
		public static Bitmap DecodeStream(Stream stream)
		{
			var header = new byte[24];
			// Only PNG is recognised and any other format gives null, whereas Android also decodes
			// formats such as JPEG.
			if (stream.Read(header, 0, 24) < 24 || header[1] != 'P' || header[2] != 'N' || header[3] != 'G') return null;
			int width = (header[16] << 24) | (header[17] << 16) | (header[18] << 8) | header[19];
			int height = (header[20] << 24) | (header[21] << 16) | (header[22] << 8) | header[23];
			return Bitmap.create(width, height);
		}
	}

	/** A drawing operation the Canvas recorded, in device pixels. */
	public class DrawnItem
	{
		public string kind;
		public string text;
		public float x, y, size;
		public Color color;
	}

	public class Canvas
	{
		float dx, dy;
		readonly Rect clip;
		public readonly List<DrawnItem> drawn;

		public Canvas(Bitmap bitmap) { clip = new Rect(0, 0, bitmap.Width, bitmap.Height); drawn = bitmap.drawn; }
		public Canvas(int width, int height) { clip = new Rect(0, 0, width, height); drawn = new List<DrawnItem>(); }

		public Rect ClipBounds { get { return clip; } }
		public void Translate(float x, float y) { dx += x; dy += y; }

		public void DrawText(string text, float x, float y, Paint paint)
		{
			// x is recorded as given and TextAlign is ignored, whereas Android centres or
			// right-aligns the text on x.
			drawn.Add(new DrawnItem { kind = "text", text = text, x = x + dx, y = y + dy, size = paint.TextSize, color = paint.Color });
		}

		public void DrawPath(Path path, Paint paint) { drawn.Add(new DrawnItem { kind = "path", x = dx, y = dy, color = paint.Color }); }
		public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint)
		{
			drawn.Add(new DrawnItem { kind = "image", x = dst.Left + dx, y = dst.Top + dy, size = dst.Bottom - dst.Top });
			drawBitmap(bitmap, dst.Left - src.Left + dx, dst.Top - src.Top + dy);
		}
		public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint) { drawBitmap(bitmap, left + dx, top + dy); }

		/** The bitmap, and what was drawn on it, moved to where it is drawn. */
		void drawBitmap(Bitmap bitmap, float x, float y)
		{
			drawn.Add(new DrawnItem { kind = "bitmap", x = x, y = y });
			foreach (var item in bitmap.drawn)
				drawn.Add(new DrawnItem { kind = item.kind, text = item.text, x = item.x + x, y = item.y + y, size = item.size, color = item.color });
		}
	}
}
