/*
 * Adds nothing to BinaryRelationViewBuilder but a public constructor that passes on an optional
 * fixed symbol.
 */
using CSExtension;

namespace FXCore

{

    public class CommutativeBinaryRelationViewBuilder : BinaryRelationViewBuilder
    {
        public CommutativeBinaryRelationViewBuilder(Font.Symbol symbol = Font.Symbol.symbolUndefined) : base(symbol) { }
    }

}
