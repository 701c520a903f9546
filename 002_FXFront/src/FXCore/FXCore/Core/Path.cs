/*
 * Provides the base type for vector paths. Subclasses override makeRenderPath and
 * convertToDevicePixelUnit; the base versions assert and return null. renderPath wraps
 * makeRenderPath with debug checks that no subpath or point is null. The nested Point type tags
 * positions as on-path or quadratic-control points, and its static helpers subdivide lines and
 * quadratic curves so that neighbouring points lie no more than a given distance apart. mergePaths
 * folds a list made only of RenderPaths, or only of FlexPaths, into a single path of that kind.
 */
using System;
using System.Collections.Generic;
using CSExtension;

namespace FXCore
{
    public class Path
    {
        public enum PointType { onPath, quadControl }

        /// <summary>
        /// Builds the render path for the given size and, in debug builds, checks that the result,
        /// each subpath and each point are non-null before returning it.
        /// </summary>
        public RenderPath renderPath(Size size)
        {
            var path = makeRenderPath(size);
            Assert.Debug(path != null);
            foreach (var ps in path.paths)
            {
                Assert.Debug(ps != null);
                foreach (var p in ps)
                {
                    Assert.Debug(p != null);
                }
            }
            return path;
        }

        protected virtual RenderPath makeRenderPath(Size size)
        {
            Assert.DebugFalse();
            return null;
        }

        public virtual Path convertToDevicePixelUnit()
        {
            Assert.DebugFalse();
            return null;
        }



        /// <summary>
        /// Base point carrying only the point type; Point adds the position.
        /// </summary>
        public class TPoint
        {
            public readonly PointType pointType;
            public TPoint(PointType pointType) { this.pointType = pointType; }   
            public bool isOnPath { get { return pointType == PointType.onPath; } }
            public bool isQuadControl { get { return pointType == PointType.quadControl; } }
        }
        public class Point : TPoint
        {
            public readonly Position position;
            public Point(Position position, PointType pointType) : base(pointType)
            {
                this.position = position;
            }
            public double x => position.x;
            public double y => position.y;
            /// <summary>
            /// Converts both coordinates with Measure and keeps the point type.
            /// </summary>
            public Point convertToDevicePixelUnit()
            {
                return new Point(new Position(Measure.converToDevicePixelUnit(x), Measure.converToDevicePixelUnit(y)), pointType);
            }

            public static Point onPath(Position position) { return new Point(position, PointType.onPath); }
            public static Point quadControl(Position position) { return new Point(position, PointType.quadControl); }

            /// <summary>
            /// Halves the segment recursively until each piece is no longer than the maximum,
            /// returning only piece end points and never A itself. Example on a line from 0 to 10
            /// with maximum 4: split at 5, then at 2.5 and 7.5, giving 2.5, 5, 7.5, 10.
            /// </summary>
            public static List<Point> segmentLine(Position A, Position B, double maxInterpointDistance)
            {
                if ((A - B).length > maxInterpointDistance)
                {
                    var H = (A + B) * 0.5;
                    return segmentLine(A, H, maxInterpointDistance).Merge(segmentLine(H, B, maxInterpointDistance));
                }
                else
                {
                    return new List<Point> { onPath(B) };
                }
            }

            /// <summary>
            /// Curve length is estimated by the control polygon A→C→B. Unlike segmentLine, the
            /// result starts with A. Example: length 10 with maximum 3 gives max(2, 3) = 3 pieces.
            /// </summary>
            public static List<Point> segmentQuadratic(Position A, Position C, Position B, double maxInterpointDistance)
            {
                double approximiateLength = Position.distance(A, C) + Position.distance(C, B);
                if (approximiateLength > maxInterpointDistance)
                {
                    int segmentCount = Math.Max(2, (int)(approximiateLength / maxInterpointDistance));
                    var result = new List<Point> { onPath(A) };
                    var rA = A;
                    var rC = C;
                    var rB = B;
                    for (var i = 0; i < segmentCount - 1; i++)
                    {
                        // Each step splits the remaining curve at 1/(segmentCount - i), so the
                        // pieces are equal in parameter. With 3 pieces the splits are at 1/3, then
                        // at 1/2 of the rest. Item1 becomes the control point of the cut piece,
                        // Item2 the new start, and Item3 the control point of the remainder.
                        var H = Position.quadraticInterpolation(rA, rC, rB, 1.0 / (segmentCount - i));
                        result.Add(quadControl(H.Item1));
                        rA = H.Item2;
                        result.Add(onPath(rA));
                        rC = H.Item3;
                    }

                    // The last remainder closes with its control point and the original end B.
                    result.Add(quadControl(rC));
                    result.Add(onPath(B));
                    return result;
                }
                else
                {
                    return new List<Point> { onPath(A), quadControl(C), onPath(B) };
                }
            }

            /// <summary>
            /// Walks the point list. Two on-path points become a subdivided line, dropping one so
            /// the end point starts the next piece. An on-control-on triple becomes a subdivided
            /// quadratic, dropping two. A single leftover point is discarded, and any other pattern
            /// asserts and skips one point.
            /// </summary>
            public static List<Point> segment(List<Point> ps, double maxInterpointDistance)
            {
                var rps = new List<Point>(ps);
                var result = new List<Point>();
                while (rps.NonEmpty())
                {
                    if (rps.Count == 1)
                    {
                        rps.Clear();
                    }
                    else if (rps.Count >= 2 && rps[0].isOnPath && rps[1].isOnPath)
                    {
                        var p = rps[0];
                        var p2 = rps[1];
                        result.AddRange(segmentLine(p.position, p2.position, maxInterpointDistance));
                        rps = rps.Drop(1);
                    }
                    else if (rps.Count >= 3 && rps[0].isOnPath && rps[1].isQuadControl && rps[2].isOnPath)
                    {
                        var p = rps[0];
                        var c = rps[1];
                        var p2 = rps[2];
                        result.AddRange(segmentQuadratic(p.position, c.position, p2.position, maxInterpointDistance));
                        rps = rps.Drop(2);
                    }
                    else
                    {
                        Assert.DebugFalse();
                        rps = rps.Tail();
                    }
                }
                return result;
            }
        }


        /// <summary>
        /// Two or more RenderPaths are concatenated, subpaths in input order, into one RenderPath;
        /// FlexPaths are merged the same way. A mixed list is returned unchanged, a single path is
        /// returned in the same list, and an empty input yields a new empty list.
        /// </summary>
        public static List<Path> mergePaths(List<Path> paths)
        {
            if (paths.Count >= 2)
            {
                if (!paths.Exists(p => !(p is RenderPath)))
                {
                    var pss = new List<List<Point>>();
                    foreach (var p in paths)
                    {
                        pss.AddRange((p as RenderPath).paths);
                    }
                    return new List<Path> { new RenderPath(pss) };
                }
                else if (!paths.Exists(p => !(p is FlexPath)))
                {
                    var pss = new List<List<FlexPoint>>();
                    foreach (var p in paths)
                    {
                        pss.AddRange((p as FlexPath).paths);
                    }
                    return new List<Path> { new FlexPath(pss) };
                }
                else
                {
                    return paths;
                }

            }
            else if (paths.Count == 1)
            {
                return paths;
            }
            else
            {
                return new List<Path>();
            }
        }
    }
}
