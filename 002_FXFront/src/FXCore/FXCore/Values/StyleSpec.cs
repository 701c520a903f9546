/*
 * Plain value types for styling: four-sided lengths, padding with a font flag, RGBA colours with
 * named presets, and line styles. Every colour channel is clamped to 0–255 when built, so later
 * arithmetic works on byte ranges; theme colours are read from Product on each access rather than
 * stored. LineStyle converts its thickness with the same device pixel ratio that Measure uses.
 */
using System;

namespace FXCore
{
	public struct StyleSpec
	{
		public struct Sides
		{
			public readonly double left; public readonly double top; public readonly double right; public readonly double bottom;
			public Sides(double left = 0, double top = 0, double right = 0, double bottom = 0) { this.left = left; this.top = top; this.right = right; this.bottom = bottom; }
		}

		public struct Padding
		{
			public Sides sides;
			public bool measureFont;
			public Padding(Sides sides, bool measureFont) { this.sides = sides; this.measureFont = measureFont; }
		}
		public struct Color
		{
			/// <summary>
			/// The -1 channels clamp to 0, so None equals any fully transparent black, Color(0, 0,
			/// 0, 0).
			/// </summary>
			public static readonly Color None =new Color(-1, -1, -1, 0);
			public static readonly Color Black = new Color(0, 0, 0);
			public static readonly Color White = new Color(255, 255, 255);
			public static readonly Color PaperWhite = new Color(245, 245, 245);
			public static readonly Color Red = new Color(255, 0, 0);
			public static readonly Color Green = new Color(0, 255, 0);
			public static readonly Color Blue = new Color(0, 0, 255);
			public static readonly Color Yellow = new Color(255, 255, 0);

			public static readonly Color DarkerGray = new Color(30, 30, 30);
			public static readonly Color DarkGray = new Color(85, 85, 85);
			public static readonly Color Gray2 = new Color(126, 126, 126);
			public static readonly Color LightGray2 = new Color(180, 180, 180);
			public static readonly Color LightGray = new Color(210, 210, 210);
			public static readonly Color LighterGray = new Color(230, 230, 230);

			public static readonly Color BoardGreen = new Color(60, 100, 80);
			public static readonly Color BoardLightGreen = new Color(70, 115, 90);
			public static readonly Color BoardDarkGreen = new Color(40, 66, 53);

			public static readonly Color whiteTransparent = new Color(255, 255, 255, 55);

			public static readonly Color BrightRed = new Color(186, 11, 42);
			public static readonly Color PaleRed = new Color(210, 53, 72);
			public static readonly Color PastelRed = new Color(255, 120, 120);
			public static readonly Color Maroon = new Color(152, 27, 53);
			public static readonly Color SavageDelight = new Color(255, 4, 81);
			public static readonly Color Brick = new Color(217, 91, 67);
			public static readonly Color EggYolk = new Color(246, 208, 105);
			public static readonly Color PaleYellow = new Color(227, 193, 95);
			public static readonly Color MelonYellow = new Color(255, 180, 51);
			public static readonly Color OpalGreen = new Color(1, 93, 82);
			public static readonly Color OpalLightGreen = new Color(132, 195, 190);
			public static readonly Color OpalPastelGreen = new Color(189, 236, 182);
			public static readonly Color OpalPaleGreen = new Color(136, 172, 118);
			public static readonly Color OpalTrafficGreen = new Color(48, 132, 70);
			public static readonly Color DreamDarkGreen = new Color(27, 103, 107);
			public static readonly Color DreamGreen = new Color(81, 149, 72);
			public static readonly Color DreamLime = new Color(136, 196, 37);
			public static readonly Color DreamGreenYellow = new Color(190, 242, 2);
			public static readonly Color MuteBlue = new Color(35, 115, 166);
			public static readonly Color MuteBlueLighter = new Color(55, 145, 200);

			public static readonly Color ChalkBlue = new Color(100, 200, 255);
			public static readonly Color ChalkRed = new Color(255, 100, 100);
			public static readonly Color ChalkYellow = new Color(255, 255, 0);

