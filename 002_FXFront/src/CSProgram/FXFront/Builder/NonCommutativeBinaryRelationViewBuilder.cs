using CSExtension;

namespace FXCore

{

    /// <summary>
    /// Adds no behaviour to its base; only the type differs from the commutative variant.
    /// </summary>
    public class NonCommutativeBinaryRelationViewBuilder : BinaryRelationViewBuilder
    {
        public NonCommutativeBinaryRelationViewBuilder(Font.Symbol symbol = Font.Symbol.symbolUndefined) : base(symbol) { }
    }

}
