/*
 * Draws the editor caret as a thin outlined rectangle and blinks it on a timer with a period of
 * 800. Cursor.setPosition calls update, which places the caret after the term to the left of the
 * cursor, or at the left of the run when the index is 0. update also borders a group or phrase
 * term just before the cursor, resets the blink and flags the viewport for scrolling. On the next
 * display update, the drawable asks the host widget to show the caret's area plus padding.
 * Container puts all of this on the editor-cursor display layer.
 */
using System;
using CSExtension;

namespace FXCore {
	public class CursorView : View, TTimerHandler {
		private static Composer __composer = new __Composer();
		private class __Composer : NullComposer {
			public override void measureAutoSize(Layout.Context context,
			                                     Layoutable target)
			{
				if(target.source is CursorView) {
					CursorView src = (CursorView)target.source;

					base.measureAutoSize(context, target);

					// The fifth argument comes from the content height. For a contentHeight of 20
					// it is 20*0.6*0.87 = 10.44.
					target.applyContentMeasure(context, src.contentSize, null, null,
						src.contentHeight*0.6*0.87, -1e+07);
				} else {
					Assert.DebugFalse();
				}
			}
		}

		private static __Drawable __drawable = new __Drawable();
		private class __Drawable : Drawable {
			public override DrawableDisplay createDrawableDisplay
			(Display.Context dcontext, Displayable target)
			{
				if(target is CursorView) {
					CursorView src = (CursorView)target;

					// Each view gets one shape display. update and onTimer reuse it, so a second
					// creation would trip this assertion.
					Assert.Debug(src.__cdisplay == null);

					src.__cdisplay = new ShapeDisplay(dcontext.displayPane,
						ShapeBuilder.rectangle,
						new StyleSpec.LineStyle(
							Platform.device.logicalToDevicePixel(1),
							Product.themeColorWithAlpha(180),
							StyleSpec.LineStyle.Style.solid), null, src.contentOffset);

					return src.__cdisplay;
				} else {
					Assert.DebugFalse();
					return base.createDrawableDisplay(dcontext, target);
				}
			}

			public override void updateDisplay(Display.Context dcontext, Displayable target) {
				if(target is CursorView) {
					CursorView src = (CursorView)target;

					base.updateDisplay(dcontext, target);

					// update sets this flag and this block clears it, so the viewport is adjusted
					// once per cursor move, not on every repaint.
					if(src.__viewPortUpdated) {
						Position? absPos = src.absolutePosition;
						if(absPos != null) {
							Double pad = Platform.device.editorFontSize;
							Position p = absPos.Value;
							// The right edge gets 1.5 times the padding. For example, with
							// p=(100,50), width 1, height 24 and pad 16, the rectangle runs from
							// (84,34) to (125,90).
							src.cursorPane.editor.hostWidget.setViewPort(p.x - pad, p.y - pad,
							                         p.x + src.width + 1.5*pad, p.y + src.height + pad);
						}
						src.__viewPortUpdated = false;
					}
				} else {
					Assert.DebugFalse();
					base.updateDisplay(dcontext, target);
				}
			}
		}

		public readonly CursorPane cursorPane;

		public EditorWindow editor => cursorPane.editor;

		public readonly Cursor cursor;

		private bool __viewPortUpdated = false;
		/// <summary>
		/// Remembered so the next update can remove this border before it places a new one.
		/// </summary>
		private View __prevDeleteBackHighlight = null;
		private ShapeDisplay __cdisplay = null;

		public CursorView(CursorPane cursorPane, Cursor cursor)
			: base(cursorPane, null, __composer, null, __drawable, null)
		{
			this.cursorPane = cursorPane;
			this.cursor = cursor;

			// The timer starts at construction. onTimer does nothing until the shape display
			// exists.
			__timer.run();
		}

