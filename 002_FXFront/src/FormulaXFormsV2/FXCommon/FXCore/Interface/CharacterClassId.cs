/*
 * Integer class identifiers, several taken directly from ContentClassId so the two sets agree.
 * __derivationLine has the same value, 12, as ContentClassId.__derivationBlock. __blockExpression
 * and __expressionFrame have no counterpart there.
 */
namespace FXCore {
    public struct CharacterClassId {

        public const int __block__ = ContentClassId.__block__;
        public const int __derivation = ContentClassId.__derivation;
        public const int __derivationLine = 12;
        public const int __expression = ContentClassId.__expression;
        public const int __blockExpression = 14;
        public const int __narration = ContentClassId.__narration;
        public const int __expressionFrame = 20;
        public const int __canvas = ContentClassId.__canvas;
        public const int __shape = ContentClassId.__shape;
    }
}
