/*
 * Leaf model that shows a single font symbol through a SymbolView; code must be set before a view
 * is created.
 */
namespace FXCore
{
    public class StaticSymbol : LeafModel
    {
        public Font.Symbol? code;

        public StaticSymbol(int modelId = 0) : base(modelId)
        {
        }

        public override View createView(ViewModel viewModel)
        {
            Assert.Debug(code.HasValue);
            return new SymbolView(viewModel, code.Value);
        }

        public override bool sameNode(Model other)
        {
            if (other is StaticSymbol os)
            {
                var mine = this.code;
                var theirs = os.code;
                // The lifted comparison treats two unset codes as equal. Two unset codes therefore
                // match, while an unset code and a set one do not.
                if (mine != theirs) return false;
                return mine.HasValue == theirs.HasValue;
            }
            else
            {
                return false;
            }
        }

    }
}
