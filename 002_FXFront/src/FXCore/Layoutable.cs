/*
 * Represents one node of a layout tree and holds the results that measuring and positioning
 * produce for it, while handing the actual work to collaborators: the source supplies the
 * hierarchy and part lists, the composer computes measures, sizes and child positions, and the
 * line composer decides how the node splits into lines. Measure results (size, margin, padding,
 * font, centerline, baseline, width bound, line info) live in a lazily created Measure object, and
 * the position lives in a separate layout record guarded by its own valid flag. Invalidation
 * clears this state and climbs through container.invalidate with InvalidPart reasons, stopping at
 * the first ancestor that is already invalid, while invalidateTree and forceInvalidateParts walk
 * downwards instead. measure and layout only call into the composer while the matching state is
 * invalid.
 */
using System;
using System.Collections.Generic;
using CSExtension;
using Newtonsoft.Json;

namespace FXCore {
    using Element = LineLayout.Element;
    public abstract class Layoutable {
        // MARK: - -----------------------------------------
        // MARK: - Abstract layout element
        // MARK: - -----------------------------------------
        public readonly TLayoutableSource source;
        /// <summary>
        /// Computes measures, child positions and layout for this node; every measure, layout and
        /// child-position call below is forwarded to it.
        /// </summary>
        public readonly Composer composer;
        /// <summary>
        /// Answers the line questions (lines, first and last line centerlines, line fitting and
        /// breakable elements) for this node.
        /// </summary>
        public readonly LineComposer lineComposer;
        protected Layoutable(TLayoutableSource source, Composer composer, LineComposer lineComposer) {
            this.source = source;
            this.composer = composer;
            // A null line composer falls back to the shared default, which treats the node as a
            // single line, so the line members can always dereference this field.
            this.lineComposer = lineComposer ?? LineComposer.defaultComposer;
            // Starts with an all-null spec, so positionSpecified and widthSpecified are false
            // until a spec is assigned through the setters below.
            this.measureSpec = new Measure.Spec(null, null, null, null, null, null);
        }
        // MARK: - Hierarchy
        public Layoutable container => source.getContainer();
        /// <summary>
        /// Both container and parts are read from the source on every access rather than being
        /// cached here.
        /// </summary>
        public List<Layoutable> parts => source.getParts();
        /// <summary>
        /// Returns the chain from this node (when includeSelf is true) up to the root, nearest
        /// first; a node with no container yields just itself, or an empty list when includeSelf is
        /// false.
        /// </summary>
        public List<Layoutable> containers(bool includeSelf = true) {
            var result = new List<Layoutable>();
            if (includeSelf) { result.Add(this); }
            for (var c = container; c != null; c = c.container) { result.Add(c); }
            return result;
        }
        // MARK: Auto-position parts
        private List<Layoutable> __autoPositionParts; // need to reset for each measure
        private List<Layoutable> __nonAutoPositionParts; // need to reset for each measure
        private List<Layoutable> __autoPositionMeasureParts; // need to reset for each measure
        /// <summary>
        /// Clearing to null makes each cached getter ask the source again on its next read.
        /// </summary>
        public void resetAutoParts() {
            this.__autoPositionParts = null;
            this.__nonAutoPositionParts = null;
            this.__autoPositionMeasureParts = null;
        }
        public List<Layoutable> autoPositionParts {
            get {
                if (this.__autoPositionParts == null) {
                    this.__autoPositionParts = this.source.getAutoPositionParts();
                }
                return this.__autoPositionParts;
            }
        }
        // MARK: Filter Auto-position parts
        public static bool hasNonAutoPosition(List<Layoutable> pts) {
            // True when at least one of the given parts carries a position spec.
            return pts.Exists(l => !l.isAutoPosition);
        }
        public static List<Layoutable> filterAutoPositionParts(List<Layoutable> pts) {
            return pts.FindAll(p => p.isAutoPosition);
        }
        //MARK: Non-AutoPositionParts
        public static List<Layoutable> partsExcluding(List<Layoutable> pts, List<Layoutable> exclusions) {
            // Keeps every part that is not in exclusions; Contains walks the exclusion list for
            // each part, so the cost grows with the product of both lengths.
            return pts.FindAll(p => !exclusions.Contains(p));
        }
        /// <summary>
        /// Parts with a position spec, derived from parts and autoPositionParts and cached until
        /// resetAutoParts.
        /// </summary>
        public List<Layoutable> nonAutoPositionParts {
            get {
                if (this.__nonAutoPositionParts == null) {
                    var ps = parts;
                    var aps = autoPositionParts;
                    // Equal counts are read as all parts being auto-positioned, giving an empty
                    // list; no auto parts means the list returned by parts is stored itself rather
                    // than a filtered copy; otherwise the auto parts are removed, so parts [a, b,
                    // c] with auto parts [a, c] give [b].
                    if (ps.Count == aps.Count) {
                        this.__nonAutoPositionParts = new List<Layoutable>();
                    } else if (aps.IsEmpty()) {
                        this.__nonAutoPositionParts = ps;
                    } else {
                        this.__nonAutoPositionParts = Layoutable.partsExcluding(ps, aps);
                    }
                }
                return this.__nonAutoPositionParts;
            }
        }
        //MARK: Layoutables whose size is to be included in measuring getContentMeasure
        public List<Layoutable> autoPositionMeasureParts {
            get {
                // The source decides which parts count toward the content measure; the debug check
                // guards the call because the list comes only from the source.
                if (this.__autoPositionMeasureParts == null) {
                    Assert.Debug(this.source != null);
                    this.__autoPositionMeasureParts = this.source.getAutoPositionMeasureParts();
                }
                return this.__autoPositionMeasureParts;
            }
        }
        // MARK: Line breakable
        public bool lineBreakableAfter { get; private set; } = false;
        /// <summary>
        /// Both break flags can only be set to true here; no member shown clears them again.
        /// </summary>
        public void setLineBreakableAfter() {
            this.lineBreakableAfter = true;
        }
        public bool lineBreakableBefore { get; private set; } = false;
        public void setLineBreakableBefore() {
            this.lineBreakableBefore = true;
        }
        // MARK: Touch padding measure
        public virtual void measureTouchPadding(Layout.Context context) {
            // Touch padding is measured only for sources that are a View; any other source leaves
            // this a no-op unless a subclass overrides it.
            var view = this.source as View;
            if (view != null) {
                view.measureTouchPadding(context);
            }
        }
        // MARK: - Apply layout
        // MARK: Layout offset
        private Layout __layout;
        /// <summary>
        /// Clears the stored layout record; initLayout calls this when a new layout begins.
        /// </summary>
        public void resetLayout() {
            this.__layout.reset();
        }
        public void setLayoutPosition(Position pos) {
            this.__layout.position = pos;
        }
        // MARK: - Invalidation
        // MARK: Control
        public virtual void invalidate(Layout.InvalidReason reason) {
            // The source is notified only on the transition from fully valid to invalid, so
            // repeated invalidations of an already invalid node do not call onInvalidate again.
            var oldInvalid = this.invalid;
            this.invalidateGeneric(reason);
            if (!oldInvalid) {
                this.source.onInvalidate(reason);
            }
        }
        /// <summary>
        /// Layout starts invalid, so position reads assert until a position has been set or a
        /// layout pass has run.
        /// </summary>
        private bool __invalidLayout = true;
        public bool invalidLayout => this.__invalidLayout;
        public bool validLayout => !this.__invalidLayout;
        /// <summary>
        /// Writing a position goes through here, so the first write after clearLayout resets the
        /// record before the new position is stored, and later writes in the same pass keep it.
        /// </summary>
        public void initLayout() {
            if (this.invalidLayout) {
                this.resetLayout();
                this.__invalidLayout = false;
            }
        }
        public void clearLayout() {
            this.__invalidLayout = true;
        }
        /// <summary>
        /// Shorthands for the three reasons: full self invalidation, layout-only self invalidation,
        /// and a downward sweep over all parts.
        /// </summary>
        public void invalidate() { this.invalidate(Layout.InvalidSelf); }
        public void invalidateLayout() { this.invalidate(Layout.InvalidLayoutSelf); }
        public void invalidateParts() { this.invalidate(Layout.ForceInvalidateParts); }
        // MARK: Query
        public bool invalid => this.invalidMeasure || this.invalidLayout;
        // MARK: Implementation
        private void invalidateGeneric(Layout.InvalidReason reason) {
            // Each upward case stops when this node is already invalid in the relevant sense,
            // which keeps the climb to the root short when ancestors were invalidated earlier.
            switch (reason.type) {
                case Layout.InvalidReason.IType.invalidSelf:
                    // Clears both measure and layout and tells the container that a part changed
                    // its measure, so the container also drops its measure and passes the same
                    // request upward.
                    if (!this.invalid) {
                        this.clearMeasure();
                        this.clearLayout();
                        if (this.container != null) {
                            this.container.invalidate(new Layout.InvalidPart(this, layoutOnly: false));
                        }
                    }
                    break;
                case Layout.InvalidReason.IType.invalidLayoutSelf:
                    // Only the layout is cleared here; the measure stays valid and the container
                    // is asked to redo its layout only.
                    if (!this.invalidLayout) {
                        this.clearLayout();
                        if (this.container != null) {
                            this.container.invalidate(new Layout.InvalidPart(this, layoutOnly: true));
                        }
                    }
                    break;
                case Layout.InvalidReason.IType.invalidPart:
                    // An invalidPart type must arrive as an InvalidPart object; anything else only
                    // trips the debug assertion and changes nothing.
                    if (reason is Layout.InvalidPart) {
                        // A layout-only part change repeats the layout-only self case, and a
                        // measure change repeats the full self case, so each level passes the same
                        // kind of request up to its own container.
                        if ((reason as Layout.InvalidPart).layoutOnly) {
                            if (!this.invalidLayout) {
                                this.clearLayout();
                                if (this.container != null) {
                                    this.container.invalidate(new Layout.InvalidPart(this, layoutOnly: true));
                                }
                            }
                        } else {
                            // The guard tests the combined invalid flag, so a node whose layout
                            // alone is already invalid keeps its measure and does not pass the
                            // request further up.
                            if (!this.invalid) {
                                this.clearMeasure();
                                this.clearLayout();
                                if (this.container != null) {
                                    this.container.invalidate(new Layout.InvalidPart(this, layoutOnly: false));
                                }
                            }
                        }
                    } else {
                        Assert.DebugFalse();
                    }
                    break;
                // Unlike the other cases this one does not notify the container; it clears this
                // node if still valid and then pushes the same reason down to every part, whatever
                // their current state.
                case Layout.InvalidReason.IType.forceInvalidateParts:
                    if (!this.invalid) {
                        this.clearMeasure();
                        this.clearLayout();
                    }
                    foreach (var p in this.parts) {
                        p.invalidateParts();
                    }
                    break;
                // Unknown reason types are ignored without clearing anything.
                default:
                    return;
            }
        }
        /// <summary>
        /// Unconditionally drops measure and layout on this node and all descendants, without
        /// notifying containers or the source, unlike invalidate.
        /// </summary>
        public void invalidateTree() {
            this.clearMeasure();
            this.clearLayout();
            foreach (var layoutable in this.parts) {
                layoutable.invalidateTree();
            }
        }
        // MARK: - -----------------------------------------
        // MARK: - Measure
        // MARK: - -----------------------------------------
        public Measure.Spec measureSpec { get; private set; }
        /// <summary>
        /// Marks the measure stale while keeping the Measure object, so the existing results stay
        /// readable until the next measure replaces them.
        /// </summary>
        public void setMeasureInvald() { this.__measureInvalid = true; }
        public void resetMeasureInvald() {
            Assert.Debug(this.__measure != null);
            this.__measureInvalid = false;
        }
        /// <summary>
        /// The measure counts as invalid either when no Measure object exists or when this flag is
        /// set; clearing the flag needs a Measure to exist, as the debug check in
        /// resetMeasureInvald shows.
        /// </summary>
        private bool __measureInvalid = true;
        public bool invalidMeasure =>this.__measure == null || this.__measureInvalid;
        public bool validMeasure => !this.invalidMeasure;
        // MARK: - Evaluate
        //MARK: Result
        public bool measureDefined => this.__measure != null;
        /// <summary>
        /// Created on demand by any result setter and dropped as a whole by clearMeasure, which
        /// discards size, margin, padding, font, centerlines, width bound and line info together.
        /// </summary>
        private Measure __measure;
        public Measure measureResult => this.__measure;
        private void initMeasure() {
            if (this.__measure == null) {
                this.__measure = new Measure();
            }
        }
        /// <summary>
        /// Because this sets the Measure to null, invalidMeasure reports true regardless of the
        /// flag until the next measure recreates it.
        /// </summary>
        private void clearMeasure() { this.__measure = null; }
        // MARK: - Apply size
        // MARK: measure
        public void applyContentMeasure(Layout.Context context, Size _size, Margin? _margin = null, Font? f = null, double _centerline = 0, double _baseline = -1e+07) {
            // Combines the content size computed by the composer with padding, spec sizes, margins
            // and line metrics into this node's final measure, then marks the measure valid.
            this.initMeasure();
            // Without a context no spec sizes are consulted and the minimum is an empty size.
            var asz = context == null ? new Size() : this.composer.measureMinSpecSize(context, this);
            // A positive minimum height implies a centerline at 60% of that height; for example a
            // minimum height of 30 gives 18, and it is only used if larger than the caller's
            // centerline.
            var hcl = asz.height > 0 ? 0.6 * asz.height : 0.0;
            // Padding is added to the content size so that size holds the outer box; padding has
            // to be in place in the Measure before this call.
            var grsz = _size + this.padding;
            var sz = grsz.max(asz);
            this.size = sz;
            // When the composer returns an explicit spec size it is combined with the computed
            // size through max, so the spec can only enlarge the result.
            if (context != null) {
                var mmsz = this.composer.measureSpecSize(context, this);
                if (mmsz.HasValue) {
                    grsz = mmsz.Value;
                    this.size = grsz.max(sz);
                }
            }
            // The caller's margin is reduced per side by the padding and floored at zero: a left
            // margin of 10 with left padding 4 becomes 6, and with left padding 12 it becomes 0.
            if (_margin.HasValue) {
                var m = _margin.Value;
                var p = this.padding;
                this.margin = new Margin(
                    Math.Max(0, m.left - p.left),
                    Math.Max(0, m.top - p.top),
                    Math.Max(0, m.right - p.right),
                    Math.Max(0, m.bottom - p.bottom)
                );
            }
            if (f.HasValue) {
                this.font = f.Value;
            }
            // Both centerline and baseline are shifted by the top padding because they are
            // measured from the outer top edge.
            this.centerline = Math.Max(_centerline, hcl) + this.padding.top;
            // The default baseline of -1e+07 lies below any usual centerline, so it normally falls
            // through to the next branch; a baseline is taken from the caller only when it is at
            // or past the caller's centerline.
            if (_baseline >= _centerline) {
                this.baseline = _baseline + this.padding.top;
            } else if (this.baseline < this.centerline) {
                // A baseline already at or past the new centerline is kept; otherwise it is
                // derived from the font size, so a font must be set here or font.Value throws.
                this.baseline = this.centerline + Measure.baselineOffest(this.font.Value.size);
            }
            // Marks the measure valid; this is the last step so that a throw above leaves the
            // measure flagged as invalid.
            this.resetMeasureInvald();
        }
        /// <summary>
        /// Only replaces the size of an already valid measure, keeping margin, font, centerline and
        /// baseline; unlike applyContentMeasure it does not consult the composer's spec size.
        /// </summary>
        public void resizeContentMeasure(Layout.Context context, Size _size) {
            Assert.Debug(!this.__measureInvalid);
            var asz = context == null ? new Size() : this.composer.measureMinSpecSize(context, this);
            var grsz = _size + this.padding;
            var sz = grsz.max(asz);
            this.size = sz;
        }
        // MARK: - -----------------------------------------
        // MARK: - Layout
        // MARK: - -----------------------------------------
        // MARK: User custom
        public virtual void measureStyle(Layout.Context context) { }
        // MARK: - Query
        //MARK: Specs
        public Position.Spec positionSpec { get { return this.measureSpec.positionSpec; } set { this.measureSpec.position = value; } }
        public Size.Spec sizeSpec { get { return this.measureSpec.sizeSpec; } set { this.measureSpec.size = value; } }
        public Size.Spec minSizeSpec { get { return this.measureSpec.minSizeSpec; } set { this.measureSpec.minSize = value; } }
        public Measure.Unit widthBoundSpec { get { return this.measureSpec.widthBoundSpec; } set { this.measureSpec.widthBound = value; } }
        public Padding.Spec? paddingSpec => this.measureSpec.paddingSpec;
        public void setPaddingSpec(Padding.Spec pspec) {
            this.measureSpec.padding = pspec;
        }

