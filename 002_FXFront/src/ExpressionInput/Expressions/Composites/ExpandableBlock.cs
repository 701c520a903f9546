/*
 * Draws a derivation beside a round toggle button and a thin vertical bar that runs down its left
 * side, and lays the three out together. The constructor adds the button and the bar as children,
 * while the derivation child is looked up by type and may be absent. The block's composer sizes
 * itself from the button and derivation, asks the bar to size itself, then places the derivation
 * to the right of the button and hangs the bar below the button. Clicking the button expands or
 * shrinks the derivation, then invalidates the button's drawable, the bar's layout and the
 * button's layout so they re-measure and repaint for the new state.
 */
using System;
using System.Collections.Generic;

using CSExtension;

namespace FXCore {

	public class ExpandableBlockView: View {
		public readonly EquivalenceDerivation equivDerivation;

		public ExpandableBlockView(EquivalenceDerivation equivDerivation, ViewModel vmodel)
			: base(vmodel.viewPane, vmodel, composer, lineComposer) {
			this.equivDerivation = equivDerivation;
			{
				var v = new ExpandButton(this, vmodel);
				addChild(v);
			}
			{
				var v = new VertBar(this, vmodel);
				addChild(v);
			}
			measureSpec.padding = Padding.Spec.em(1.15, 0, 0, 0);
			measureSpec.margin = Margin.Spec.em(0, 0.4, 0, 0.4);
		}

		/// <summary>
		/// Hands the layout the derivation, button and bar layoutables, dropping any child not
		/// present.
		/// </summary>
		public override List<Layoutable> getAutoPositionMeasureParts() {
			var l = new List<View> {
				derivation,
				expandButton,
				vertBar
			}.Filter(v => v != null);
			return l.Map(v => v.layoutable);
		}

		/// <summary>
		/// Each child accessor scans the child list by type on every call and returns null when no
		/// such child exists.
		/// </summary>
		public ExpandButton expandButton {
			get { return childList.Find(v => v is ExpandButton) as ExpandButton; }
		}
		public VertBar vertBar {
			get { return childList.Find(v => v is VertBar) as VertBar; }
		}
		public DerivationView derivation {
			get { return childList.Find(v => v is DerivationView) as DerivationView; }
		}

		/// <summary>
		/// The round toggle drawn at the block's left; its drawable and touch control are shared
		/// static instances that find the view through their target.
		/// </summary>
		public class ExpandButton: View {
			public readonly ExpandableBlockView expandableBlock;

			public ExpandButton(ExpandableBlockView expandableBlock, ViewModel vmodel)
				: base(vmodel.viewPane, vmodel, __composer, null, drawable, buttonControl) {
				this.expandableBlock = expandableBlock;
				touchPadding = Padding.Spec.make(2);
			}

			/// <summary>
			/// Built once and cached on first use; the shape does not depend on the pane or font.
			/// </summary>
			Shape __expandShape;
			Shape expandShape {
				get {
					if (__expandShape == null) {
						var b = new ShapeBuilder();
						_ = b + ShapeBuilder.C(ShapeBuilder.rto(0.2), ShapeBuilder.rto(-0.1)) - ShapeBuilder.MC(0, ShapeBuilder.rto(0.14)) - ShapeBuilder.RC(ShapeBuilder.rto(0.2), ShapeBuilder.rto(-0.1));
						__expandShape = b.buildShape(false);
					}
					return __expandShape;
				}
			}
			ShapeDisplay __expandDisplay;
			ShapeDisplay expandDisplay(Display.Context dcontext) {
				// The display is rebuilt whenever it is asked for on a different display pane, so
				// a cached one is never reused across panes.
				if (__expandDisplay == null || __expandDisplay.displayPane != dcontext.displayPane) {
					__expandDisplay = new ShapeDisplay(
						dcontext.displayPane, contentOffset,
						(ShapeBuilder.circle, null, StyleSpec.Color.themeColor),
						(expandShape, new StyleSpec.LineStyle(
							Measure.converToDevicePixelUnit(1.5),
							StyleSpec.Color.White, StyleSpec.LineStyle.Style.solid), null)
					);
				}
				return __expandDisplay;
			}

