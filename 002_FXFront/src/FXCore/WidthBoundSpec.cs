/*
 * Immutable wrapper holding a single width bound value set at construction.
 */
namespace FXCore
{
	public struct WidthBoundSpec
	{
		public readonly double bound;
		
		public WidthBoundSpec(double bound)
		{
			this.bound = bound;
		}
	}
}
