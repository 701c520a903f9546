/*
 * Wraps one line style; converting returns a new spec whose style is in device pixels.
 */
namespace FXCore
{
	public struct LineSpec
	{
		public readonly StyleSpec.LineStyle style;
		
		public LineSpec(StyleSpec.LineStyle style)
		{
			this.style = style;
		}
		
		public LineSpec convertToDevicePixelUnit()
		{
			return new LineSpec(style.convertToDevicePixelUnit());
		}
	}
}
