/*
 * Defines the binary relation functors, such as equality, inequalities, derivation, equivalence,
 * approximation and approach. They all share number value type and Signature.relation through the
 * Relator base. Each subclass passes a view builder carrying its display symbol: the commutative
 * variant for equal and not-equal, the non-commutative one for the rest. Most also pass a term
 * builder whose relationEditTerm names the key typed for the relation. Each relation is used
 * through its static instance.
 */
namespace FXCore
{
    public class Relator : Functor
    {
        /// <summary>
        /// The edit-term builder is optional and defaults to null; the relators below that omit it
        /// hand null to the Functor base.
        /// </summary>
        protected Relator(ViewBuilder viewBuilder, TFunctorEditTermBuider editTermBuilder = null) : base(viewBuilder, Expression.ValueType.typeNumberValue, Signature.relation, editTermBuilder)
        { }
    }

    public class EqualFunctor : Relator
    {
        /// <summary>
        /// Equal and not-equal use CommutativeBinaryRelationViewBuilder; every other relator here
        /// uses the non-commutative builder.
        /// </summary>
        EqualFunctor() : base(new CommutativeBinaryRelationViewBuilder(Font.Symbol.symbolEqual), new __TermBuilder())
        { }

        public static readonly EqualFunctor instance = new EqualFunctor();

        class __TermBuilder : TBinarySymbolRelationTermBuilder
        {
            /// <summary>
            /// The key term that stands for the relation symbol in the edit-term sequence.
            /// </summary>
            public override EditTerm relationEditTerm => EditKeyTerm.apply(Key.equal);
        }

    }

    public class NEFunctor : Relator
    {
        NEFunctor() : base(new CommutativeBinaryRelationViewBuilder(Font.Symbol.symbolNotEqual), new __TermBuilder())
        { }

        public static readonly NEFunctor instance = new NEFunctor();

        class __TermBuilder : TBinarySymbolRelationTermBuilder
        {
            public override EditTerm relationEditTerm => EditKeyTerm.apply(Key.notEqual);
        }
    }

    public class LessFunctor : Relator
    {
        LessFunctor() : base(new NonCommutativeBinaryRelationViewBuilder(Font.Symbol.symbolLess),  new __TermBuilder())
        { }

        public static readonly LessFunctor instance = new LessFunctor();

        class __TermBuilder : TBinarySymbolRelationTermBuilder
        {
            public override EditTerm relationEditTerm => EditKeyTerm.apply(Key.less);
        }
    }

    public class GreaterFunctor : Relator
    {
        GreaterFunctor() : base(new NonCommutativeBinaryRelationViewBuilder(Font.Symbol.symbolGreater), new __TermBuilder())
        { }

        public static readonly GreaterFunctor instance = new GreaterFunctor();

        class __TermBuilder : TBinarySymbolRelationTermBuilder
        {
            public override EditTerm relationEditTerm => EditKeyTerm.apply(Key.greater);
        }
    }

    public class LEFunctor : Relator
    {
        LEFunctor() : base(new NonCommutativeBinaryRelationViewBuilder(Font.Symbol.symbolLessEqual), new __TermBuilder())
        { }

        public static readonly LEFunctor instance = new LEFunctor();

        class __TermBuilder : TBinarySymbolRelationTermBuilder
        {
            public override EditTerm relationEditTerm => EditKeyTerm.apply(Key.lessEqual);
        }
    }

    public class GEFunctor : Relator
    {
        GEFunctor() : base(new NonCommutativeBinaryRelationViewBuilder(Font.Symbol.symbolGreaterEqual), new __TermBuilder())
        { }

        public static readonly GEFunctor instance = new GEFunctor();

        class __TermBuilder : TBinarySymbolRelationTermBuilder
        {
            public override EditTerm relationEditTerm => EditKeyTerm.apply(Key.greaterEqual);
        }
    }

    public class DeriveToFunctor : Relator
    {
        DeriveToFunctor() : base(new NonCommutativeBinaryRelationViewBuilder(Font.Symbol.symbolDeriveTo), new __TermBuilder())
        { }

        public static readonly DeriveToFunctor instance = new DeriveToFunctor();

        class __TermBuilder : TBinarySymbolRelationTermBuilder
        {
            /// <summary>
            /// This relator has a term builder, but reading its relation term asserts in debug
            /// builds and yields null.
            /// </summary>
            public override EditTerm relationEditTerm { get { Assert.DebugFalse(); return null; } }
        }
    }

    public class DeriveFromFunctor : Relator
    {
        /// <summary>
        /// No term builder is passed, so the base receives null; the same holds for
        /// EquivalentToFunctor and ApproximateFunctor.
        /// </summary>
        DeriveFromFunctor() : base(new NonCommutativeBinaryRelationViewBuilder(Font.Symbol.symbolDeriveFrom))
        { }

        public static readonly DeriveFromFunctor instance = new DeriveFromFunctor();
    }

    public class EquivalentToFunctor : Relator
    {
        EquivalentToFunctor() : base(new NonCommutativeBinaryRelationViewBuilder(Font.Symbol.symbolEquivalent))
        { }

        public static readonly EquivalentToFunctor instance = new EquivalentToFunctor();
    }

    public class ApproximateFunctor : Relator
    {
        ApproximateFunctor() : base(new NonCommutativeBinaryRelationViewBuilder(Font.Symbol.symbolApproximate))
        { }

        public static readonly ApproximateFunctor instance = new ApproximateFunctor();
    }

    public class ApproachFunctor : Relator
    {
        ApproachFunctor() : base(new NonCommutativeBinaryRelationViewBuilder(Font.Symbol.symbolApproach), new ____TermBuilder())
        { }

        public static readonly ApproachFunctor instance = new ApproachFunctor();

        class ____TermBuilder : TBinarySymbolRelationTermBuilder
        {
            /// <summary>
            /// The relation is typed with the approach key.
            /// </summary>
            public override EditTerm relationEditTerm => EditKeyTerm.apply(Key.approach);
        }
    }
}
