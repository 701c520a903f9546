/*
 * Wraps a StyleSpec.Padding, built by two factories that differ only in the flag passed with the
 * four sides.
 */
namespace FXCore
{
	public struct PaddingSpec
	{
		public readonly StyleSpec.Padding padding;
		
		public static PaddingSpec make(double left = 0, double top = 0, double right = 0, double bottom = 0)
		{
			return new PaddingSpec(new StyleSpec.Padding(new StyleSpec.Sides(left, top, right, bottom), false));
		}

		/// <summary>
		/// Passes true for that flag where make passes false; omitted sides default to zero.
		/// </summary>
		public static PaddingSpec em(double left = 0, double top = 0, double right = 0, double bottom = 0)
		{
			return new PaddingSpec(new StyleSpec.Padding(new StyleSpec.Sides(left, top, right, bottom), true));
		}
		
		public PaddingSpec(StyleSpec.Padding padding)
		{
			this.padding = padding;
		}
	}
}
