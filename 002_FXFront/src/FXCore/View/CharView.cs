/*
 * Builds leaf views for single characters, font symbols and digits, plus NumberView, which lays
 * out a signed, optionally fractional number as minus, digit and dot children. Each leaf view
 * passes a shared static composer and drawable to the View base. Those stateless objects cast the
 * layout or display target back to the owning view type and read its stored text. For any other
 * target type they assert and return an empty string. Margin, padding and font style are written
 * into measureSpec after the base constructor, so they override the defaults. NumberView.make
 * sends -1 with no fraction to MinusOneView, which shows or hides its digit 1 depending on which
 * functor its view model sits under.
 */
using System;
using System.Collections.Generic;
using CSExtension;

namespace FXCore
{
    public class CharView : View
    {
        public readonly Char character;
        public readonly string composerText;
        public readonly string drawableText;

        /// <summary>
        /// A null margin or padding keeps the value the base view set up. The font style is
        /// replaced on every call: italic picks the italic type style, and the typeface defaults to
        /// expressionSerif.
        /// </summary>
        public CharView(ViewModel vmodel, Char c, 
                        Margin.Spec? margin = null, 
			                  Padding.Spec? padding = null,
                        bool italic = false,
                        Font.TypeFace typeFace = Font.TypeFace.expressionSerif) : 
			base (vmodel.viewPane, vmodel, __textComposer, null, __textDrawable, null) 
        {
            this.character = c;
            // Layout and drawing both use the character's one-character string, so the measured
            // text and the painted text can never differ.
            this.composerText = c.ToString();
            this.drawableText = c.ToString();
            if (margin.HasValue)
            {
                measureSpec.margin = margin.Value;
            }
            if (padding.HasValue)
            {
                measureSpec.padding = padding.Value;
            }
            measureSpec.fontStyle = new Font.Style(typeFace, italic ? Font.TypeStyle.italic : Font.TypeStyle.normal);
        }

        /// <summary>
        /// One stateless instance is shared by every CharView. It reaches the view through
        /// target.source, so the layoutable must have been created with the CharView as its source.
        /// </summary>
        private class __TextComposer : TextViewComposer
        {
            override public string composerText(Layoutable target)
            {
                if (target.source is CharView)
                    return (target.source as CharView).composerText;
                Assert.DebugFalse();
                return "";
            }
        }

        /// <summary>
        /// These statics are passed to the base constructor. Static field initializers run before
        /// the first instance is built, so the base never receives null.
        /// </summary>
        static readonly Composer __textComposer = new __TextComposer(); 
        static readonly Displayer __textDrawable = new __TextDrawable();

        private class __TextDrawable : TextDrawable
        {
            /// <summary>
            /// Unlike the composer, the display target here is the view itself rather than a
            /// layoutable's source.
            /// </summary>
            public override string drawableText(Displayable target)
            {
                if (target is CharView)
                    return (target as CharView).drawableText;
                Assert.DebugFalse();
                return "";
            }
        }
    }

    //
    // SymbolView
    //
    public class SymbolView : View
    {
        public readonly Font.Symbol symbol;

        public readonly string composerText;

        /// <summary>
        /// The private path sets the symbol text and the textSymbol typeface but applies no default
        /// margin. makePrefix and makePostfix build their symbols this way, so those symbols keep
        /// the base spacing.
        /// </summary>
        private SymbolView(ViewModel viewModel, Font.Symbol symbol) : 
			base (viewModel.viewPane, viewModel, __textComposer, null, __textDrawable, null) 
        {
            this.symbol = symbol;
            composerText = Font.ToString(symbol);

            layoutable.measureSpec.fontStyle = new Font.Style(Font.TypeFace.textSymbol);
        }

        /// <summary>
        /// Runs the private constructor first and then picks a default horizontal margin from the
        /// symbol's class when the caller gives none.
        /// </summary>
        public SymbolView(ViewModel vmodel, Font.Symbol symbol, 
                      Margin.Spec? margin = null,
                      Padding.Spec? padding = null) : 
			this(vmodel, symbol) 
        {
            Assert.Debug(symbol != Font.Symbol.symbolNone);

            var locMargin = margin; 
            if (locMargin == null)
            {
                // The checks run in order and the first match wins. A symbol that is both an
                // operator and a relator gets 0.15, not 0.3. The comma gets an asymmetric margin.
                // Any symbol matching no case leaves the margin unset.
                if (Font.isOperatorSymbol(symbol))
                {
                    locMargin = ExpressionView.EMargin.leftRight(0.15);
                }
                else if (symbol == Font.Symbol.symbolComma)
                {
                    locMargin = ExpressionView.EMargin.leftRight(0.07, 0.3);
                }
                else if (Font.isRelatorSymbol(symbol))
                {
                    locMargin = ExpressionView.EMargin.leftRight(0.3);
                }
                else if (symbol == Font.Symbol.symbolApproach)
                {
                    locMargin = ExpressionView.EMargin.leftRight(0.15);
                }
            }

            if (locMargin.HasValue) 
            {
                measureSpec.margin = locMargin.Value; 
            }
            if (padding.HasValue) 
            { 
                measureSpec.padding = padding.Value; 
            }
        }

