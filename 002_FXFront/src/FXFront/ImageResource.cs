/*
 * Resolves image ids to resources embedded in this assembly. A static table maps each Image.Id to
 * a file name, and the prefix "FXFront.Images." turns that name into the manifest resource name.
 * resourcePath and imageStream start from an Image's id, while imageSource takes an id directly
 * and builds a Xamarin.Forms ImageSource. Ids missing from the table give null after an assertion.
 */
using System.Collections.Generic;
using System.Reflection;
using System.IO;

using Xamarin.Forms;

namespace FXFront
{
	using FXCore;

	public struct ImageResource
	{
		/** リソースのパスを取得 */
		public static string resourcePath(Image image)
		{
			string resourceName = null;
			// A single lookup both tests for the id and fetches its name. For example, buttonDiv
			// gives "FXFront.Images.button_div.png".
			if (ImageResource.__resourceNames.TryGetValue(image.id, out resourceName))
			{
				Assert.Debug(resourceName != null);
				return "FXFront.Images." + resourceName;
			}
			Assert.DebugFalse();
			return null;
		}

		/** リソースのストリームを取得 */
		public static System.IO.Stream imageStream(Image image)
		{
			string path = ImageResource.resourcePath(image);
			if (path != null)
			{
				Assembly assembly = typeof(ImageResource).GetTypeInfo().Assembly;
				// The caller receives an open stream and owns it, including disposing it.
				// GetManifestResourceStream returns null when no resource has that name.
				System.IO.Stream stream = assembly.GetManifestResourceStream(path);
				return stream;
			}
			Assert.DebugFalse();
			return null;
		}

		public static ImageSource imageSource(Image.Id imageId)
		{
			if (ImageResource.__resourceNames.ContainsKey(imageId))
			{
				string resourceName = ImageResource.__resourceNames[imageId];
				ImageSource imageSource = ImageSource.FromResource("FXFront.Images." + resourceName);
				Assert.Debug (imageSource != null);
				return imageSource;
			}
			Assert.False ();
			return null;
		}

		/// <summary>
		/// File names mix snake_case and PascalCase, so each entry must match the embedded file
		/// exactly, because manifest resource names are case-sensitive.
		/// </summary>
		private static Dictionary<Image.Id, string> __resourceNames = new Dictionary<Image.Id, string>()
		{
			{ Image.Id.buttonAbsLeft,      "button_abs_left.png" },
			{ Image.Id.buttonAbsRight,     "button_abs_right.png" },

			{ Image.Id.buttonDelete,       "button_delete.png" },
			{ Image.Id.buttonDiv,          "button_div.png" },
			{ Image.Id.buttonPower,        "button_power.png" },
			{ Image.Id.buttonSqrt,         "button_sqrt.png" },
			{ Image.Id.buttonDx,           "button_dx.png" },
			{ Image.Id.buttonDDx,          "button_d_dx.png" },

			{ Image.Id.buttonIntegral,  "ButtonIntegral.png" },
			{ Image.Id.integralSymbol,  "IntegralSymbol.png" },
			{ Image.Id.integralSymbolWhite,  "IntegralSymbolWhite.png" },

			{ Image.Id.clearLine,       "ButtonClearLine.png" },

			{ Image.Id.buttonNewLine,      "button_new_line.png" },
			{ Image.Id.buttonKeyboard,     "button_keyboard.png" },

			{ Image.Id.buttonMatrix1x2,    "button_matrix1x2.png" },
			{ Image.Id.buttonMatrix1x3,    "button_matrix1x3.png" },

			{ Image.Id.buttonMatrix2x1,    "button_matrix2x1.png" },
			{ Image.Id.buttonMatrix2x2,    "button_matrix2x2.png" },
			{ Image.Id.buttonMatrix2x3,    "button_matrix2x3.png" },

			{ Image.Id.buttonMatrix3x1,    "button_matrix3x1.png" },
			{ Image.Id.buttonMatrix3x2,    "button_matrix3x2.png" },
			{ Image.Id.buttonMatrix3x3,    "button_matrix3x3.png" },
		};
	}
}