			Shape __shrinkShape;
			Shape shrinkShape {
				get {
					if (__shrinkShape == null) {
						var b = new ShapeBuilder();
						_ = b + ShapeBuilder.C(ShapeBuilder.rto(0.2), ShapeBuilder.rto(0.1)) - ShapeBuilder.MC(0, ShapeBuilder.rto(-0.14)) - ShapeBuilder.RC(ShapeBuilder.rto(0.2), ShapeBuilder.rto(0.1));
						__shrinkShape = b.buildShape(false);
					}
					return __shrinkShape;
				}
			}
			ShapeDisplay __shrinkDisplay;
			ShapeDisplay shrinkDisplay(Display.Context dcontext) {
				if (__shrinkDisplay == null || __shrinkDisplay.displayPane != dcontext.displayPane) {
					// The reverse look of the expand display: a white circle outlined in the theme
					// colour, with the shape stroked in the theme colour.
					__shrinkDisplay = new ShapeDisplay(
						dcontext.displayPane, contentOffset,
						(ShapeBuilder.circle, 
						 new StyleSpec.LineStyle(
							Measure.converToDevicePixelUnit(1.5),
							StyleSpec.Color.themeColor, StyleSpec.LineStyle.Style.solid),
						 StyleSpec.Color.White),
						(shrinkShape, new StyleSpec.LineStyle(
							Measure.converToDevicePixelUnit(1.5),
							StyleSpec.Color.themeColor, StyleSpec.LineStyle.Style.solid), null)
					);
				}
				return __shrinkDisplay;
			}

			static readonly __Composer __composer = new __Composer();
			class __Composer: Composer {
				public override void measureAutoSize(Layout.Context context, Layoutable target) {
					if (target.source is ExpandButton expand) {
						// The button is a square of 0.6 em, so at a 20 pt font it measures 12 by
						// 12.
						var fsize = expand.layoutable.getFontSize();
						target.applyContentMeasure(
							context, new Size(0.6 * fsize, 0.6 * fsize),
							new Margin(), expand.font, 0.3 * fsize);
					} else {
						Assert.DebugFalse();
					}

				}
			}
			static readonly __Drawable drawable = new __Drawable();
			class __Drawable: Drawable {
				public override DrawableDisplay createDrawableDisplay(
					Display.Context dcontext, Displayable target) {
					if (target is ExpandButton expandView) {
						// The shrink look is chosen only when a derivation exists and is expanded;
						// a missing derivation shows the expand look.
						var derivation = expandView.expandableBlock.derivation;
						if (derivation != null && derivation.expanded) {
							return expandView.shrinkDisplay(dcontext);
						} else {
							return expandView.expandDisplay(dcontext);
						}
					}
					Assert.DebugFalse();
					return null;
				}
			}
			static readonly __ButtonTouchControl buttonControl = new __ButtonTouchControl();
			class __ButtonTouchControl: ButtonTouchControl {
				public override bool onButtonClick() {
					if (thisView is ExpandButton expandView) {
						var expandableBlock = expandView.expandableBlock;
						var derivation = expandableBlock.derivation;
						if (derivation != null) {
							if (derivation.expanded) {
								// On shrinking, focus is reset if the focused view lies inside the
								// derivation, so focus is not left on a view inside the collapsed
								// derivation.
								derivation.shrink();

								if (expandView.viewModel.viewWindow.touchControl is ViewWindowTouchFocusControl focusControl) {
									var focusedView = focusControl.focusedView;
									if (focusedView != null && derivation.isAncestorOf(focusedView)) {
										focusControl.resetFocus();
									}
								}
							} else {
								derivation.expand();
							}
							// Dropping the cached drawable makes createDrawableDisplay run again
							// and pick the display for the new expanded state.
							expandView.resetDrawableDisplay();
							var vertBar = expandableBlock.vertBar;
							vertBar?.layoutable.invalidate();
							expandView.layoutable.invalidate();
							expandView.invalidateDisplay();
						}
						// Reports the click as handled even when there is no derivation to toggle.
						return true;
					}
					Assert.DebugFalse();
					return false;
				}
			}
		}