        public string drawableText { get { return composerText; } }

        /// <summary>
        /// Wraps the prefix and the content into one horizontal unit box, with the prefix placed
        /// first.
        /// </summary>
        public static View makePrefix(View content, View prefix)
        {
            return HorzBoxView.unitBox(content.viewPane, new View[] { prefix, content }); 
        }

        /// <summary>
        /// Returns the box and the symbol view together so the caller keeps a handle to the symbol
        /// inside the box. The content must already have a view model, because the symbol is built
        /// from it.
        /// </summary>
        public static (View, View) makePrefix(View content, Font.Symbol symbol)
        {
            Assert.Debug(content.viewModel != null) ;
		    var symbolView = new SymbolView(content.viewModel, symbol); 
            return (makePrefix(content, symbolView), symbolView);
        }

        /// <summary>
        /// Same as makePrefix, but the content comes first and the postfix follows.
        /// </summary>
        public static View makePostfix(View content, View postfix)
        {
            return HorzBoxView.unitBox(content.viewPane, new View[] { content, postfix }); 
        }

        public static (View, View) makePostfix(View content, Font.Symbol symbol)
        {
            Assert.Debug(content.viewModel != null) ;
            var symbolView = new SymbolView(content.viewModel, symbol); 
            return (makePostfix(content, symbolView), symbolView);
        }

        private class __TextComposer : TextViewComposer
        {
            override public string composerText(Layoutable target)
            {
                if (target.source is SymbolView)
                    return (target.source as SymbolView).composerText;
                Assert.DebugFalse();
                return "";
            }
        }

        static readonly Composer __textComposer = new __TextComposer(); 
        static readonly Displayer __textDrawable = new __TextDrawable();

        private class __TextDrawable : TextDrawable
        {
            public override string drawableText(Displayable target)
            {
                if (target is SymbolView)
                    return (target as SymbolView).drawableText;
                Assert.DebugFalse();
                return "";
            }
        }
    }

    //
    // NumberView 
    //
    // we should assure that there is not number expression such as 5.0, 5.10 and so on,
    // Intead, we should insure that 5.0 is represented by Number(5,0), 5.1 is represented by Number(5, 1), 5.10 is represented by Number(5, 2); 
    //
    public class NumberView : View
    {
        public readonly long number;
        public readonly int fractionPart; 
        public NumberView(ViewModel viewModel, long number, int fractionPart) :
			base (viewModel.viewPane, viewModel, Composer.horizontalComposer) 
        {
            this.number = number;
            this.fractionPart = fractionPart; 
            // The -1 with no fraction case adds no children here. MinusOneView's constructor runs
            // after this base constructor and adds its own minus and optional digit, so building
            // them here would add them twice.
            if (number != -1 || fractionPart != 0)
            {
                List<View> children = new List<View>();
                if (number < 0)
                {
                    children.Add(OperatorView.minus(viewModel));
                }
            
                // Digits are built from the absolute value because the sign is added above as a
                // separate minus view.
                var digitViews = Number.digitFractionsForNumber(Math.Abs(number), fractionPart).Map(d => new DigitView(viewModel, d));

                // The digits are split fractionPart from the right. For example, digits [5, 1, 0]
                // with fractionPart 2 give 5, dot, 1, 0. DropRight(2) keeps [5], and Drop(3 - 2)
                // keeps [1, 0].
                if (fractionPart > 0)
                {
                    // At least one integer digit must remain before the dot.
                    Assert.Debug(digitViews.Count > fractionPart);

                    children.AddRange(digitViews.DropRight(fractionPart));
                    children.Add(OperatorView.dot(viewModel));
                    children.AddRange(digitViews.Drop(digitViews.Count - fractionPart));
                }
                else
                {
                    children.AddRange(digitViews);
                } 
            
                addChilds(children);
            }
        }

        /// <summary>
        /// The only place that chooses MinusOneView. Constructing NumberView directly with -1 and 0
        /// yields a view with no children.
        /// </summary>
        public static NumberView make(ViewModel vmodel, long nl, int f)
        {
            if (nl == -1 && f == 0)
            {
                return new MinusOneView(vmodel); 
            }
            else 
            {
                return new NumberView(vmodel, nl, f); 
            }
        }
    }

    //
    // MinusOneView
    //
    public class MinusOneView : NumberView
    {
        /// <summary>
        /// The base constructor added nothing for -1 and 0, so the minus always becomes child 0 and
        /// the optional digit becomes child 1.
        /// </summary>
        public MinusOneView(ViewModel viewModel) : 
                base (viewModel, -1, 0)
        {
            addChild(OperatorView.minus(viewModel)); 
            
            if (needDigitOneVisible(viewModel))
            {
                addChild(new DigitView(viewModel, 1));
            }
        }

