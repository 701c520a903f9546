/*
 * Supplies Android rendering for the FXCore drawing interface: it caches decoded bitmaps, asset
 * typefaces and Android paths built from RenderPath point lists, and draws text, paths, images and
 * off-screen bitmaps onto an Android Canvas. Callers pass coordinates in density-independent
 * units, and DrawContext.scale multiplies them by the display density before they reach the
 * canvas. A BitmapContext is a DrawContext whose canvas targets a new bitmap, shifted so callers
 * keep using the parent's pixel coordinates. Its __Bitmap can then be drawn back onto another
 * context through drawBitmap.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Android.OS;
using Android.Text;
using Android.Runtime;
using Android.Hardware;
using Android.Util;
using Android.Preferences;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

using CSExtension;
using FXCore;
using LineStyle = FXCore.StyleSpec.LineStyle;
using Rect = FXCore.Rect;
using Canvas = Android.Graphics.Canvas;
using Path = FXCore.Path;
using Image = FXCore.Image;
using Font = FXCore.Font;
using Size = FXCore.Size;

namespace FXFront.Droid
{
	public struct BitmapResource
	{
		/// <summary>
		/// Returns the decoded bitmap for an image, decoding it from ImageResource's stream only on
		/// the first request for that id.
		/// </summary>
		public static Android.Graphics.Bitmap getBitmap(Image image)
		{
			Android.Graphics.Bitmap bitmap;
			if (__bitmapCache.TryGetValue(image.id, out bitmap))
			{
				Assert.Debug(bitmap != null);
			}
			else
			{
				var ins = ImageResource.imageStream(image);
				if (ins != null)
				{
					bitmap = BitmapFactory.DecodeStream(ins);
					ins.Dispose();
					// Only a successful decode is cached, so an image that failed to decode is
					// tried again on every later call.
					if (bitmap != null)
					{
						__bitmapCache.Add(image.id, bitmap);
					}
					else
					{
						Assert.DebugFalse();
					}
				}
				else
				{
					Assert.DebugFalse();
				}
			}

			Assert.Debug(bitmap != null);
			return bitmap;
		}

		/// <summary>
		/// Keyed by image id; entries are never removed, so each decoded bitmap stays alive for the
		/// life of the process.
		/// </summary>
		static Dictionary<Image.Id, Android.Graphics.Bitmap> __bitmapCache = new Dictionary<Image.Id, Android.Graphics.Bitmap>();
	}

	public class Fonts
	{
		/// <summary>
		/// One Paint is shared by both methods below, which is why each call sets the typeface and
		/// size again before reading any metric.
		/// </summary>
		static Android.Graphics.Paint painter = new Android.Graphics.Paint();

		/// <summary>
		/// Width is measured in pixels at the scaled size and divided back by density; with density
		/// 2 and size 10 the paint uses 20 px, and a 100 px result is returned as 50. The second
		/// value is the font size itself, used as the line height.
		/// </summary>
		public static (double, double) measureString(string str, FXCore.Font.TypeFace tface, FXCore.Font.TypeStyle style, int size)
		{
			painter.SetTypeface(TypefaceFactory.getTypeface(tface, style));
			painter.TextSize = DrawContext.scale(size);
			return (painter.MeasureText(str) / DrawContext.pixelDensity, size);
		}

		public static double getBaselineOffset(FXCore.Font.TypeFace tface, FXCore.Font.TypeStyle style, int size)
		{
			painter.SetTypeface(TypefaceFactory.getTypeface(tface, style));
			// Unlike measureString, the size is not scaled here, so the metric below is in
			// unscaled units.
			painter.TextSize = size;

			Paint.FontMetrics metric = painter.GetFontMetrics();
			// FontMetrics.Top is measured from the baseline upward, so it is a negative number.
			return metric.Top; 
		}
	}

	public struct TypefaceFactory
	{
		/// <summary>
		/// The cache key is the font file, so any TypeFace and TypeStyle pairs that Font.fontFile
		/// maps to the same file share one Typeface object.
		/// </summary>
		public static Typeface getTypeface(FXCore.Font.TypeFace typeFace, FXCore.Font.TypeStyle typeStyle)
		{
			var fontFile = Font.fontFile(typeFace, typeStyle);
			Typeface typeface;
			if (__typefaceCache.TryGetValue(fontFile, out typeface))
			{
				Assert.Debug(typeface != null);
			}
			else
			{
				typeface = Typeface.CreateFromAsset(Android.App.Application.Context.Assets, fontAssetName(fontFile));
				if (typeface != null)
				{
					__typefaceCache.Add(fontFile, typeface);
				}
				else
				{
					Assert.DebugFalse();
				}
			}
			Assert.Debug(typeface != null);
			return typeface;
		}

		/// <summary>
		/// Maps each FontFile value to the asset file name that Typeface.CreateFromAsset loads.
		/// </summary>
		public static string fontAssetName(FontFile fontFile)
		{
			switch (fontFile)
			{
				case FontFile.freeSerifRegular:
					return "FreeSerif.ttf";
				case FontFile.freeSerifBold:
					return "FreeSerifBold.ttf";
				case FontFile.freeSerifItalic:
					return "FreeSerifItalic.ttf";
				case FontFile.freeSerifBoldItalic:
					return "FreeSerifBoldItalic.ttf";
				case FontFile.tinosRegular:
					return "TinosRegular.ttf";
				case FontFile.tinosItalic:
					return "TinosItalic.ttf";
				case FontFile.robotoRegular:
					return "RobotoRegular.ttf";
				case FontFile.robotoCondensedRegular:
					return "RobotoCondensedRegular.ttf";
				case FontFile.robotoCondensedItalic:
					return "RobotoCondensedItalic.ttf";
				case FontFile.robotoCondensedBold:
					return "RobotoCondensedBold.ttf";
				case FontFile.materialIcons:
					return "MaterialIcons.ttf";
			}
			// Reached only for a FontFile value without a case above; the empty name then goes to
			// CreateFromAsset.
			Assert.False();
			return "";
		}

		static Dictionary<FontFile, Typeface> __typefaceCache = new Dictionary<FontFile, Typeface>();
	}

	class DrawContext : FXCore.DrawContext
	{
		public readonly Canvas canvas;
		public readonly Rect clipRect;

		Paint textPainter;
		Paint pathPainter;
		Paint strokePainter;

		public static DisplayMetrics displayMetrics = Android.App.Application.Context.Resources.DisplayMetrics;
		public static double pixelDensity = displayMetrics.Density;

		/// <summary>
		/// Converts density-independent units to pixels; with density 3, a value of 10 becomes 30.
		/// </summary>
		public static float scale(double d)
		{
			return (float)(d * pixelDensity);
		}

		/// <summary>
		/// Android's Color constructor takes red, green, blue and alpha in that order.
		/// </summary>
		public static Android.Graphics.Color grahpicsColor(FXCore.StyleSpec.Color fxColor)
		{
			return new Android.Graphics.Color(fxColor.red, fxColor.green, fxColor.blue, fxColor.alpha);
		}

		/// <summary>
		/// Bitmaps are drawn with the text paint; only its anti-alias flag matters there, since
		/// DrawBitmap does not use its typeface or color.
		/// </summary>
		Android.Graphics.Paint painter
		{
			get { return textPainter; }
		}

		public DrawContext(Canvas canvas, Rect clipRect)
		{
			this.canvas = canvas;
			this.clipRect = clipRect;
			textPainter = new Paint(PaintFlags.AntiAlias);
			textPainter.TextAlign = Paint.Align.Center;

			pathPainter = new Android.Graphics.Paint(PaintFlags.AntiAlias);
			pathPainter.SetStyle(Paint.Style.Fill);

			strokePainter = new Paint(PaintFlags.AntiAlias);
			strokePainter.SetStyle(Paint.Style.Stroke);
		}

		public void drawString(TextDisplay textDisplay, double x, double y, string text, FXCore.Font.TypeFace typeFace, FXCore.Font.TypeStyle typeStyle, int fsize, FXCore.StyleSpec.Color color)
		{
			if (text == "+")
			{
				Assert.Break();
			}
			textPainter.SetTypeface(TypefaceFactory.getTypeface(typeFace, typeStyle));

			// Size and color are saved and restored so the shared text paint is unchanged for the
			// next call, apart from its alignment, which stays Left.
			float saveSizeInScaledPixels = textPainter.TextSize;
			textPainter.TextSize = scale(fsize);

			{
				Android.Graphics.Color saveColor = textPainter.Color;
				textPainter.Color = grahpicsColor(color);

				textPainter.TextAlign = Paint.Align.Left;
				// y is the top of the text, and the baseline is placed 0.82 of the font size below
				// it; with y 10 and fsize 20 the baseline is at 26.4 units before scaling.
				canvas.DrawText(text, scale(x), scale(y + 0.82 * fsize), textPainter);

				textPainter.Color = saveColor;
			}

			textPainter.TextSize = saveSizeInScaledPixels;

			textPainter.SetTypeface(null);
		}

		/// <summary>
		/// Appends segments for every point after the first: onPath points become straight lines,
		/// and a quadControl point is paired with the onPath point after it to form one quadratic
		/// curve. For [A onPath, C quadControl, B onPath] this yields LineTo(A) then QuadTo(C, B).
		/// Other point types are skipped.
		/// </summary>
		private void renderPoints(Android.Graphics.Path path, List<Path.Point> points)
		{
			int index = 0;
			int count = points.Count;
			while (index < count)
			{
				var point = points[index];
				switch (point.pointType)
				{
					case Path.PointType.onPath:
						path.LineTo(scale(point.x), scale(point.y));
						break;
					case Path.PointType.quadControl:
						if (index +1 < count)
						{
							var point2 = points[index + 1];
							if (point2.pointType == Path.PointType.onPath)
							{
								// Consumes the end point here so the index++ below moves past it
								// and it is not drawn again as a line.
								++index;
								path.QuadTo(scale(point.x), scale(point.y), scale(point2.x), scale(point2.y));
							}
							else
							{
								Assert.DebugFalse();
							}
						}
						else
						{
							Assert.DebugFalse();
						}
						break;
					default:
						break;
				}
				index++;
			}
		}

		/// <summary>
		/// Wrapper stored in RenderPath.cachePath so the Android paths for a RenderPath are built
		/// only once.
		/// </summary>
		class PathCacheData
		{
			public readonly List<Android.Graphics.Path> paths;

			public PathCacheData(List<Android.Graphics.Path> paths)
			{
				this.paths = paths;
			}
		}

		/// <summary>
		/// Builds one Android path per non-empty point list, in pixel coordinates relative to the
		/// origin; the drawing offset is applied later by translating the canvas, so the cached
		/// paths serve any position.
		/// </summary>
		private List<Android.Graphics.Path> getPaths(RenderPath rpath)
		{
			if (rpath.cachePath is PathCacheData cacheData)
			{
				return cacheData.paths;
			}
			var paths = new List<Android.Graphics.Path>();
			foreach (var points in rpath.paths)
			{
				if (points.Count > 0)
				{
					var path = new Android.Graphics.Path();
					var head = points.Head();
					// The first point only moves the pen, and renderPoints draws from it through
					// the rest of the list.
					path.MoveTo(scale(head.x), scale(head.y));
					renderPoints(path, points.Tail());
					paths.Add(path);
				}
				else
				{
					Console.WriteLine("Warning: Empty path points");
				}
			}
			// Set after all lists are converted, so later calls to either drawing method return
			// this same list.
			rpath.cachePath = new PathCacheData(paths);
			return paths;
		}

		/// <summary>
		/// Fills first and then strokes, so the outline is drawn over the fill; either step is
		/// skipped when its argument is null.
		/// </summary>
		public void drawPath(double x, double y, RenderPath renderPath, LineStyle? lineStyle_, FXCore.StyleSpec.Color? fillColor_)
		{
			if (fillColor_ is FXCore.StyleSpec.Color fillColor)
			{
				pathPainter.Color = grahpicsColor(fillColor);
				foreach (var path in getPaths(renderPath))
				{
					path.SetFillType(Android.Graphics.Path.FillType.Winding);
					// The canvas is moved to the drawing offset and moved back after each path,
					// leaving its transform as it was found.
					canvas.Translate(scale(x), scale(y));
					canvas.DrawPath(path, pathPainter);
					canvas.Translate(scale(-x), scale(-y));
				}
			}
			if (lineStyle_ is LineStyle lineStyle)
			{
				strokePath(x, y, renderPath, lineStyle);
			}
		}

		public void strokePath(double x, double y, RenderPath pathSource, LineStyle lineStyle)
		{
			strokePainter.Color = grahpicsColor(lineStyle.color);
			strokePainter.StrokeWidth = scale(lineStyle.thickness);

			if (lineStyle.isSolid)
			{
				strokePainter.SetPathEffect(null);
			}
			else
			{
				// The dash pattern follows the device's normal font size: with size 16 and density
				// 2, dashes are 6.4 px and gaps 4.8 px.
				var scaleSize = scale(FXCore.Platform.device.normalFontSize);
				strokePainter.SetPathEffect(new DashPathEffect(new float[] { scaleSize * 0.2f, scaleSize * 0.15f }, 0));
			}

			foreach (var path in getPaths(pathSource))
			{
				path.SetFillType(Android.Graphics.Path.FillType.Winding);
				canvas.Translate(scale(x), scale(y));
				canvas.DrawPath(path, strokePainter);
				canvas.Translate(scale(-x), scale(-y));
			}
		}

		public void drawImage(double x, double y, double width, double height, Image image)
		{
			var bitmap = BitmapResource.getBitmap(image);
			if (bitmap != null)
			{
				var src = new Android.Graphics.Rect(0, 0, bitmap.Width, bitmap.Height);
				// The whole source bitmap is stretched to this target, whose pixel edges are cut
				// to whole numbers.
				var dst = new Android.Graphics.Rect((int)scale(x), (int)scale(y), (int)scale(x + width), (int)scale(y + height));
				canvas.DrawBitmap(bitmap, src, dst, painter);
			}
			else
			{
				Assert.DebugFalse();
			}
		}

		/// <summary>
		/// Draws an off-screen bitmap at its own pixel size, placing only its top-left corner by
		/// the scaled position; any other BitmapDrawable type is not drawn.
		/// </summary>
		public void drawBitmap(double x, double y, BitmapDrawable bitmapDrawable)
		{
			if (bitmapDrawable is BitmapContext.__Bitmap bitmap)
			{
				Assert.Debug(bitmap.bitmap != null);
				canvas.DrawBitmap(bitmap.bitmap, scale(x), scale(y), painter);
			}
			else
			{
				Assert.DebugFalse();
			}
		}

		/// <summary>
		/// The bound is converted to pixels first, so the bitmap created from it matches the
		/// display resolution.
		/// </summary>
		public OffScreenDrawContext createOffScreenContext(Rect bound)
		{
			var __bound = new Rect(bound.left * DrawContext.pixelDensity, bound.top * DrawContext.pixelDensity, bound.right * DrawContext.pixelDensity, bound.bottom * DrawContext.pixelDensity);
			return BitmapContext.create(__bound, this);
		}

		/// <summary>
		/// Inputs are scaled before the test, so clipRect is compared in pixel units.
		/// </summary>
		public bool intersectCliptRect(double l, double t, double r, double b)
		{
			return clipRect.intersect(l * DrawContext.pixelDensity, t * DrawContext.pixelDensity, r * DrawContext.pixelDensity, b * DrawContext.pixelDensity);
		}
	}

	class BitmapContext : DrawContext, OffScreenDrawContext
	{
		Rect bound { get; }
		public DrawContext sourceContext { get; }
		public __Bitmap bitmap { get; }

		public class __Bitmap : BitmapDrawable
		{
			public Size size { get; }
			public Android.Graphics.Bitmap bitmap { get; private set; }

			public __Bitmap(int width, int height)
			{
				this.size = new Size(width, height);
				// Created with the display metrics so the bitmap carries the screen's density, in
				// 32-bit ARGB format.
				this.bitmap = Android.Graphics.Bitmap.CreateBitmap(DrawContext.displayMetrics, width, height, Android.Graphics.Bitmap.Config.Argb8888);
			}

			/// <summary>
			/// Frees the pixel memory at once; repeated calls do nothing because bitmap is set to
			/// null.
			/// </summary>
			public void deleted()
			{
				if (bitmap != null)
				{
					bitmap.Dispose();
					bitmap = null;
				}
			}
		}

		public static BitmapContext create(Rect bound, DrawContext sourceContext)
		{
			// The bound is already in pixels; its width and height are cut to whole pixels for the
			// bitmap size.
			var bitmap = new __Bitmap((int)bound.width, (int)bound.height);
			return new BitmapContext(bitmap, bound, sourceContext);
		}

		private BitmapContext(__Bitmap bitmap, Rect bound, DrawContext sourceContext): base(new Canvas(bitmap.bitmap), bound)
		{
			this.bitmap = bitmap;
			this.bound = bound;
			this.sourceContext = sourceContext;
			// Shifts drawing so the bound's top-left corner lands at the bitmap origin; with left
			// 100 and top 50, a drawing at pixel (100, 50) appears at (0, 0) in the bitmap.
			canvas.Translate((float)-bound.left, (float)-bound.top);
		}


		public BitmapDrawable bitmapDrawable { get { return bitmap; } }
	}
}