		public void update() {
			if(cursor.position != null) {
				Cursor.Position pos = cursor.position.Value;

				EditTermRun run = pos.run;
				Int32 position = pos.position;

				// light off the prev delete back highlight
				if(__prevDeleteBackHighlight != null) {
					__prevDeleteBackHighlight.hideBorder();
					__prevDeleteBackHighlight = null;
				}

				// At index 0 no term lies to the left, so the caret is anchored to the run itself.
				if(position == 0) {
					layoutable.positionSpec =
						Position.Spec.
							em(0.02, 0.0).
							ofRightCenterline().
							setSource(run).
							fromLeftCenterline();

					layoutable.sizeSpec = new Size.Spec(
						Measure.Unit.Pixel.fromLogicalPixel(0.6),
						new Measure.Unit.FontSizeProportion(1.2, run));
				} else {
					// position is a gap index between terms, so the term to its left is position -
					// 1. For example, position 3 gives childTerms[2].
					EditTerm term = run.childTerms[position - 1];

					// Only group and phrase terms get a border. Their view is stored so that the
					// border is removed on the next update.
					if(term is EditRunGroup || term is EditPhraseTerm) {
						View view = editor.editorPane.viewFor(term);
						if(view != null) {
							__prevDeleteBackHighlight = view;
							view.showBorder(StyleSpec.Color.LightGray2, 1);
						}
					}

					layoutable.positionSpec =
						Position.Spec.
							em(0.05, 0.0).
							ofLeftCenterline().
							setSource(term).
							fromRightCenterline();
					layoutable.sizeSpec = new Size.Spec(
						Measure.Unit.Pixel.fromLogicalPixel(0.6),
						new Measure.Unit.FontSizeProportion(1.2, run));
				}

				// A move sets the transparency to 150/255 and refreshes the timer, so the blink
				// starts again from a known state.
				if(__cdisplay != null) {
					__cdisplay.setTransparencyValue(150.0/255.0);
					__timer.refresh();
				}

				__viewPortUpdated = true;
	
				layoutable.invalidate();
				invalidateDisplay();

			} else {
				// Calling update with no cursor position fails a debug assertion and otherwise
				// does nothing.
				Assert.DebugFalse();
			}
		}


		/* timer */

		private Timer __timer_ = null;
		private Timer __timer => (__timer_ != null) ? __timer_ :
			(__timer_ = Platform.timer(this, 800));

		public void onTimer(Timer tmr) {
			ShapeDisplay src = __cdisplay;
			if(src != null) {
				// Switches between two values: if the shape reports itself transparent it is set
				// to 180/255, otherwise to 0. The editor then redraws.
				if(src.transparent) {
					src.setTransparencyValue(180.0/255.0);
				} else {
					src.setTransparencyValue(0);
				}

				invalidateDisplay();
				editor.refreshDisplay();
			}
		}


		/// <summary>
		/// This flag keeps pause and resume from being passed to the timer twice in a row.
		/// </summary>
		private Boolean __updatePaused = false;

		public void pauseUpdate() {
			if(!__updatePaused) {
				__updatePaused = true;
				__timer.pause();
			}
		}

		public void resumeUpdate() {
			if(__updatePaused) {
				__updatePaused = false;
				__timer.resume();
			}
		}

		
		/* cursor view container */
		public class Container : ViewPane.RootView {
			public readonly CursorPane cursorPane;

			public Container(CursorPane cursorPane) : base(cursorPane, Composer.nullComposer) {
				this.cursorPane = cursorPane;
				
				layoutable.positionSpec = new Position.Spec(0, 0);
				// The container sits at the origin and takes its size from the editor pane's root,
				// so caret coordinates line up with the editor content.
				layoutable.sizeSpec = new Size.Spec(0, 0).setSource(cursorPane.editor.editorPane.rootView);
			}

			protected override DisplayPane.RootContainer createRootDisplayContainer(DisplayPane dispPane) {
				return new DisplayPane.RootContainer(dispPane, DisplayPane.Layer.EditorCursor);
			}
		}
	}
}