        /// <summary>
        /// Brings the children in line with the current needDigitOneVisible answer. The only
        /// expected shapes are [minus] and [minus, DigitView 1]: the digit is added when it is
        /// missing and removed when it is no longer needed. Any other shape asserts and is left
        /// unchanged.
        /// </summary>
        public override void updateView(ViewModel vmodel)
        {
            Assert.Debug(vmodel == viewModel);
            if (needDigitOneVisible(vmodel))
            {
                if (childCount == 1)
                {
                    addChild(new DigitView(vmodel, 1));
                }
                else if (!(childCount == 2 && childList[1] is DigitView))
                {
                    Assert.DebugFalse();
                }
            }
            else 
            {
                if (childCount == 1) { }
                else if (childCount == 2 && childList[1] is DigitView) 
                {
                    var dview = childList[1] as DigitView;
                    Assert.Debug(dview.digit == 1);
                    removeChild(dview);
                }
                else Assert.DebugFalse();
            }
        }

        /// <summary>
        /// Decides whether -1 is drawn as "-1" or as a bare "-". The parent's functors are checked
        /// in the order product, function scale, matrix product, matrix scale, and the first one
        /// that has this view model as its head decides.
        /// </summary>
        public static bool needDigitOneVisible(ViewModel vmodel)
        {
            if (vmodel.parentViewModel is ViewModel parent)
            {
                var productFunctorArgs = Functor.ProductOf(parent);
                // As the head of a product, the 1 stays only when the second factor is a negative
                // number. For example, -1 times -3 keeps "-1", so two minus signs do not touch. -1
                // times x returns false, and only "-" is drawn.
                if (productFunctorArgs != null && productFunctorArgs.Count >= 2)
                {
                    var (head, second) = (productFunctorArgs[0], productFunctorArgs[1]);
                    if (head == vmodel)
                    {
                        return second.model is NumberExpression && (second.model as NumberExpression).isNegative;
                    }
                }

                var functionScaleArgs = Functor.FunctionScaleOf(parent);
                // As the head of a function scale, the 1 is always hidden.
                if (functionScaleArgs != null && functionScaleArgs.Count >= 1 && functionScaleArgs[0] == vmodel)
                {
                    return false; 
                }

                var scalarMultiplyArgs = MatrixFunctor.of(MatrixProductFunctor.instance, parent);
                // As the head of a matrix product, the same rule as the scalar product applies:
                // the 1 is shown only before a negative number.
                if (scalarMultiplyArgs != null && scalarMultiplyArgs.Count >= 2 && scalarMultiplyArgs[0] == vmodel)
                {
                    var (ma, mb) = (scalarMultiplyArgs[0], scalarMultiplyArgs[1]);
                    return mb.model is NumberExpression && (mb.model as NumberExpression).isNegative;
                }

                var matrixScaleArgs = MatrixFunctor.of(MatrixScaleFunctor.instance, parent);
                if (matrixScaleArgs != null && matrixScaleArgs.Count >= 1 && matrixScaleArgs[0] == vmodel)
                {
                    return false;
                }

                // Any other parent, and the case with no parent at all below, keeps the full "-1".
                return true;
            }
            else 
            {
                return true;
            }
        }
    }

    //
    // DigitView
    //
    public class DigitView : View
    {
        public readonly int digit;

        public readonly string digitString;

        public string composerText { get { return digitString; } }
        public string drawableText { get { return composerText; } }

        /// <summary>
        /// The string is stored apart from the digit so a caller can supply its own text. Only the
        /// two-argument constructor derives it from the digit and checks the 0–9 range.
        /// </summary>
        public DigitView(ViewModel vmodel, int digit, string digitString) : 
			base (vmodel.viewPane, vmodel, __textComposer, null, __textDrawable, null) 
        {
            this.digit = digit;
            this.digitString = digitString;
            // Digits always use the normal expressionSerif style, whatever the surrounding text's
            // style.
            measureSpec.fontStyle = new Font.Style(Font.TypeFace.expressionSerif, Font.TypeStyle.normal); 
        }

        public DigitView(ViewModel vmodel, int d) : 
			this(vmodel, d, d.ToString())
        {
            Assert.Debug(0 <= d && d <= 9);
        }

        private class __TextComposer : TextViewComposer
        {
            override public string composerText(Layoutable target)
            {
                if (target.source is DigitView)
                    return (target.source as DigitView).composerText;
                Assert.DebugFalse();
                return "";
            }
        }

        static readonly Composer __textComposer = new __TextComposer(); 
        static readonly Displayer __textDrawable = new __TextDrawable();

        private class __TextDrawable : TextDrawable
        {
            public override string drawableText(Displayable target)
            {
                if (target is DigitView)
                    return (target as DigitView).drawableText;
                Assert.DebugFalse();
                return "";
            }
        }
    }
}