        public Margin.Spec? marginSpec => this.measureSpec.marginSpec;
        public void setMarginSpec(Margin.Spec mspec) {
            this.measureSpec.margin = mspec;
        }
        public Font.Style? fontStyleSpec => this.measureSpec.fontStyleSpec;
        public Composer.AlignSpec? alignSpec => this.measureSpec.alignSpec;
        public Composer.OverflowAlignSpec? overflowAlignSpec => this.measureSpec.overflowAlignSpec;
        public LineSpec? lineSpec => this.measureSpec.lineStyleSpec;
        public StyleSpec.LineStyle? lineStyle => this.lineSpec.HasValue ? (StyleSpec.LineStyle?)this.lineSpec.Value.style : null;
        //MARK: -
        // MARK: Pre-measure
        protected void preMeasureMargin(Layout.Context context) {
            // The margin starts at zero and is replaced only when a margin spec exists, so a node
            // without a spec never keeps a margin from an earlier pass.
            this.margin = new Margin();
            if (this.marginSpec.HasValue) {
                margin = this.marginSpec.Value.measure(context, this);
            }
        }
        /// <summary>
        /// Any non-null size spec counts as a specified width here.
        /// </summary>
        public bool widthSpecified => this.sizeSpec != null;
        /// <summary>
        /// Asks recursively whether some descendant without a size spec needs its parent's width; a
        /// node with a size spec stops the search, and a node without parts returns false.
        /// </summary>
        public bool requireParentWidth {
            get {
                if (this.widthSpecified) { return false; }
                return this.parts.Exists(p => p.requireParentWidth);
            }
        }
        public bool positionSpecified => this.positionSpec != null;
        public bool isAutoPosition => !this.positionSpecified;
        // MARK: Result
        public Size? getSize() {
            // Returns null instead of asserting when nothing has been measured, for callers that
            // need to test first.
            if (this.__measure != null) {
                return this.__measure.size;
            } else {
                return null;
            }
        }
        /// <summary>
        /// Reading before any measure exists trips the debug assertion and yields an empty size;
        /// writing creates the Measure on demand.
        /// </summary>
        public Size size {
            get {
                if (this.__measure != null) {
                    return this.__measure.size;
                } else {
                    Assert.DebugFalse();
                    return new Size();
                }
            }
            set {
                this.initMeasure();
                this.__measure.size = value;
            }
        }
        public double width {
            get { return this.size.width; }
            set {
                this.initMeasure();
                this.__measure.size.width = value;
            }
        }
        public double height {
            get { return this.size.height; }
            set {
                this.initMeasure();
                this.__measure.size.height = value;
            }
        }
        /// <summary>
        /// Content values remove the padding from the outer size, and the content origin sits at
        /// the padding's top-left corner.
        /// </summary>
        public Size contentSize => this.size - this.padding;
        public double contentWidth => this.contentSize.width;
        public double contentHeight => this.contentSize.height;
        public Position contentOffset => new Position(this.padding.left, this.padding.top);
        public double contentOffset_x => this.padding.left;
        public double contentOffset_y => this.padding.top;
        public Margin margin {
            get {
                if (this.__measure != null) {
                    return this.__measure.margin;
                } else {
                    Assert.DebugFalse();
                    return new Margin();
                }
            }
            set {
                this.initMeasure();
                this.__measure.margin = value;
            }
        }
        public Padding padding {
            get {
                if (this.__measure != null) {
                    return this.__measure.padding;
                } else {
                    Assert.DebugFalse();
                    return new Padding();
                }
            }
            set {
                this.initMeasure();
                this.__measure.padding = value;
            }
        }
        /// <summary>
        /// The getter asserts whenever no font is stored, even though it returns null, so
        /// getFontSize also asserts before returning 0 in that case.
        /// </summary>
        public Font? font {
            get {
                if (this.__measure != null && this.__measure.font.HasValue) {
                    return this.__measure.font.Value;
                } else {
                    Assert.DebugFalse();
                    return null;
                }
            }
            set {
                this.initMeasure();
                this.__measure.font = value;
            }
        }
        public double getFontSize() {
            if (this.font.HasValue) {
                return this.font.Value.size;
            } else {
                return 0;
            }
        }
        // MARK: - Other result
        // MARK: Centerline
        public double centerline {
            get {
                if (this.__measure != null) {
                    return this.__measure.centerline;
                } else {
                    Assert.DebugFalse();
                    return 0;
                }
            }
            set {
                this.initMeasure();
                this.__measure.centerline = value;
            }
        }
        /// <summary>
        /// Distance from the centerline to the bottom edge; the marginal variants extend both
        /// distances by the top and bottom margins.
        /// </summary>
        public double centerlineBottom => this.height - this.centerline;
        public double marginalCenterline => this.centerline + this.margin.top;
        public double marginalCenterlineBottom => this.centerlineBottom + this.margin.bottom;
        // MARK: Baseline
        public double baseline {
            get {
                if (this.__measure != null) {
                    return this.__measure.baseline;
                } else {
                    Assert.DebugFalse();
                    return 0;
                }
            }
            set {
                this.initMeasure();
                this.__measure.baseline = value;
            }
        }
        // MARK: Width bound
        public double? widthBound {
            get {
                if (this.__measure != null) {
                    return this.__measure.widthBound;
                } else {
                    Assert.DebugFalse();
                    return null;
                }
            }
            set {
                this.initMeasure();
                this.__measure.widthBound = value;
            }
        }
        /// <summary>
        /// A bound of 200 with horizontal padding 10 gives 190; without a bound a width of 1e+06
        /// minus the padding is used.
        /// </summary>
        public double contentWidthBound {
            get {
                double? wb = this.widthBound;
                if (wb.HasValue) {
                    return wb.Value - this.padding.leftRight;
                } else {
                    return 1e+06 - this.padding.leftRight;
                }
            }
        }
        //MARK: Line
        public LineLayout.Info lineLayoutInfo {
            // Unlike the other result getters this returns null silently when no Measure exists.
            get {
                if (this.__measure != null) {
                    return this.__measure.lineLayoutInfo;
                } else {
                    return null;
                }
            }
            set {
                this.initMeasure();
                this.__measure.lineLayoutInfo = value;
            }
        }
        /// <summary>
        /// Cached line info is only valid for the line container it was computed in.
        /// </summary>
        public LineLayout.Info getLineLayoutInfo(LineLayout.LineContainer lineContainer) {
            if (this.lineLayoutInfo != null) {
                // On a mismatch the cached info is dropped, so a later read without a container
                // check also sees null.
                if (this.lineLayoutInfo.lineContainer == lineContainer) {
                    return this.lineLayoutInfo;
                } else {
                    // line container mismatched so reset
                    this.lineLayoutInfo = null;
                    return null;
                }
            } else {
                return null;
            }
        }
        /// <summary>
        /// Stored only through setTopBottomCenterline; the second value is whatever the caller
        /// passes as bottomCenterlineBottom.
        /// </summary>
        public (double topCenterline, double bottomCenterline)? topBottomCenterline {
            get {
                if (this.__measure != null) {
                    return this.__measure.topBottomCenterline;
                } else {
                    Assert.DebugFalse();
                    return null;
                }
            }
        }
        public void setTopBottomCenterline(double topCenterline, double bottomCenterlineBottom) {
            this.initMeasure();
            this.__measure.topBottomCenterline = (topCenterline, bottomCenterlineBottom);
        }
        // MARK: - Closure
        public void measure(Layout.Context context) {
            // The composer is called only while the measure is invalid, so repeated calls after a
            // successful measure do nothing.
            if (this.invalidMeasure) {
                this.composer.measure(context, this);
            }
        }
        // MARK: Measuring
        public double? measureWidthBoundOf(Layout.Context context, Layoutable part) {
            // Delegates to the composer, which decides the width bound this node grants to one of
            // its parts.
            return this.composer.measureWidthBoundOf(context, this, part);
        }
        // MARK: Position / Offset
        public Position position {
            // Reading needs a valid layout; setting goes through initLayout, which makes the
            // layout valid.
            get {
                if (this.validLayout) {
                    return this.__layout.position;
                } else {
                    Assert.DebugFalse();
                    return new Position();
                }
            }
            set {
                this.initLayout();
                this.setLayoutPosition(value);
            }
        }
        /// <summary>
        /// Returns null instead of asserting when the layout is invalid.
        /// </summary>
        public Position? getPosition() {
            if (this.validLayout) {
                return this.__layout.position;
            } else {
                return null;
            }
        }
        public double x => this.position.x;
        public double y => this.position.y;
        // MARK: Child position
        public void setChildPosition(Layoutable child, double _x, double _y) {
            this.setChildPosition(child, new Position(_x, _y));
        }
        public void setChildPosition(Layoutable child, Position pos = default) {
            this.composer.setChildPosition(this, child, pos);
        }
        public Position childContentPosition(Layoutable child) {
            return this.composer.childContentPosition(this, child);
        }
        // MARK: Position between Layoutables
        public Position positionOf(Layoutable l) {
            // Adds up the positions of l and each of its ancestors below this node, giving the
            // offset of l within this node; l equal to this gives the zero position.
            var p = new Position();
            var t = l;
            for (; t != null && t != this; t = t.container) {
                p += t.position;
            }
            // Reaching null means this node is not an ancestor of l; the debug check fires and the
            // zero position is returned.
            if (t != null) {
                return p;
            } else {
                Assert.DebugFalse();
                return new Position();
            }
        }
        public Rect boundRect => new Rect(this.position, this.size);
        //MARK: Layout
        public void layout(Layout.Context context) {
            // The composer is called only while the layout is invalid.
            if (this.invalidLayout) {
                this.composer.layout(context, this);
            }
        }
        // MARK: - -----------------------------------------
        // MARK: - Line management
        // MARK: - -----------------------------------------
        public List<Layoutable> lines => this.lineComposer.lines(this);
        /// <summary>
        /// The line members below forward to the line composer with this node as the target, so
        /// replacing lineComposer changes all of them together.
        /// </summary>
        public Layoutable firstLine => this.lineComposer.firstLine(this);
        public Layoutable lastLine => this.lineComposer.lastLine(this);
        public double firstLineCenterline => this.lineComposer.firstLineCenterline(this);
        public double lastLineCenterlineBottom => this.lineComposer.lastLineCenterlineBottom(this);
        /// <summary>
        /// Fitting stores the resulting info on this node as lineLayoutInfo and may mark its layout
        /// or measure invalid.
        /// </summary>
        public LineLayout.Info fitLine(LineLayout.Context lineContext) {
            return this.lineComposer.fitLine(lineContext, this);
        }
        public List<Element> lineBreakableElements(LineLayout.Context lineContext) {
            return this.lineComposer.lineBreakableElements(lineContext, this);
        }
        // MARK: - -----------------------------------------
    }

} // FXCore
