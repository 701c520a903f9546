/*
 * Mutable visual settings for a layer: fill, border, corner rounding and drop shadow; colors start
 * as None, numbers at zero.
 */
namespace FXCore
{
	public class LayerSpec
	{
		public StyleSpec.Color background = StyleSpec.Color.None;
		public double borderWidth;
		public StyleSpec.Color borderColor = StyleSpec.Color.None;
		public double roundRadius;
		public bool roundRadiusHeightProportional;
		public StyleSpec.Color shadowColor = StyleSpec.Color.None;
		public double shadowRadius;
		public double shadowOpacity;
		public Position shadowOffset;
	}
}
