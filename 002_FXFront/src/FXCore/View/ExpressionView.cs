/*
 * Views for the lines of a derivation. DerivationView records whether its derivation is expanded
 * or shrunk. Expanding or shrinking invalidates the child view models, then the layout, then the
 * display, so the change is laid out and redrawn. LineExpressionView and LineNestedBlockView each
 * show one line of an equivalence derivation, optionally led by a symbol child that adds padding.
 * The nested-block view uses a wrap line composer that treats the child after that symbol as the
 * line container.
 */
using CSExtension;

namespace FXCore
{
    public class DerivationView : View
    {
        public readonly Derivation derivation;

        public DerivationView(Derivation derivation,
                              ViewModel vmodel, 
                              Composer composer = null,
                              LineComposer lineComposer = null) : 
            base(vmodel.viewPane, vmodel, composer, lineComposer)
        {
            this.derivation = derivation;
            // A derivation marked initialShrink starts shrunk; every other derivation starts
            // expanded.
            expanded = !derivation.initialShrink;
        }

        public bool forBrowser { get { return viewModel.viewPane.viewWindow.forBrowser; } }
        public bool forPlayer { get { return viewModel.viewPane.viewWindow.forPlayer; } }

        /// <summary>
        /// Null means not yet computed. The first read fills it, and the setter can override it at
        /// any time.
        /// </summary>
        private bool? __expandable = null;
		public bool expandable
		{
			get
			{
                if (__expandable == null)
                {
                    __expandable = false;
                    if (derivation.expandable)
                    {
                        // A derivation counts as expandable only if the derivation allows it and
                        // the view model has at least three children whose model is an Expression.
                        // Two such children give false. The result is cached, so later child
                        // changes are not seen unless the setter is used.
                        var internalDerivations = viewModel.childList.Filter(c => c.model is Expression);
                        __expandable = internalDerivations.Count >= 3;
                    }
                }
                return __expandable.Value;
			}
            set
            {
                __expandable = value;
            }
		}

		public bool expanded { get; private set; }
		public bool shrinked { get { return !expanded; } }
		public void expand()
		{
			// Nothing happens when the view is not expandable or is already expanded, so repeated
			// calls cause no extra invalidation.
			if (expandable && !expanded)
			{
                expanded = true; 
			    // Child view models are invalidated first, then this layout, so the relayout sees
			    // rebuilt children.
			    viewModel.invalidateChilds(viewModel.childList);
				layoutable.invalidate();
				invalidateDisplay();
			}
		}
		public void shrink()
		{
			if (expandable && expanded)
			{
                expanded = false;
                viewModel.invalidateChilds(viewModel.childList);
				layoutable.invalidate();
                // Shrinking invalidates the whole display tree, whereas expand invalidates only
                // this display.
                invalidateDisplayTree();
			}
		}
    }

    //
    // LineExpressionView
    //
    public class LineExpressionView : View
    {
        public readonly EquivalenceDerivation equivDerivation; 
        public readonly View equivSymbol; 
        public LineExpressionView(EquivalenceDerivation equivDerivation, 
                                  ViewModel vmodel, 
                                  View equivSymbol) : 
				base(vmodel.viewPane, vmodel, Composer.horizontalComposer)
        {
            this.equivDerivation = equivDerivation; 
            this.equivSymbol = equivSymbol; 

            // A null symbol marks the first line of a derivation. Only lines that have a symbol
            // get the extra padding and the symbol as their leading child.
            if (equivSymbol != null)
            {
                measureSpec.padding = Padding.Spec.em(1, 0, 0, 0);
                addChild(equivSymbol); 
            }

            measureSpec.margin = Margin.Spec.em(0, 0.3, 0, 0.3);
        }

        /// <summary>
        /// The first line gets no equivalence symbol. Each later line gets one built from the
        /// derivation's equivType.
        /// </summary>
        public LineExpressionView(EquivalenceDerivation equivDerivation, 
                                  ViewModel vmodel,
                                  bool firstLine) : 
            this(equivDerivation, vmodel, 
                firstLine ? null : EquivalenceDerivation.createEquivSymbol(vmodel, equivDerivation.equivType))
        {}

        public void lockDisplayUpdate()
        {
            // Does nothing until a display has been created for this view.
            if (display != null)
            {
                display.lockUpdate();
            }
        }
    }

    //
    // LineNestedBlockView 
    //
    public class LineNestedBlockView : View
    {
        public readonly EquivalenceDerivation equivDerivation; 
        public readonly View blockSymbol; 
        public LineNestedBlockView(EquivalenceDerivation equivDerivation, ViewModel vmodel, View blockSymbol
            ) :
            base(vmodel.viewPane, vmodel, Composer.firstLineHorzComposer, __lineComposer)
        {
            this.equivDerivation = equivDerivation; 
            this.blockSymbol = blockSymbol;  
            if (blockSymbol != null)
            {
                measureSpec.padding = Padding.Spec.em(1, 0, 0, 0);
                addChild(blockSymbol); 
            }
            measureSpec.margin = Margin.Spec.em(0, 0.4, 0, 0.4);
        }

        public LineNestedBlockView(EquivalenceDerivation equivDerivation, ViewModel vmodel, Model argModel, bool headBlock) :
            base(vmodel.viewPane, vmodel, Composer.firstLineHorzComposer, __lineComposer)
        {
            this.equivDerivation = equivDerivation; 

            // A small muted-blue square marks a block only when it is not the head block and its
            // argument model has no header tag. In every other case blockSymbol is null.
            if (argModel.headerTag == null && headBlock == false)
            {
                var blockSymbol = new SymbolView(vmodel, Font.Symbol.smallSquare); 
                blockSymbol.textColor = StyleSpec.Color.MuteBlueLighter;
                blockSymbol.measureSpec.padding = Padding.Spec.em(0, 0, 0.5, 0);
                measureSpec.padding = Padding.Spec.em(1, 0, 0, 0);
                addChild(blockSymbol); 
                this.blockSymbol = blockSymbol; 
            }
            else 
            {
                this.blockSymbol = null;
            }
            measureSpec.margin = Margin.Spec.em(0, 0.4, 0, 0.4);
        }

         private class __LineComposer : WrapLineComposer
        {
            /// <summary>
            /// Finds the child that holds the wrapped lines. With the symbol present, [symbol]
            /// gives null and [symbol, content] gives the content's layoutable. Without the symbol,
            /// the single child is the container. Any other child shape asserts and returns null.
            /// </summary>
            protected override Layoutable lineContainer(Layoutable target)
            {
                if (target.source is LineNestedBlockView nblockView)
                {
                    if (nblockView.blockSymbol != null)
                    {
                        var blockSymbol = nblockView.blockSymbol; 
                        if (nblockView.childCount == 1 && nblockView.childList[0] == blockSymbol)
                        {
                            return null; 
                        }
                        else if (nblockView.childCount == 2 && nblockView.childList[0] == blockSymbol)
                        {
                            return nblockView.childList[1].layoutable;
                        }
                        else 
                        {
                            Assert.DebugFalse();
                            return null;
                        }
                    }
                    else 
                    {
                        if (nblockView.childCount == 1)
                        {
                            return nblockView.childList[0].layoutable;
                        }
                        else 
                        {
                            Assert.DebugFalse();
                            return null;
                        }
                    }
                }
                else 
                {
                    Assert.DebugFalse();
                    return null;
                }
            }
        }

        static readonly __LineComposer __lineComposer = new __LineComposer(); 
    }
} // namespace FXCore
