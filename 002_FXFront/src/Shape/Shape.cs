/*
 * Holds a shape as a list of paths and turns it into views. ShapeModel creates a ShapeView that
 * converts its paths to device pixel units and adds one PathView child per path when it is
 * constructed. The ShapeView's layout takes its size from the spec size or from the union of its
 * RenderPath bounds, and places every path view at its origin. Before measuring, it invalidates
 * each path view's layout so the children follow the parent's new size.
 */
using System.Collections.Generic;


using CSExtension;

namespace FXCore {
	public class Shape { // shape value
		// for flexible point
		private List<Path> __paths;

		public Shape(List<Path> paths = null) {
			// A null argument gives an empty list for append to add to.
			__paths = null != paths ? paths : new List<Path>();
		} // constructor

		public List<Path> paths { get { return __paths; } set { __paths = value; } }

		/// <summary>
		/// Adds to the current list object, which is the same list that was passed in or assigned.
		/// </summary>
		public void append(List<Path> ps) { __paths.AddRange(ps); } // append

		public List<RenderPath> renderPaths(Size size) {
			return paths.Map(p => p.renderPath(size));
		} // renderPaths
	} // Shape

	public class ShapeModel : Model { // shape model
		public readonly Shape shape;

		public ShapeModel(Shape shape, int modelId = 0) : base(modelId, null) {
			this.shape = shape;
		} // constructor

		/// <summary>
		/// Reads and replaces the Shape's list directly; views already built keep the PathViews
		/// they created.
		/// </summary>
		public List<Path> paths { get { return shape.paths; } set { shape.paths = value; } }

		public override View createViewFrame(ViewModel viewModel, List<ViewModel> args) {
			// Both flags are true: paths are stroked and converted to device pixel units.
			return new ShapeView(viewModel, shape, true, true);
		} // createViewFrame
	} // ShapeModel

	public class ShapeView : View {
		public readonly Shape shape;

		public ShapeView(ViewPane vpane, ViewModel vmodel, Shape shape, __Composer composer = null) : base(vpane, vmodel, null != composer ? composer : __composer, null, null, null) {
			this.shape = shape;
		} // constructor

		public ShapeView(ViewPane vpane, ViewModel vmodel, Shape shape, bool stroke, bool logicalUnitPath) : this(vpane, vmodel, shape) {
			fillPathViews(stroke, logicalUnitPath);
		} // constructor

		public ShapeView(ViewModel vmodel, Shape shape, bool stroke, bool logicalUnitPath) : this(vmodel.viewPane, vmodel, shape, stroke, logicalUnitPath) {
		} // constructor

		/// <summary>
		/// Adds children only when there are no PathView children yet; a second call hits the debug
		/// assert and adds nothing, so later path changes are not picked up.
		/// </summary>
		public void fillPathViews(bool stroke, bool logicalUnitPath = false) {
			if (pathViews.IsEmpty()) {
				foreach (var p in shape.paths) {
					var v = new PathView(viewPane, viewModel, p, stroke, logicalUnitPath);
					addChild(v);
				}
			} else {
				Assert.DebugFalse();
			}
		} // fillPathViews

		public List<PathView> pathViews { get { return childList.Filter(c => c is PathView).Map(c => c as PathView); } }

		/// <summary>
		/// Returns the paths as held by the child views, which may be converted copies rather than
		/// shape.paths.
		/// </summary>
		public List<Path> paths { get { return pathViews.Map(p => p.path); } }

		/// <summary>
		/// Has no auto-positioned parts, which measureAutoSize asserts.
		/// </summary>
		public override List<Layoutable> getAutoPositionParts() { return new List<Layoutable>(); }

		private static readonly Composer __composer = new __Composer();
		public class __Composer : Composer {
			public override bool beginMeasure(Layout.Context context, Layoutable target) {
				var view = target.source as ShapeView;
				if (null != view) {
					foreach(var p in view.pathViews) {
						// Path views size themselves from this view, so their layout is
						// invalidated whenever this one is measured.
						p.layoutable.invalidate();
					}
					return base.beginMeasure(context, target);
				} else {
					Assert.DebugFalse();
					return false;
				}
			}
			public override void measureAutoSize(Layout.Context context, Layoutable target) {
				var view = target.source as ShapeView;
				if (null != view) {
					Assert.Debug(target.autoPositionParts.IsEmpty());
					// Without a spec size, the size comes from the union of the RenderPath bounds.
					// Other Path kinds, such as FlexPath, are skipped because they have no
					// size-free bound.
					if (null == measureSpecSize(context, target)) {
						Rect? bnd = null;
						foreach (var p in view.paths) {
							var renderPath = p as RenderPath;
							if (null != renderPath) {
								var pbnd = renderPath.measureBound;
								if (null != pbnd) {
									if (null != bnd) {
										bnd = bnd.Value + pbnd.Value;
									} else {
										bnd = pbnd;
									}
								}
							}
						}
						if (null != bnd) {
							target.applyContentMeasure(context, bnd.Value.size, new Margin(), view.fontValue, 0.5 * bnd.Value.height, -1e+07);
						} else {
							target.applyContentMeasure(context, new Size(), new Margin(), view.fontValue, 0.0, -1e+07);
						}
					} else {
						if (null != view.measureResult) {
							var mr = view.measureResult;
							target.applyContentMeasure(context, mr.size, new Margin(), view.fontValue, 0.5 * mr.size.height, -1e+07);
						} else {
							Assert.DebugFalse();
						}
					}
				} else {
					Assert.DebugFalse();
				}
			} // measureAutoSize
			public override void composeNoneAutoParts(Layout.Context context, Layoutable target) {
				var view = target.source as ShapeView;
				if (null != view) {
					foreach (var c in view.pathViews) {
						// Every path view sits at the shape's origin, so path coordinates map
						// directly into the shape's frame.
						target.setChildPosition(c.layoutable, 0.0, 0.0);
					}
				} else {
					Assert.DebugFalse();
				}
			} // composeNoneAutoParts
		} // __Composer
	} // ShapeView
} // FXCore
