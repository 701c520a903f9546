/*
 * Wraps one Position in an immutable struct.
 */
namespace FXCore
{
	public struct PositionSpec
	{
		public readonly Position position;
		public PositionSpec(Position position) { this.position = position; }
	}
}