			public static Color themeColor { get { return Product.themeColor; } }
			/// <summary>
			/// Theme colour with alpha 200.
			/// </summary>
			public static Color littleLlightThemeColor { get { return Product.themeColor.withTransparency(200); } }
			public static Color lightThemeColor { get { return Product.lightThemeColor; } }
			public static Color lighterThemeColor { get { return Product.lighterThemeColor; } }
			public static Color tintThemeColor { get { return Product.tintThemeColor; } }

			public readonly int red; public readonly int green; public readonly int blue; public readonly int alpha;

			/// <summary>
			/// Each channel is clamped, so Color(300, -5, 128) stores 255, 0, 128 with alpha 255.
			/// </summary>
			public Color(int red, int green, int blue, int alpha = 255) {
				this.red = Math.Max(0, Math.Min(red, 255));
				this.green = Math.Max(0, Math.Min(green, 255));
				this.blue = Math.Max(0, Math.Min(blue, 255));
				this.alpha = Math.Max(0, Math.Min(alpha, 255));
			}

			public uint argbValue
			{
				get
				{
					// Packs channels as 0xAARRGGBB; the masks keep each channel in its own byte,
					// so opaque Red gives 0xFFFF0000.
					return (uint)(alpha << 24 | 0x00FF0000 & (red << 16) | 0x0000FF00 & (green << 8) | 0x000000FF & (blue));
				}
			}


			public double red_f { get { return ((double)red) / 255.0; } }
			public double green_f { get { return ((double)green) / 255.0; } }
			public double blue_f { get { return ((double)blue) / 255.0; } }
			public double alpha_f { get { return ((double)alpha) / 255.0; } }
			/// <summary>
			/// Values of 255 or above return this colour unchanged, even if it is partly
			/// transparent; lower values are clamped to at least 0 and replace the alpha.
			/// </summary>
			public Color withTransparency(int transparency) {
				if (transparency < 255)
					return new Color(red, green, blue, Math.Max(0, Math.Min(transparency, 255)));
				else
					return this;
			}

			public double luminance
			{
				get
				{
					// Weighted sum of the 0–1 channel fractions with no gamma step: White gives
					// 1.0, Yellow 0.9278, Blue 0.0722.
					return 0.2126 * red_f + 0.7152 * green_f + 0.0722 * blue_f;
				}
			}

			public override bool Equals(object obj)
			{
				// The value-type field comparison must succeed first; the four channels are then
				// compared again.
				if (!base.Equals(obj))
					return false;

				if (!(obj is Color))
					return false;
				var color = (Color)obj;
				return red == color.red && green == color.green && blue == color.blue && alpha == color.alpha;
			}

			public override int GetHashCode()
			{
				// XOR of the channels, so colours whose channel values are merely swapped hash the
				// same; equality still tells them apart.
				return red.GetHashCode() ^ green.GetHashCode() ^ blue.GetHashCode() ^ alpha.GetHashCode();
			}

			public static bool operator ==(Color left, Color right)
			{
				// Compares all four channels, alpha included, so colours differing only in
				// transparency are unequal.
				return (left.red == right.red && left.green == right.green && left.blue == right.blue && left.alpha == right.alpha);
			}

			public static bool operator !=(Color left, Color right)
			{
				return !(left == right);
			}

		}

		private struct Marker { private class MType { } }
		private struct Anchor { private class AType { } }

		public struct LineStyle
		{
			public readonly double thickness; public readonly Color color; public readonly Style style;
			public LineStyle(double thickness, Color color, Style style = Style.solid) {
				this.thickness = thickness; this.color = color; this.style = style;
			}
			public bool isSolid { get { return style == Style.solid; } }
			/// <summary>
			/// Only thickness is scaled by the device pixel ratio; colour and style are copied.
			/// </summary>
			public LineStyle convertToDevicePixelUnit() {
				return new LineStyle(Measure.converToDevicePixelUnit(thickness), color, style);
			}
			public enum Style
			{
				solid, dot, dash
			}
		}
	}
}