		/// <summary>
		/// The grey bar below the button; its height follows the derivation so that it spans the
		/// lines under the first one.
		/// </summary>
		public class VertBar: View {
			public readonly ExpandableBlockView expandableBlock;

			/// <summary>
			/// Both ratios are fractions of the font size: at 20 pt the bar is 1 wide and the
			/// bottom circle has radius 2.
			/// </summary>
			public readonly double thicknessR = 0.05;
			public readonly double bottomCircleRadiusR = 0.1;

			public VertBar(ExpandableBlockView expandableBlock, ViewModel vmodel)
				: base(vmodel.viewPane, vmodel, __composer, null, __drawable) {
				this.expandableBlock = expandableBlock;
			}

			public void applyBarSize(
				Layout.Context context, double fsize, ExpandButton expandView, DerivationView derivation) {
				// Without both a derivation and a button the bar is measured as an empty size.
				if (derivation != null && expandView != null) {
					// Example at fsize 20: width 4; with derivation height 100, first centerline
					// 10, button height 12 and lastLineCenterlineBottom 10, h = 100 - 10 - 6 - 10
					// + 2 + 6 = 82.
					var w = 2 * bottomCircleRadiusR * fsize;
					var h = derivation.height - derivation.layoutable.firstLineCenterline -
					        0.5 * expandView.height - derivation.layoutable.lastLineCenterlineBottom
					        + bottomCircleRadiusR * fsize + 0.3 * fsize;
					layoutable.applyContentMeasure(context, new Size(w, h), new Margin(), font, 0);
				} else {
					layoutable.applyContentMeasure(context, new Size(), new Margin(), font, 0);
				}
			}

			static readonly __Composer __composer = new __Composer();
			 class __Composer: Composer {
				 public override void measureAutoSize(Layout.Context context, Layoutable target) {
					 if (target.source is VertBar src) {
						 // Reads the button's height and the derivation's measures, so those must
						 // already be measured for the bar to come out right.
						 src.applyBarSize(context, src.getFontSize(),
						                  src.expandableBlock.expandButton,
						                  src.expandableBlock.derivation);
					 } else {
						 Assert.DebugFalse();
					 }
				 }
			 }
			static readonly __Drawable __drawable = new __Drawable();
			 class __Drawable: Drawable {
				 public override DrawableDisplay createDrawableDisplay(
					 Display.Context dcontext, Displayable target) {
					 if (target is VertBar vbar) {
						 // The shape is rebuilt on every call from the current font size, so a
						 // font change takes effect without any cache to clear.
						 var fsize = vbar.getFontSize();
						 var thickness = fsize * vbar.thicknessR;
						 var bcradius = fsize * vbar.bottomCircleRadiusR;
						 var b = new ShapeBuilder();
						 _ = b + ShapeBuilder.M(-0.5 * thickness, 0) - ShapeBuilder.M(0.5 * thickness, 0)
						 - ShapeBuilder.MB(0.5 * thickness, 2 * bcradius) * ShapeBuilder.RB(0, 2 * bcradius) -
						 ShapeBuilder.RB(0, bcradius) * ShapeBuilder.RB(0, 0) - ShapeBuilder.MB(0, 0) * ShapeBuilder.B(0, 0) - ShapeBuilder.B(0, bcradius) * ShapeBuilder.B(0, 2 * bcradius)
						 - ShapeBuilder.MB(-0.5 * thickness, 2 * bcradius);
						 var shape = b.buildShape(false);
						 return new ShapeDisplay(
							 dcontext.displayPane, shape, null, StyleSpec.Color.LightGray, vbar.contentOffset);
					 } else {
						 Assert.DebugFalse();
						 return null;
					 }
				 }
			 }
		}

