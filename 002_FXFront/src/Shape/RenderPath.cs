/*
 * Holds resolved points grouped into subpaths and derives measurements from a segmented form of
 * them. Each subpath is expanded once through Point.segment, keeping its first point. The
 * expansion, the on-path point count, the flattened points, the bound and the length are each
 * computed lazily and cached on first use, and nothing in this class ever clears them.
 * segmentedPath uses the on-path count to cut off a leading percentage of the path.
 */
using System;
using System.Collections.Generic;


using CSExtension;

namespace FXCore {
	public class RenderPath : Path {
		public readonly List<List<Point>> paths;

		public RenderPath(List<List<Point>> paths) {
			Assert.Debug(paths.ForAll(points => points.ForAll(p => null != p)));
			this.paths = paths;
		}

		/// <summary>
		/// The head is added first so the segmented list starts at the original first point; an
		/// empty subpath gives (0, empty list).
		/// </summary>
		private (int, List<Point>) __segmentPts(List<Point> pts) {
			var head = pts.Head();
			if (null != head) {
				var segs = new List<Point> { head };
				segs.AddRange(Point.segment(pts, 5.0));
				return (segs.Filter(pt => pt.isOnPath).Count, segs);
			} else {
				return (0, new List<Point>());
			}
		}

		private List<(int, List<Point>)> __cacheSegmentedPaths;
		private List<(int, List<Point>)> __segmentedPaths {
			get {
				if(null == __cacheSegmentedPaths) {
					__cacheSegmentedPaths = paths.Map(pth => __segmentPts(pth));
				}
				return __cacheSegmentedPaths;
			}
		} // __segmentedPaths

		private int? __cacheOnPathPointCount;
		private int __onPathPointCount {
			get {
				if(!__cacheOnPathPointCount.HasValue) {
					var cnt = 0;
					foreach(var segpth in __segmentedPaths) {
						cnt += segpth.Item1;
					}
					__cacheOnPathPointCount = cnt;
				}
				return __cacheOnPathPointCount.Value;
			}
		} // __onPathPointCount

		private List<Point> __cacheSegmentedPoints;
		private List<Point> __segmentedPoints {
			get {
				if(null == __cacheSegmentedPoints) {
					__cacheSegmentedPoints = Util.Flatten(__segmentedPaths.Map(pth => pth.Item2));
				}
				return __cacheSegmentedPoints;
			}
		} // __segmentedPoints

		/// <summary>
		/// Returns the shortest prefix holding n on-path points, crossing subpaths in order.
		/// Example: subpaths with counts 3 and 4 and n = 5 keep the first subpath whole and the
		/// second up to its second on-path point. Off-path points after the n-th on-path point are
		/// dropped, and n of zero or less gives no subpaths.
		/// </summary>
		private List<List<Point>> segmentedPathsPart(int n) {
			if (__onPathPointCount <= n) {
				return __segmentedPaths.Map(pth => pth.Item2);
			}
			if(0 < n) {
				var ret = new List<List<Point>>();
				var onPointCount = 0;
				foreach(var pth in __segmentedPaths) {
					var cnt = pth.Item1;
					var segpth = pth.Item2;
					if (onPointCount + cnt <= n) {
						ret.Add(segpth);
						onPointCount += cnt;
					} else {
						var part = new List<Point>();
						foreach(var pt in segpth) {
							part.Add(pt);
							if(pt.isOnPath) {
								onPointCount += 1;
							}
							if(n <= onPointCount) { break; }
						}
						ret.Add(part);
					}
					if(n <= onPointCount) { break; }
				}
				return ret;
			} else {
				return new List<List<Point>>();
			}
		} // segmentedPathsPart

		/// <summary>
		/// Remembers only the most recent cut, keyed by its on-path point count; (-1, null) means
		/// nothing is cached yet.
		/// </summary>
		private (int, RenderPath) __segmentCache = (-1, null);

		public RenderPath segmentedPath(int portion) {
			if (100 <= portion) { return this; }
			if(0 < portion) {
				Assert.Debug(2 <= __onPathPointCount);
				// portion is a percentage: 40 on-path points at 25 give 10. At least 2 points are
				// kept, and truncation toward zero can make nearby portions share one cut.
				var pointCount = Math.Max(2, (int)(__onPathPointCount * (portion / 100.0)));
				Assert.Debug(pointCount <= __onPathPointCount);
				if (pointCount < __onPathPointCount) {
					if (__segmentCache.Item1 == pointCount && null != __segmentCache.Item2) {
						return __segmentCache.Item2;
					}
					var path = new RenderPath(segmentedPathsPart(pointCount));
					__segmentCache = (pointCount, path);
					return path;
				} else {
					return this;
				}
			}else {
				Assert.DebugFalse();
				return null;
			}
		} // segmentedPath
		
		private Rect? __measureBound_;
		public Rect? measureBound {
			get {
				// No subpaths means no bound; otherwise the bound covers every segmented point,
				// not only the original ones.
				if (0 < __segmentedPaths.Count) {
					if (!__measureBound_.HasValue) {
						var pts = __segmentedPoints.Map(p => p.position);
						__measureBound_ = Position.bound(pts);
					}
					return __measureBound_.Value;
				} else {
					return null;
				}
			}
		} // measureBound
		
		protected override RenderPath makeRenderPath(Size size) {
			return this;
		} // makeRenderPath

		public override Path convertToDevicePixelUnit() {
			// Converts the original points, not the segmented ones; the new instance builds its
			// own caches.
			var ret = new List<List<Point>>();
			foreach(var pts in paths) {
				var tpts = new List<Point>();
				foreach(var p in pts) {
					tpts.Add(p.convertToDevicePixelUnit());
				}
				ret.Add(tpts);
			}
			return new RenderPath(ret);
		} // convertToDevicePixelUnit

		private double? __measureLength;
		public double measureLength {
			get {
				if(!__measureLength.HasValue) {
					var len = 0.0;
					foreach(var segpth in __segmentedPaths) {
						// Each subpath is measured separately, so gaps between subpaths add no
						// length.
						len += Position.distance(segpth.Item2.Map(p => p.position));
					}
					__measureLength = len;
				}
				return __measureLength.Value;
			}
		} // measureLength

		public double length { get { return measureLength; } }
		// cache
		public object cachePath { get; set; }
	} // RenderPath
} // FXCore
