/*
 * Base type for size constraints; its nested subclasses fix both dimensions, only the width or
 * only the height, and the static factory methods simply construct each one.
 */
namespace FXCore
{
	public class SizeSpec
	{
		public static FixedSizeSpec fixedSizeSpec(Size size)
		{
			return new FixedSizeSpec(size);
		}

		public static FixedWidthSpec fixedWidthSpec(double width)
		{
			return new FixedWidthSpec(width);
		}

		public static FixedHeightSpec fixedHeightSpec(double height)
		{
			return new FixedHeightSpec(height);
		}
		
		public class FixedSizeSpec : SizeSpec
		{
			public readonly Size size;
			
			public FixedSizeSpec(Size size)
			{
				this.size = size;
			}
		}
		
		/// <summary>
		/// Records only a width; this subclass has no height field.
		/// </summary>
		public class FixedWidthSpec : SizeSpec
		{
			public readonly double width;
			
			public FixedWidthSpec(double width)
			{
				this.width = width;
			}
		}
		
		public class FixedHeightSpec : SizeSpec
		{
			public readonly double height;
			
			public FixedHeightSpec(double height)
			{
				this.height = height;
			}
		}
	}
}
