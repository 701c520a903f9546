/*
 * Static helpers for building and inspecting expression views. hrunHead and hrunTail walk down
 * nested horizontal boxes to the first or last view that is not itself a horizontal box, and
 * startWithSymbol and startWithDigit test that leading view. The factory methods build boxes,
 * function names, variables and symbols with default em-based margins, while EPadding and EMargin
 * turn em amounts into padding and margin specs. Skip and Thickness hold named constant amounts.
 */
namespace FXCore {

public struct ExpressionView {

	public static bool startWithSymbol(View v, Font.Symbol symbol) {
		var head = hrunHead(v) as SymbolView;
		// False when the leading view is missing or is not a SymbolView.
		return head != null && symbol == head.symbol;
	}

	public static bool startWithDigit(View v) {
		var head = hrunHead(v);
		if (head != null) {
			if (head is DigitView) {
				return true;
			}
			// A power counts as starting with a digit when its base does, so 2^x starts with a
			// digit.
			if (head is PowerView pv) {
				var b = pv.base_;
				if (b != null) {
					return hrunHead(b) is DigitView;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Recurses through headChild only while the composer is horizontal: for a box holding a box of
	/// (3, x) followed by +, the result is the digit 3; an empty horizontal box gives null.
	/// </summary>
	public static View hrunHead(View v) {
		if (v.composer is HorizontalComposer) {
			if (v.headChild != null) {
				return hrunHead(v.headChild);
			}  else {
				return null;
			}
		} else {
			return v;
		}
	}

	/// <summary>
	/// Mirror of hrunHead using lastChild, returning null for an empty horizontal box at the end.
	/// </summary>
	public static View hrunTail(View v) {
		if (v.composer is HorizontalComposer) {
			if (v.lastChild != null) {
				return hrunTail(v.lastChild);
			} else {
				return null;
			}
		} else {
			return v;
		}
	}

	public static View number(ViewModel vmodel, long n, int f = 0) {
		return NumberView.make(vmodel, n, f);
	}

	public static View horzBox(ViewModel viewModel, params View[] cviews) {
		var v =  new View(viewModel.viewPane, viewModel, Composer.horizontalComposer);
		v.addChild(cviews);
		return v;
	}

	public static View horzBoxRun(ViewModel viewModel, params View[] cviews) {
		// Unlike horzBox this box gets no view model and is given the line-break line composer.
		var v = new View(viewModel.viewPane, null, Composer.horizontalComposer, LineComposer.lineBreakComposer);
		v.addChild(cviews);
		return v;
	}

	public static View vertBox(ViewModel viewModel, params View[] cviews) {
		var v = new View(viewModel.viewPane, viewModel, Composer.verticalComposer);
		v.addChild(cviews);
		return v;
	}

	public static View functionName(ViewModel vmodel, string fname,
									Margin.Spec? margin = null, Padding.Spec? padding = null, 
		                            bool trimBaseline = false) {
		var view = new TextView(vmodel, fname, trimBaseline);
		if (margin != null) {
			view.measureSpec.margin = margin;
		} else {
			// Without an explicit margin, function names get 0.15 em on the left and right;
			// padding is left unset unless one is passed.
			view.measureSpec.margin = EMargin.leftRight(0.15, 0.15);
		}
		if (padding != null) {
			view.measureSpec.padding = padding;
		}
		return view;
	}

	public static View textVar(ViewModel vmodel, string text, Margin.Spec? margin = null) {
		var view = new TextView(vmodel, text) {
			measureSpec = { margin = margin != null ? margin : EMargin.leftRight(0.03) }
		};
		return view;
	}

	public static View charVar(ViewModel vmodel, char c, Margin.Spec? margin = null) {
		switch (c) {
			// The letter f is drawn as its symbol rather than as an italic serif character.
			case 'f':
				return symbolVar(vmodel, Font.Symbol.symbolF);
			default: {
				return new CharView(vmodel, c, margin != null ? margin : EMargin.leftRight(0.03), italic: true,
									typeFace: Font.TypeFace.expressionSerif);
			}
		}
	}

	public static View symbolVar(ViewModel vmodel, Font.Symbol s, Margin.Spec? margin = null, bool italic = true) {
		if (s != Font.Symbol.symbolNone) {
			var v =  new SymbolView(vmodel, s, margin: margin != null ? margin : EMargin.leftRight(0.03));
			// Every symbol but infinity, prime and double prime is set in italics.
			if (s != Font.Symbol.symbolInfinity && s != Font.Symbol.symbolPrime && s != Font.Symbol.symbolDoublePrime) {
				v.measureSpec.fontStyle = Font.Style.italic();
			}
			return v;
		} else {
			// symbolNone has no glyph, so it trips the debug assertion and yields an empty view.
			Assert.DebugFalse();
			return new View(vmodel.viewPane, null, null);
		}
		
	}


	public struct EPadding {
		public static Padding.Spec apply(double d) {
			return new Padding.Spec(new Measure.Unit.Em(d), new Measure.Unit.Em(d), new Measure.Unit.Em(d),
			                        new Measure.Unit.Em(d));
		}
		/// <summary>
		/// Two values give left/right and top/bottom: apply(1, 2) sets left 1, top 2, right 1,
		/// bottom 2 em.
		/// </summary>
		public static Padding.Spec apply(double l, double t) {
			return new Padding.Spec(new Measure.Unit.Em(l), new Measure.Unit.Em(t), new Measure.Unit.Em(l),
			                        new Measure.Unit.Em(t));
		}
		public static Padding.Spec apply(double l, double t, double r, double b) {
			return new Padding.Spec(new Measure.Unit.Em(l), new Measure.Unit.Em(t), new Measure.Unit.Em(r),
			                        new Measure.Unit.Em(b));
		}
		public static Padding.Spec left(double d) {
			return new Padding.Spec(left: new Measure.Unit.Em(d));
		}
		public static Padding.Spec top(double d) {
			return new Padding.Spec(top: new Measure.Unit.Em(d));
		}
		public static Padding.Spec right(double d) {
			return new Padding.Spec(right: new Measure.Unit.Em(d));
		}
		public static Padding.Spec bottom(double d) {
			return new Padding.Spec(bottom: new Measure.Unit.Em(d));
		}

	}

	public struct EMargin {
		public static Margin.Spec apply(double d) {
			return new Margin.Spec(new Measure.Unit.Em(d), new Measure.Unit.Em(d), new Measure.Unit.Em(d),
			                       new Measure.Unit.Em(d));
		}

		public static Margin.Spec apply(double lr, double tb) {
			return new Margin.Spec(new Measure.Unit.Em(lr), new Measure.Unit.Em(tb), new Measure.Unit.Em(lr),
			                       new Measure.Unit.Em(tb));
		}

		public static Margin.Spec apply(double l, double t, double r, double b) {
			return new Margin.Spec(new Measure.Unit.Em(l), new Measure.Unit.Em(t), new Measure.Unit.Em(r),
			                       new Measure.Unit.Em(b));
		}

		public static Margin.Spec leftRight(double lr) {
			return leftRight(lr, lr);
		}
		/// <summary>
		/// Only left and right are set; top and bottom use the spec's defaults.
		/// </summary>
		public static Margin.Spec leftRight(double l, double r) {
			return new Margin.Spec(new Measure.Unit.Em(l), right: new Measure.Unit.Em(r));
		}

		public static Margin.Spec leftRightOperator => EMargin.leftRight(0.15);

		public static Margin.Spec left(double d) {
			// The single positional argument is the left side.
			return new Margin.Spec(new Measure.Unit.Em(d));
		}
		public static Margin.Spec top(double d) {
			return new Margin.Spec(top: new Measure.Unit.Em(d));
		}
		public static Margin.Spec right(double d) {
			return new Margin.Spec(right: new Measure.Unit.Em(d));
		}
		public static Margin.Spec bottom(double d) {
			return new Margin.Spec(bottom: new Measure.Unit.Em(d));
		}
	}

	public struct Skip {
		public const double veryVerrySmall = 0.04;
		public const double verySmall = 0.07;
		public const double small = 0.1;
		public const double normal = 0.2;
		public const double large = 0.35;
		public const double veryLarge = 0.5;
		public const double veryVeryLarge = 1;

		public const double variable = 0.03;
		public const double number = 0.1;
		public const double text = 0.6;


		public const double funtionNameHead = 0.15;
		public const double funtionNameTail = 0.15;
		public const double bigFuntionExpression = 0.3;
		public const double bigFuntionExpressionTail = 0.3;

		public const double symbol = 0.15;
		public const double operator_ = 0.15;
		public const double relator = 0.3;
	}

	public struct Thickness {
		public const double thin = 0.03;
		public const double normal = 0.05;
		public const double thick = 0.08;
	}

}

}
