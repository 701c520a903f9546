/*
 * Lays out a derivation whose lines are expressions joined by an equivalence symbol, with nested
 * blocks between them. The private view builder creates the frame, which may be wrapped in a
 * header holder. Its getArgContainers method matches the argument view models to the derivation
 * view's children by position, reusing, replacing, adding or removing child views so the two lists
 * line up. In browser mode a shrunk expandable derivation shows only its leading and trailing
 * parts. Outside browser mode, expression lines have their display updates locked. Static helpers
 * find which line of the nearest enclosing derivation a view model lies in, measure a line's
 * rectangle and build the symbol for each equivalence type.
 */
using System;
using System.Collections.Generic;
using CSExtension;

namespace FXCore
{
    public class EquivalenceDerivation : DerivationBlock
    {
        /// <summary>
        /// Chooses which symbol and styling createEquivSymbol produces for a line.
        /// </summary>
        public enum EquivType
        {
            expressionEquiv,
            relationEquiv,
            approachEquiv
        }

        public EquivType equivType { get; set; }

        /// <summary>
        /// Every instance shares the single builder singleton, so view construction goes through
        /// getArgContainers below.
        /// </summary>
        public EquivalenceDerivation(int modelId = 0, EquivType equivType = EquivType.expressionEquiv) : base(modelId, __ViewBuilder.instance) 
        {
            this.equivType = equivType;
        }

        protected override void onBeginDerivation(CharacterRenderer.Context context) 
        {
        }

        /// <summary>
        /// Outside browser mode, locks the display of every expression line once the derivation has
        /// been rendered; in browser mode nothing is locked.
        /// </summary>
        protected override void onEndDerivation(CharacterRenderer.Context context) 
        {
            if (!context.characterWindow.forBrowser)
            {
                EquivalenceDerivationView? view = null;
                // The content pane may return the derivation view directly or a header holder
                // wrapping it, so both shapes are unwrapped here.
                if (context.characterWindow.contentPane.viewFor(this) is View v)
                {
                    if (v is HeaderHolderView hv)
                    {
                        if (hv.content is EquivalenceDerivationView dv)
                            view = dv;
                        else
                            Assert.DebugFalse();
                    }
                    else
                    if (v is EquivalenceDerivationView dv)
                        view = dv;
                    else
                        Assert.DebugFalse();
                }
                Assert.Debug(view != null);
                foreach (var lv in view.childList)
                {
                    if (lv is LineExpressionView ev)
                        ev.display?.lockUpdate();
                }
            }
        }

        /// <summary>
        /// Walks up the parent chain, remembering in preV the child it came from. At the first
        /// ancestor whose model is an EquivalenceDerivation it returns that ancestor and preV's
        /// index. For example, a view model inside a nested block that is child 1 of derivation D
        /// gives (D, 1). If viewModel is itself the derivation there is no preV, so the result is
        /// null.
        /// </summary>
        public static (ViewModel, int)? captureLine(ViewModel viewModel)
        {
            ViewModel? preV = null;
            for (var vm = viewModel; vm != null; vm = vm.parentViewModel)
            {
                // Only the nearest enclosing derivation counts; outer derivations are never
                // reached, because this branch always returns.
                if (vm.model is EquivalenceDerivation)
                {
                    if (preV != null)
                    {
                        var index = vm.childList.IndexOf(preV);
                        if (index >= 0)
                            return (vm, index);
                        else
                            Assert.DebugFalse();
                    }
                    return null;
                }
                preV = vm;
            }
            return null;
        }

        /// <summary>
        /// Builds the line's rectangle from its view's absolute position and layout size. The
        /// result is null when the child has no view yet, or when either the position or the size
        /// is missing.
        /// </summary>
        public static Rect? lineBound(ViewModel equivViewModel, int line)
        {
            // Asserts in debug builds if the model is not an equivalence derivation or the line
            // index is past the last child.
            if (equivViewModel.model is EquivalenceDerivation &&
                line < equivViewModel.childCount)
            {
                if (equivViewModel.childList[line].view is View v)
                {
                    if (v.absolutePosition is Position position &&
                        v.layoutable.getSize() is Size size)
                        return new Rect(position, size);
                    else
                        return null;
                }
                else
                    return null;
            }
            else
                Assert.DebugFalse();
            return null;
        }

