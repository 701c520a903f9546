


/*
 * OperatorView creates SymbolViews for the arithmetic operator symbols, one factory per symbol.
 * Operator.Mark names the problem commands, each member taking the value of one DocTag
 * problem-type constant.
 */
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

	public struct Operator {
		/** The problem commands: the DocTag problem types. */
		public enum Mark {
			/// <summary>
			/// Because the values are the DocTag constants themselves, a cast between Mark and
			/// those values needs no lookup table.
			/// </summary>
			simplifyCommand = DocTag.__docProblemTypeSimplify,
			expandCommand = DocTag.__docProblemTypeSimplifyExpand,
			divideCommand = DocTag.__docProblemTypeSimplifyDivide,
			limitCommand = DocTag.__docProblemTypeSimplifyLimit,
			differentiateCommand = DocTag.__docProblemTypeSimplifyDifferentiate,
			integrateCommand = DocTag.__docProblemTypeSimplifyIntegrate,
			computeCommand = DocTag.__docProblemTypeCompute,
			evaluateCommand = DocTag.__docProblemTypeEvaluate,
			factorizeCommand = DocTag.__docProblemTypeFactorize,
			equationCommand = DocTag.__docProblemTypeEquation,
			inequalityCommand = DocTag.__docProblemTypeInequality,
			multiEquationCommand = DocTag.__docProblemTypeMultiEquation,
			graphCommand = DocTag.__docProblemTypeGraph,
			generalSolveCommand = DocTag.__docProblemTypeGeneralSolve
		}
	}

}
