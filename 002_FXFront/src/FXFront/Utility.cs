/*
 * Converts a core StyleSpec colour to a Xamarin.Forms colour from its red_f, green_f, blue_f and
 * alpha_f components.
 */
using Xamarin.Forms;

namespace FXFront
{
	using FXCore;

	public class Utility
	{
		public static Xamarin.Forms.Color xfColor(StyleSpec.Color color)
		{
			return new Xamarin.Forms.Color(color.red_f, color.green_f, color.blue_f, color.alpha_f);
		}
	}
}