		static readonly __LineComposer lineComposer = new __LineComposer();
		/// <summary>
		/// With a derivation the block reports the derivation's own lines to line layout, so its
		/// lines are laid out as the block's lines; without one the block counts as a single line.
		/// </summary>
		class __LineComposer : LineComposer {
			public override List<Layoutable> lines(Layoutable target) {
				if (target.source is ExpandableBlockView blockView) {
					var derivation = blockView.derivation;
					if (derivation != null) {
						return derivation.layoutable.lines;
					} else {
						return new List<Layoutable>{ blockView.layoutable };
					}
				} else {
					Assert.DebugFalse();
					return null;
				}
			}
		}

		static readonly __Composer composer = new __Composer();
		class __Composer : Composer {
			/// <summary>
			/// Both the button and the bar must be present; otherwise nothing is measured.
			/// </summary>
			public override void measureAutoSize(Layout.Context context, Layoutable target) {
				if (target.source is ExpandableBlockView blockView) {
					var expand = blockView.expandButton;
					var vbar = blockView.vertBar;
					if (expand != null && vbar != null) {
						var fsize = blockView.getFontSize();
						var contentSize = new Size();
						if (blockView.derivation != null) {
							// Width is button plus a gap of half an em plus derivation, e.g. 12 +
							// 10 + 200 = 222 at fsize 20; height is the derivation's.
							contentSize = new Size(
								expand.width + 0.5 * fsize + blockView.derivation.width,
								blockView.derivation.height);
						} else {
							// With no derivation the block is just the button, at least one em
							// tall.
							contentSize = new Size(expand.width,
							                       Math.Max(expand.height, fsize));
						}
						// The bar is sized here as well as in its own composer, using the same
						// font size and children as the block.
						vbar.applyBarSize(context, fsize, expand, blockView.derivation);
						target.applyContentMeasure(context, contentSize, new Margin(),
						                           blockView.font, contentSize.height * 0.5);
					} else {
						Assert.DebugFalse();
					}
				} else {
					Assert.DebugFalse();
				}
			}

			public override void composeAutoParts(Layout.Context context, Layoutable target) {
				if (target.source is ExpandableBlockView blockView) {
					var expandView = blockView.expandButton;
					var vbar = blockView.vertBar;
					if (expandView != null && vbar != null) {
						var fsize = blockView.getFontSize();
						// The derivation starts half an em to the right of the button, matching
						// the gap added to the content width in measureAutoSize.
						var hoffset = expandView.width + fsize * 0.5;
						var derView = blockView.derivation;
						if (derView != null) {
							target.setChildPosition(derView.layoutable, new Position(hoffset));
							var firstlineCenterlineY = derView.layoutable.firstLineCenterline;
							// Centres the button on the derivation's first line: with centerline
							// 10 and button height 12 it sits at y = 4.
							target.setChildPosition(expandView.layoutable,
													new Position(0, firstlineCenterlineY - 0.5 * expandView.height));

							// Centres the bar under the button and starts it at the button's
							// bottom edge: button width 12 and bar width 4 give x = 4, and y = 10
							// + 6 = 16.
							target.setChildPosition(vbar.layoutable,
							                        new Position(0.5 * expandView.width - 0.5 * vbar.width,
							                                     firstlineCenterlineY + 0.5 * expandView.height));
						} else {
							// Without a derivation the button is centred on half an em from the
							// top.
							target.setChildPosition(expandView.layoutable,
													new Position(0, 0.5 * fsize - 0.5 * expandView.height));
						}
					} else {
						Assert.DebugFalse();
					}
				} else {
					Assert.DebugFalse();
				}
			}
		}

	}

}
