using CSToolkit;



namespace FXCore {
	public struct OperatorView {
		public static SymbolView plus(ViewModel vmodel) {
			return new SymbolView(vmodel, Font.Symbol.symbolPlus);
		}

		public static SymbolView minus(ViewModel vmodel) {
			return new SymbolView(vmodel, Font.Symbol.symbolMinus);
		}

		public static SymbolView multiply(ViewModel vmodel) {
			return new SymbolView(vmodel, Font.Symbol.symbolMultiply);
		}

		public static SymbolView divide(ViewModel vmodel) {
			return new SymbolView(vmodel, Font.Symbol.symbolDivide);
		}

		public static SymbolView cdot(ViewModel vmodel) {
			return new SymbolView(vmodel, Font.Symbol.symbolCdot);
		}

		public static SymbolView dot(ViewModel vmodel) {
			return new SymbolView(vmodel, Font.Symbol.symbolDot);
		}
	}

}