        /// <summary>
        /// Plain equality gets a 0.3 em padding value and the default color. The relation and
        /// approach symbols get 0.5 em in the same slot and a light gray color. An unknown type
        /// yields null.
        /// </summary>
        public static View? createEquivSymbol(ViewModel viewModel, EquivType etype)
        {
            SymbolView? sv = null;
            switch (etype)
            {
                case EquivType.expressionEquiv:
                    sv = new SymbolView(viewModel, Font.Symbol.symbolEqual);
                    sv.measureSpec.padding = Padding.Spec.em(0.0, 0.0, 0.3, 0.0);
                    break;
                case EquivType.relationEquiv:
                    sv = new SymbolView(viewModel, Font.Symbol.symbolEquivDeriveTo);
                    sv.measureSpec.padding = Padding.Spec.em(0.0, 0.0, 0.5, 0.0);
                    sv.textColor = StyleSpec.Color.LightGray2;
                    break;
                case EquivType.approachEquiv:
                    sv = new SymbolView(viewModel, Font.Symbol.symbolApproach);
                    sv.measureSpec.padding = Padding.Spec.em(0.0, 0.0, 0.5, 0.0);
                    sv.textColor = StyleSpec.Color.LightGray2;
                    break;
                default:
                    Assert.DebugFalse();
                    break;
            }
            return sv;
        }

        private class __ViewBuilder : HeaderViewBuilder
        {
            /// <summary>
            /// A single shared builder; it holds no per-derivation state, since everything is read
            /// from the view model passed in.
            /// </summary>
            public static readonly __ViewBuilder instance = new __ViewBuilder();

            /// <summary>
            /// The margin is set on the outer frame, header holder or not. The content view is
            /// marked non-expandable.
            /// </summary>
            public override View? createViewFrame(ViewModel viewModel, List<ViewModel> args)
            {
                var view = base.createViewFrame(viewModel, args);
                view.measureSpec.margin = Margin.Spec.em(0.0, 0.4, 0.0, 0.4);
                if (view is HeaderHolderView hv)
                {
                    if (hv.content is EquivalenceDerivationView dv)
                        dv.expandable = false;
                    else
                        Assert.DebugFalse();
                }
                else
                    Assert.Debug(view is EquivalenceDerivationView);
                return view;
            }

            /// <summary>
            /// Supplies the inner EquivalenceDerivationView that the header builder places in its
            /// frame.
            /// </summary>
            protected override View? createContentView(ViewModel viewModel, List<ViewModel> args)
            {
                if (viewModel.model is EquivalenceDerivation derivation)
                    return new EquivalenceDerivationView(derivation, viewModel);
                else
                    Assert.DebugFalse();
                return null;
            }

