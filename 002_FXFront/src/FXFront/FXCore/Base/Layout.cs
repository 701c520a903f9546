/*
 * Layout state and helpers. Layout is a position holder, InvalidReason values say why something
 * must be laid out again, and Context carries the stack of layoutables currently being laid out.
 * The font, font size and line-layout state are read from that context. horizontal and vertical
 * place a list of children in a row or a column, using the larger of the two margins between
 * neighbours.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CSExtension;

namespace FXCore {
	// ********************************************************
	// Layout
	// ********************************************************
	public struct Layout {
		//----------------------------------------------
		// Constructor
		//----------------------------------------------
		public Layout(Position? position = null) {
			this.position = position ?? new Position();
		}
		public Position position { get; set; }
		public void reset() {
			this.position = new Position();
		}
		//----------------------------------------------
		// InvalidReason
		//----------------------------------------------
		public static readonly InvalidReason InvalidSelf = new InvalidReason(InvalidReason.IType.invalidSelf);
		public static readonly InvalidReason InvalidLayoutSelf = new InvalidReason(InvalidReason.IType.invalidLayoutSelf);
		public static readonly InvalidReason ForceInvalidateParts = new InvalidReason(InvalidReason.IType.forceInvalidateParts);
		public class InvalidReason {
			public readonly IType type;
			public enum IType {
				invalidSelf,
				invalidLayoutSelf,
				invalidPart,
				forceInvalidateParts,
			}
			public InvalidReason(IType type) {
				this.type = type;
			}
		}
		public class InvalidPart : InvalidReason {
			public readonly Layoutable part;
			public readonly bool layoutOnly;
			/// <summary>
			/// Names the part that changed; layoutOnly marks a change that needs layout only.
			/// </summary>
			public InvalidPart(Layoutable part, bool layoutOnly = false) : base(IType.invalidPart) {
				this.part = part;
				this.layoutOnly = layoutOnly;
			}
		}
		//----------------------------------------------
		// Context
		//----------------------------------------------
		public class Context {
			public readonly ViewPane viewPane;
			public readonly View.Context viewContext;

			/// <summary>
			/// Layoutables currently being laid out, innermost on top. Font lookups read the top
			/// entry.
			/// </summary>
			Stack<Layoutable> __layoutableStack = new Stack<Layoutable>();
			public Context(ViewPane viewPane) {
				this.viewPane = viewPane;
				this.viewContext = viewPane.viewContext;
			}
			//----------------------------------------------
			// 活性化状態
			//----------------------------------------------
			public void reset(ViewPane vpane) {
				// Clears the stack and line context between passes; it must be given the same pane
				// the context was built for.
				Assert.Debug(vpane == this.viewPane);
				__layoutableStack.Clear();
				__lineContext = null;
			}
			//----------------------------------------------
			// Layoutable
			//----------------------------------------------
			public Layoutable activeLayoutable {
				get {
					if (__layoutableStack.Count > 0) {
						return __layoutableStack.Peek();
					} else {
						return null;
					}
				}
			}
			public void begin(Layoutable l) {
				__layoutableStack.Push(l);
			}
			public void end(Layoutable l) {
				// A mismatched end is a debug error. If l is deeper in the stack, every entry
				// above it is popped and then l itself; if l is absent, nothing changes.
				if (activeLayoutable == l) {
					__layoutableStack.Pop();
				} else {
					Assert.DebugFalse();
					if (__layoutableStack.Contains(l)) {
						while (activeLayoutable != null && activeLayoutable != l) {
							end(activeLayoutable);
						}
						end(l);
					}
				}
			}
			//----------------------------------------------
			// Font
			//----------------------------------------------
			public Font? font {
				get {
					return activeLayoutable?.font;
				}
			}
			/// <summary>
			/// Falls back to the pane's default style when there is no active layoutable or it has
			/// no font.
			/// </summary>
			public Font.Style fontStyle {
				get {
					var f = this.font;
					if (f != null) {
						return f.Value.style;
					} else {
						return viewPane.defaultFontStyle;
					}
				}
			}
			public double fontSize {
				get {
					return fontStyle.typeSize;
				}
			}
			// 初期フォントネスト倍率
			public double? nestingFontSize {
				get {
					// 60% of the current size, or null once that is no more than 30% of the
					// default. With default 20, current 20 gives 12 and current 10 gives null,
					// since 6 is not above 6.
					var fsize = this.fontSize * 0.6;
					if (fsize > 0.3 * viewPane.defaultFontStyle.typeSize) {
						return fsize;
					} else {
						return null;
					}
				}
			}
			public Size measureString(Font font, string str) {
				return viewContext.measureString(font, str);
			}
			public Size measureString(string str) {
				Assert.Debug(this.font != null);
				return measureString(this.font.Value, str);
			}
			//==============================================
			// ラインレイアウト
			//==============================================
			LineLayout.Context __lineContext;
			public LineLayout.Context lineContext {
				get {
					return __lineContext;
				}
				set {
					// Can only be set while empty and only to a non-null value; clearLineContext
					// or reset must run before it is set again.
					Assert.Debug(__lineContext == null && value != null);
					__lineContext = value;
				}
			}
			public void clearLineContext() {
				Assert.Debug(__lineContext != null);
				__lineContext = null;
			}
		}
		public static void horizontal(Layoutable container, List<Layoutable> layoutables,
			double centerline, Position offset = default(Position), bool alignFirstLine = false) {
			var offsetY = offset.y;
			void __setPosition(Layoutable l, double x) {
				// Aligns each child's centerline, or its first-line centerline, to offset.y +
				// centerline.
				var y = alignFirstLine ? (offsetY + centerline - l.firstLineCenterline) : (offsetY + centerline - l.centerline);
				if (container != null) {
					container.setChildPosition(l, x, y);
				} else {
					l.position = new Position(x, y);
				}
			}
			void __layout(List<Layoutable> vs, double x) {
				if (vs.Count >= 1) {
					var v = vs[0];
					__setPosition(v, x);
					// Advances by the width plus the larger of this child's right margin and the
					// next child's left margin. For example, width 50 with margins 8 and 5 moves
					// the next child 58 right. Recursion depth equals the list length.
					__layout(vs.Tail(), x + v.width + Math.Max(v.margin.right, (vs.Count >= 2) ? vs[1].margin.left : 0));
				}
			}
			__layout(layoutables, offset.x);
		}
		public static void vertical(Layoutable container, List<Layoutable> layoutables, 
			double width, Composer.AlignSpec.Align align = Composer.AlignSpec.Align.alignLeft, Position offset = default(Position)) {
			var offsetX = offset.x;
			void __setPosition(Layoutable l, double y) {
				var align2 = align;
				if (l.source is View) {
					// A View source's own align spec overrides the align argument.
					var a = ((View)l.source).getAlignSpec();
					if (a != null) {
						align2 = a.Value;
					}
				}
				var x = offsetX + Composer.AlignSpec.alignX(align2, l, width);
				if (container != null) {
					container.setChildPosition(l, x, y);
				} else {
					l.position = new Position(x, y);
				}
			}
			void __layout(List<Layoutable> vs, double y) {
				if (vs.Count >= 1) {
					var v = vs[0];
					__setPosition(v, y);
					// Same stacking downward: height plus the larger of the bottom margin and the
					// next child's top margin.
					__layout(vs.Tail(), y + v.height + Math.Max(v.margin.bottom, (vs.Count >= 2) ? vs[1].margin.top : 0));
				}
			}
			__layout(layoutables, offset.y);
		}
	}
}
