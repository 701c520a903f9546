/*
 * Supplies the app's data files as streams. Documents, indexes and product info come from
 * resources embedded in the assembly. Fonts come from Android assets and are copied into memory.
 * One shared instance serves every caller.
 */
using System;
using System.IO;
using System.Reflection;

using Android.App;
using Android.Net;
using Android.Content;
using Android.OS;
using Android.Preferences;

namespace FXFront.Droid
{
	using System.Collections.Generic;
	using FXCore;

	public class DroidResources : IResources
	{
		static DroidResources __instance = null;

		IPlatform platform;
		/// <summary>
		/// The first call creates the instance. Later calls return that same object and ignore the
		/// platform they pass.
		/// </summary>
		public static DroidResources instance(IPlatform platform)
		{
			if (__instance == null)
			{
				__instance = new DroidResources(platform);
			}
			return __instance;
		}

		private DroidResources(IPlatform platform)
		{
			this.platform = platform;
		}

		/// <summary>
		/// Builds the embedded resource name as the application namespace followed by ".Resources."
		/// and the file name. GetManifestResourceStream returns null when no such resource exists.
		/// </summary>
		System.IO.Stream openReource(string name)
		{
			var _assembly = Assembly.GetExecutingAssembly();
			var res = platform.applicationNamespace + ".Resources." + name;
			var _stream = _assembly.GetManifestResourceStream(res);
			return _stream;
		}

		public System.IO.Stream productInfoStream
		{
			get { return openReource("ProductInfo.json"); }
		}

		public System.IO.Stream documentStream
		{
			get { return openReource("doc.edoc"); }
		}

		public System.IO.Stream documentIndexStream
		{
			get { return openReource("index.eidx"); }
		}

		public System.IO.Stream solutionStream
		{
			get { return openReource("sol.esol"); }
		}

		public System.IO.Stream solutionIndexStream
		{
			get { return openReource("sindex.sidx"); }
		}

		public System.IO.Stream problemTemplateStream
		{
			get { return openReource("prob_template.edoc"); }
		}

		public System.IO.Stream wordsStream
		{
			get { return openReource("word_help.edoc"); }
		}

		/// <summary>
		/// The asset file name for each font file, matching the names in
		/// TypefaceFactory.fontAssetName.
		/// </summary>
		static Dictionary<FontFile, string> fileNames = new Dictionary<FontFile, string>()
		{
			{ FontFile.freeSerifRegular, "FreeSerif.ttf" },
			{ FontFile.freeSerifBold, "FreeSerifBold.ttf" },
			{ FontFile.freeSerifItalic, "FreeSerifItalic.ttf" },
			{ FontFile.freeSerifBoldItalic, "FreeSerifBoldItalic.ttf" },
			{ FontFile.tinosRegular, "TinosRegular.ttf" },
			{ FontFile.tinosItalic, "TinosItalic.ttf" },
			{ FontFile.robotoRegular, "RobotoRegular.ttf" },
			{ FontFile.robotoCondensedRegular, "RobotoCondensedRegular.ttf" },
			{ FontFile.robotoCondensedItalic, "RobotoCondensedItalic.ttf" },
			{ FontFile.robotoCondensedBold, "RobotoCondensedBold.ttf" },
			{ FontFile.materialIcons, "MaterialIcons.ttf" }
		};

		public System.IO.Stream fontFile(Font.TypeFace face, Font.TypeStyle style)
		{
			var fontFile = FXFront.Font.fontFile(face, style);
			if (fileNames.ContainsKey(fontFile))
			{
				var filename = fileNames[fontFile];
				// The asset is copied into a MemoryStream and rewound to position 0, so the caller
				// gets a seekable stream that stays usable after the asset stream is closed.
				var outs = new MemoryStream();
				using (var ins = Application.Context.Assets.Open(filename))
				{
					ins.CopyTo(outs);
					outs.Flush();
					outs.Position = 0;
				}
				return outs;
			}
			// A font file that has no mapped name asserts and returns null.
			Assert.False();
			return null;
		}
	}
}