            /// <summary>
            /// Returns one entry per displayed argument: the line container, the symbol view beside
            /// it, and the single view model it holds.
            /// </summary>
            public override List<(View, View, List<ViewModel>)>? getArgContainers(ViewModel viewModel, List<ViewModel> _args)
            {
                if (viewModel.model is EquivalenceDerivation derivation)
                {
                    EquivalenceDerivationView? derivationView = null;
                    if (viewModel.view is HeaderHolderView hv)
                    {
                        if (hv.content is EquivalenceDerivationView dv)
                            derivationView = dv;
                        else
                        { Assert.DebugFalse(); return null; }
                    }
                    else
                        derivationView = viewModel.view as EquivalenceDerivationView;
                    Assert.Debug(derivationView != null);
                    var result = new List<(View, View, List<ViewModel>)>();
                    var isFirst = true;
                    // Returns the prefix up to and including the first Expression, or the whole
                    // list if there is none. For example, [B1, E1, B2, E2] gives [B1, E1].
                    List<ViewModel> __scanUptoExpression(List<ViewModel> vms)
                    {
                        if (vms.Count >= 1)
                        {
                            var v = vms[0];
                            if (v.model is Expression)
                                return new List<ViewModel> { v };
                            else
                                return Util.Cons(v, __scanUptoExpression(vms.Tail()));
                        }
                        else
                            return new List<ViewModel>();
                    }
                    var isBrowserMode = viewModel.viewWindow.forBrowser;
                    List<ViewModel> args;
                    // When shrunk in browser mode, keeps the part up to the first expression and,
                    // from what remains, the part back to the last expression. For example, [E1,
                    // B1, E2, B2, E3] keeps E1 and E3, so the middle is hidden.
                    if (isBrowserMode && 
                        derivation.expandable && 
                        derivationView.expandable && 
                        derivationView.shrinked)
                    {
                        var args0 = __scanUptoExpression(_args);
                        var args1 = __scanUptoExpression(_args.Drop(args0.Count).Reversed());
                        args = args0.Merge(args1.Reversed());
                    }
                    else
                        args = new List<ViewModel>(_args);
                    // Arguments left out by shrinking are marked inactive rather than removed.
                    foreach (var vm in _args)
                        vm.active = args.Contains(vm);
                    // ZipAll pads the shorter list with nulls. Extra arguments get new children,
                    // and a null view model means a surplus child to remove.
                    foreach (var (vm, v) in args.ZipAll(derivationView.childList, null, null))
                    {
                        if (vm is ViewModel t)
                        {
                            if (t.model is Expression e)
                            {
                                LineExpressionView? ev = null;
                                if (v != null)
                                {
                                    if (v is LineExpressionView ev2)
                                        ev = ev2;
                                    else
                                    {
                                        // Replace it with a new view.
                                        ev = new LineExpressionView(derivation, viewModel, firstLine: isFirst);
                                        derivationView.addChildAfter(ev, v);
                                        derivationView.removeChild(v);
                                    }
                                }
                                else
                                {
                                    ev = new LineExpressionView(derivation, viewModel, firstLine: isFirst);
                                    derivationView.addChild(ev);
                                }
                                Assert.Debug(ev != null);
                                // Only the first expression line is built with firstLine set;
                                // later replacements use false.
                                isFirst = false;
                                // Outside browser mode, every expression line except the last has
                                // its display updates locked.
                                if (!isBrowserMode &&
                                    t != args.Last())
                                    ev.lockDisplayUpdate();
                                // The equality symbol of the expression line serves as its anchor
                                // in the result.
                                result.Add((ev, ev.equivSymbol, new List<ViewModel> { t }));
                            }
                            else
                            {
                                var vw = viewModel.viewWindow;
                                // In browser mode, a nested derivation whose own view is
                                // expandable gets an expandable block with a vertical bar instead
                                // of a plain nested line.
                                if (t.view is DerivationView tv && vw.forBrowser && tv.expandable)
                                {
                                    ExpandableBlockView? bv = null;
                                    if (v == null)
                                    {
                                        bv = new ExpandableBlockView(derivation, viewModel);
                                        derivationView.addChild(bv);
                                    }
                                    else
                                    if (v is ExpandableBlockView bv2)
                                        bv = bv2;
                                    else
                                    {
                                        // Replace it with a new view.
                                        bv = new ExpandableBlockView(derivation, viewModel);
                                        derivationView.addChildAfter(bv, v);
                                        derivationView.removeChild(v);
                                    }
                                    Assert.Debug(bv != null);
                                    result.Add((bv, bv.vertBar, new List<ViewModel> { t }));
                                }
                                else
                                {
                                    LineNestedBlockView? nv = null;
                                    if (v != null)
                                    {
                                        if (v is LineNestedBlockView nv2)
                                            nv = nv2;
                                        else
                                        {
                                            // Replace it with a new view.
                                            nv = new LineNestedBlockView(derivation, viewModel, t.model, t == args.Head());
                                            derivationView.addChildAfter(nv, v);
                                            derivationView.removeChild(v);
                                        }
                                    }
                                    else
                                    {
                                        nv = new LineNestedBlockView(derivation, viewModel, t.model, t == args.Head());
                                        derivationView.addChild(nv);
                                    }
                                    Assert.Debug(nv != null);
                                    // The nested line's block symbol is paired with it as the
                                    // anchor.
                                    result.Add((nv, nv.blockSymbol, new List<ViewModel> { t }));
                                }
                            }
                        }
                        else
                        {
                            // The derivation view has more children than there are arguments, so
                            // the leftover child is removed.
                            Assert.Debug(v != null);
                            derivationView.removeChild(v);
                        }
                    }
                    return result;
                }
                else
                    Assert.DebugFalse();
                return null;
            }
        }
    }
}
