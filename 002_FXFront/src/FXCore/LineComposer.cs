/*
 * Decides how a layoutable is broken into lines and how it is placed into a line container. The
 * base composer treats the layoutable itself as its one line, computes the first and last line
 * centerlines in the target's coordinates by adding ancestor padding, and fits the target into the
 * current line, splitting it into breakable elements or starting a new line when it does not fit.
 * MultiLineComposer and WrapLineComposer only change which layoutables count as lines. Shared
 * instances are exposed as static fields, and Layoutable falls back to defaultComposer when given
 * none.
 */
using System.Collections.Generic;
using CSExtension;
using Newtonsoft.Json;

namespace FXCore {
    using Element = LineLayout.Element;
    public class LineComposer {
        /// <summary>
        /// The base composer treats the whole layoutable as its only line.
        /// </summary>
        public virtual List<Layoutable> lines(Layoutable layoutable) {
            return new List<Layoutable>(){ layoutable };
        }
        public Layoutable firstLine(Layoutable layoutable) {
            return this.lines(layoutable).Head();
        }
        public Layoutable lastLine(Layoutable layoutable) {
            return this.lines(layoutable).Last();
        }
        /// <summary>
        /// Converts the first line's centerline into the target's coordinates by adding the top
        /// padding of each container from the line up to and including the target; a centerline of
        /// 8 under a parent with top padding 2 inside a target with top padding 3 gives 13.
        /// </summary>
        public virtual double firstLineCenterline(Layoutable layoutable) {
            var fl = this.firstLine(layoutable);
            if (fl != null) {
                var cl = fl.centerline;
                var c = fl as Layoutable;
                while (c != null && c != layoutable) {
                    c = c.container;
                    if (c != null) { cl += c.padding.top; }
                }
                // A null here means the walk passed the root without meeting the target, so the
                // first line was not inside it and 0 is returned after the debug check.
                if (c != null) {
                    return cl;
                } else {
                    Assert.DebugFalse();
                    return 0;
                }
            } else {
                return 0;
            }
        }
        /// <summary>
        /// Mirrors firstLineCenterline for the bottom side, adding each container's bottom padding
        /// to the last line's centerlineBottom.
        /// </summary>
        public double lastLineCenterlineBottom(Layoutable layoutable) {
            var fl = this.lastLine(layoutable);
            if (fl != null) {
                var cl = fl.centerlineBottom;
                var c = fl as Layoutable;
                while (c != null && c != layoutable) {
                    c = c.container;
                    if (c != null) { cl += c.padding.bottom; }
                }
                if (c != null) {
                    return cl;
                } else {
                    Assert.DebugFalse();
                    return 0;
                }
            } else {
                return 0;
            }
        }
        /// <summary>
        /// Fits the target into the line container's current line and stores the resulting info on
        /// the target.
        /// </summary>
        public virtual LineLayout.Info fitLine(LineLayout.Context lineContext, Layoutable target) {
            var lc = lineContext.lineContainer;
            var line = lc.currentLine;
            var element = new LineLayout.LayoutElement(new List<Layoutable>(){ target });
            LineLayout.Info info = null;
            // The first attempt passes false to addElement, while the fallback on a new line
            // passes true.
            if (line.addElement(element, false)) {
                info = LineLayout.Info.apply(lc, line, element);
            } else {
                // A target that does not fit is split only when it offers at least two breakable
                // elements; the base composer offers none, so base targets always go to a new
                // line.
                var breakables = target.lineBreakableElements(lineContext);
                if (breakables.Count >= 2) {
                    // Each piece is then fitted on its own through its own line composer, and the
                    // per-piece infos are combined into one.
                    target.invalidateLayout(); // request to measure layout
                    var infos = new List<LineLayout.Info>();
                    foreach (var b in breakables) {
                        infos.Add(b.layoutable.fitLine(lineContext));
                    }
                    info = LineLayout.Info.apply(lc, infos);
                } else {
                    // With fewer than two pieces the target goes whole onto a fresh line.
                    var newLine = lc.newLine();
                    newLine.addElement(element, true);
                    info = LineLayout.Info.apply(lc, newLine, element);
                }
            }
            // A broken fit invalidates the target's measure so that it is measured again for its
            // new shape.
            if (info != null && info is LineLayout.BrokenFitInfo) {
                target.setMeasureInvald(); // request to measure
            }
            target.lineLayoutInfo = info;
            return info;
        }
        /// <summary>
        /// Returning an empty list means the base composer never splits a target.
        /// </summary>
        public virtual List<Element> lineBreakableElements(LineLayout.Context lineContext, Layoutable target) {
            return new List<Element>();
        }
        /// <summary>
        /// Shared composer instances that layoutables can reference instead of creating their own.
        /// </summary>
        public static readonly LineComposer defaultComposer = new LineComposer();
        public static readonly LineComposer multiLineContainer = new MultiLineComposer();
        public static readonly LineComposer lineFlowComposer = new LineFlowComposer();
        public static readonly LineComposer lineBreakComposer = new LineBreakComposer();
    }
    /// <summary>
    /// Concatenates the lines of the auto-positioned parts in order; parts with a position spec
    /// contribute no lines, and a node without auto parts has an empty line list.
    /// </summary>
    public class MultiLineComposer:LineComposer {
        public override List<Layoutable> lines(Layoutable layoutable) {
            var result = new List<Layoutable>();
            foreach (var p in layoutable.autoPositionParts) {
                result.AddRange(p.lines);
            }
            return result;
        }
    }
    /// <summary>
    /// Subclasses pick an inner layoutable whose lines are reported; when they return null the
    /// target itself is its only line.
    /// </summary>
    public abstract class WrapLineComposer:LineComposer {
        protected abstract Layoutable lineContainer(Layoutable target);
        public override List<Layoutable> lines(Layoutable layoutable) {
            var c = this.lineContainer(layoutable);
            if (c != null) {
                return c.lines;
            } else {
                return new List<Layoutable>(){ layoutable };
            }
        }
    }
}
