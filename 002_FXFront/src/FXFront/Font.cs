/*
 * Maps abstract font requests to bundled font files, then to the family name string the running
 * platform expects. Core face/style pairs and keyboard key fonts each resolve to a FontFile.
 * FamilyName turns a FontFile into a platform-specific name. The two-argument FamilyName overload
 * chains both steps, so callers can go from face and style straight to a family name. Unknown enum
 * values fall back to the regular serif file, or to an empty name, after an assertion.
 */
using Xamarin.Forms;

namespace FXFront
{
    using FXCore;
    using Device = Xamarin.Forms.Device;

	public class Font
	{
        /// <summary>
        /// The face decides the family group, and the style picks the weight and slant within that
        /// group.
        /// </summary>
        public static FontFile fontFile(FXCore.Font.TypeFace face, FXCore.Font.TypeStyle style)
        {
			// The first two face groups resolve to the same serif files for every style; only the
			// non-serif group and icon differ.
			switch (face)
			{
				case FXCore.Font.TypeFace.unspecifiedFace:
				case FXCore.Font.TypeFace.textWithSerif:
				case FXCore.Font.TypeFace.textStroke:
					// An unspecified style is treated the same as normal.
					switch (style)
					{
						case FXCore.Font.TypeStyle.unspecifiedStyle:
						case FXCore.Font.TypeStyle.normal:
							return FontFile.freeSerifRegular;
						case FXCore.Font.TypeStyle.italic:
							return FontFile.freeSerifItalic;
						case FXCore.Font.TypeStyle.bold:
							return FontFile.freeSerifBold;
						case FXCore.Font.TypeStyle.boldItalic:
							return FontFile.freeSerifBoldItalic;
						default:
							Assert.DebugFalse();
							return FontFile.freeSerifRegular;
					}
				case FXCore.Font.TypeFace.textSymbol:
				case FXCore.Font.TypeFace.expressionSerif:
					switch (style)
					{
						case FXCore.Font.TypeStyle.unspecifiedStyle:
						case FXCore.Font.TypeStyle.normal:
							return FontFile.freeSerifRegular;
						case FXCore.Font.TypeStyle.italic:
							return FontFile.freeSerifItalic;
						case FXCore.Font.TypeStyle.bold:
							return FontFile.freeSerifBold;
						case FXCore.Font.TypeStyle.boldItalic:
							return FontFile.freeSerifBoldItalic;
						default:
							Assert.DebugFalse();
							return FontFile.freeSerifRegular;
					}
				case FXCore.Font.TypeFace.textNonSerif:
				case FXCore.Font.TypeFace.expressionNonSerif:
					switch (style)
					{
						case FXCore.Font.TypeStyle.unspecifiedStyle:
						case FXCore.Font.TypeStyle.normal:
							return FontFile.robotoCondensedRegular;
						// boldItalic shares the italic file with italic, so in the non-serif group
						// the bold weight is dropped.
						case FXCore.Font.TypeStyle.italic:
						case FXCore.Font.TypeStyle.boldItalic:
							return FontFile.robotoCondensedItalic;
						case FXCore.Font.TypeStyle.bold:
							return FontFile.robotoCondensedBold;
						default:
							Assert.DebugFalse();
							return FontFile.robotoCondensedRegular;
					}
				// The icon face ignores style entirely and always gets the icon font file.
				case FXCore.Font.TypeFace.icon:
					return FontFile.materialIcons;
				default:
					Assert.DebugFalse();
					return FontFile.freeSerifRegular;
			}
		}

		public static FontFile fontFile(Product.KeyFont keyFont)
		{
			// Math and symbol keys both use bold italic serif, while regularMath uses upright bold
			// serif. The text variants use the condensed family, and italic and bold italic both
			// map to its italic file.
			switch (keyFont)
			{
				case Product.KeyFont.math:
					return FontFile.freeSerifBoldItalic;
				case Product.KeyFont.regularMath:
					return FontFile.freeSerifBold;
				case Product.KeyFont.symbol:
					return FontFile.freeSerifBoldItalic;
				case Product.KeyFont.icon:
					return FontFile.materialIcons;
				case Product.KeyFont.text:
					return FontFile.robotoCondensedRegular;
				case Product.KeyFont.boldText:
					return FontFile.robotoCondensedBold;
				case Product.KeyFont.italicText:
				case Product.KeyFont.boldItalicText:
					return FontFile.robotoCondensedItalic;
				default:
					Assert.False();
					return FontFile.freeSerifRegular;
			}
		}

		/// <summary>
		/// Resolves the file first and then names it. For example, (expressionNonSerif, bold) gives
		/// robotoCondensedBold, which on Android becomes "RobotoCondensedBold.ttf#RobotoCondensed".
		/// </summary>
		public static string FamilyName(FXCore.Font.TypeFace face, FXCore.Font.TypeStyle style)
		{
			return FamilyName(fontFile(face, style));
		}

		public static string FamilyName(FontFile ffile)
		{
            // On Android, Xamarin.Forms takes a font asset file name and a family name joined by
            // '#'. Every other platform gets a bare name with no file part.
            if (Device.RuntimePlatform == "Android")
            {
                switch (ffile)
                {
                    case FontFile.freeSerifRegular:
                        return "FreeSerif.ttf#FreeSerif";
                    case FontFile.freeSerifBold:
                        return "FreeSerifBold.ttf#FreeSerif";
                    case FontFile.freeSerifItalic:
                        return "FreeSerifItalic.ttf#FreeSerif";
                    case FontFile.freeSerifBoldItalic:
                        return "FreeSerifBoldItalic.ttf#FreeSerif";

                    case FontFile.tinosRegular:
                        return "TinosRegular.ttf#Tinos";
                    case FontFile.tinosItalic:
                        return "TinosItalic.ttf#Tinos";

                    case FontFile.robotoRegular:
                        return "RobotoRegular.ttf#Roboto";
                    case FontFile.robotoCondensedRegular:
                        return "RobotoCondensedRegular.ttf#RobotoCondensed";
                    case FontFile.robotoCondensedItalic:
                        return "RobotoCondensedItalic.ttf#RobotoCondensed";
                    case FontFile.robotoCondensedBold:
                        return "RobotoCondensedBold.ttf#RobotoCondensed";

                    case FontFile.materialIcons:
                        return "MaterialIcons.ttf#MaterialIcons";

                    default:
                        // An unmapped FontFile yields an empty string after the assertion. Every
                        // FontFile returned by the fontFile overloads has an entry in both
                        // branches.
                        Assert.False();
                        return "";
                }
            }
            else
            {
                // These strings carry no file name. The tinos and roboto names use a hyphenated
                // style suffix, while the serif names do not.
                switch (ffile)
                {
                    case FontFile.freeSerifRegular:
                        return "FreeSerif";
                    case FontFile.freeSerifBold:
                        return "FreeSerifBold";
                    case FontFile.freeSerifItalic:
                        return "FreeSerifItalic";
                    case FontFile.freeSerifBoldItalic:
                        return "FreeSerifBoldItalic";

                    case FontFile.tinosRegular:
                        return "Tinos";
                    case FontFile.tinosItalic:
                        return "Tinos-Italic";

                    case FontFile.robotoRegular:
                        return "Roboto-Regular";
                    case FontFile.robotoCondensedRegular:
                        return "RobotoCondensed-Regular";
                    case FontFile.robotoCondensedItalic:
                        return "RobotoCondensed-Italic";
                    case FontFile.robotoCondensedBold:
                        return "RobotoCondensed-Bold";

                    case FontFile.materialIcons:
                        return "MaterialIcons-Regular";

                    default:
                        Assert.False();
                        return "";
                }
            }
		}

		/** テスト用 */
		public static void testButtons(StackLayout containerView)
		{
        }
    }
}
