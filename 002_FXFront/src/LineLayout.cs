/*
 * Lays out elements in lines that must fit within a width bound. Context creates one LineContainer
 * on first use and gives it the width bound. The container starts with one empty Line and appends
 * further lines; each Line takes an element only if its width fits the space left, and re-measures
 * itself after every addition. An element's LineComposer decides where it goes: plain elements
 * land whole on the current line or a new one, while a LayoutElement that fits nowhere whole is
 * split into its parts, which are fitted one by one. Each fit returns an Info that records the
 * lines and elements used and reports the size, position and centerline of the result.
 */
using System;
using System.Collections.Generic;
using CSExtension;

namespace FXCore {
  /// <summary>
  /// Serves only to group the nested types below; it declares no fields of its own.
  /// </summary>
  public struct LineLayout {
    /// <summary>
    /// Keeps a typed reference back to its Element, so code that holds only the layoutable can
    /// reach the element without casting its source.
    /// </summary>
    public class ElementLayoutable  : Layoutable {
      public readonly Element element;

      public ElementLayoutable(Element element, Composer composer, LineComposer lineComposer)
        : base(element, composer, lineComposer) {
        this.element = element;
      }
    }

    /// <summary>
    /// Base of everything that can sit on a Line; each instance builds its own ElementLayoutable
    /// when constructed, and its line is assigned later by Line.addElement or addAllElements.
    /// </summary>
    public abstract class Element : TLayoutableSource {
      public readonly ElementLayoutable elementLayoutable;

      public abstract List<Layoutable> getParts();

      /// <summary>
      /// A null composer falls back to Composer.defaultComposer, and a null line composer falls
      /// back to this class's __LineComposer, which places the element whole; TextElement relies on
      /// that default by passing null.
      /// </summary>
      protected Element(Composer composer = null, LineComposer lineComposer = null) {
        elementLayoutable = new ElementLayoutable(this,
                                                  composer ?? Composer.defaultComposer,
                                                  lineComposer ?? __LineComposer.instance);
      }

      // protocol: TLayoutableSource: begin
      public Layoutable layoutable => elementLayoutable;

      /// <summary>
      /// Needs the element to be on a Line already, because line stays null until Line.addElement
      /// assigns it.
      /// </summary>
      public virtual Layoutable getContainer() => line.layoutable;

      /// <summary>
      /// When every part is auto-positioned, the list from getParts is returned as is; filtering
      /// happens only when at least one part is not auto-positioned.
      /// </summary>
      public virtual List<Layoutable> getAutoPositionParts() { // same as line
        List<Layoutable> parts = getParts();
        return Layoutable.hasNonAutoPosition(parts) ? Layoutable.filterAutoPositionParts(parts) : parts;
      }

      /// <summary>
      /// Measures with the layoutable's autoPositionParts rather than calling getAutoPositionParts
      /// again.
      /// </summary>
      public virtual List<Layoutable> getAutoPositionMeasureParts() {
        return layoutable.autoPositionParts;
      }

      public virtual void onInvalidate(Layout.InvalidReason reason) {
      }

      public virtual bool isNested => false;
      // protocol: TLayoutableSource: end

      Line __line;
      /// <summary>
      /// The setter rejects null in debug builds, so once placed, an element cannot be detached
      /// from its line through this property.
      /// </summary>
      public Line line {
        get => __line;
        set {
          Assert.Debug(value != null);
          __line = value;
        }
      }

      /// <summary>
      /// The default fitting width is the full layoutable width; TextElement overrides it with the
      /// width that excludes trailing spaces.
      /// </summary>
      public virtual double fitWidth => layoutable.width;

      /// <summary>
      /// Returns null by default; LayoutElement overrides it to give the absolute position of one
      /// of its parts.
      /// </summary>
      public virtual Position? positionFor(Layoutable l) => null;

      class __LineComposer: LineComposer {
        public static readonly LineComposer instance = new __LineComposer();

        /// <summary>
        /// Tries the current line with the width check first; if the element does not fit, it opens
        /// a new line and forces the element in, so an element wider than the whole bound still
        /// gets a line of its own. Either way it returns a SelfFitInfo; a target whose source is
        /// not an Element yields null.
        /// </summary>
        public override Info fitLine(Context lineContext, Layoutable target) {
          var element = target.source as Element;
          if (element != null) {
            LineContainer lineContainer = lineContext.lineContainer;
            Line currentLine = lineContainer.currentLine;
            if (currentLine.addElement(element)) {
              return Info.apply(lineContainer, currentLine, element);
            } else {
              Line newLine = lineContainer.newLine();
              newLine.addElement(element, true);
              return Info.apply(lineContainer, newLine, element);
            }
          } else {
            Assert.DebugFalse();
            return null;
          }
        }
      } // __LineComposer
    } // Element

    /// <summary>
    /// Groups several layoutables that are measured as one horizontal run and placed on a line as a
    /// unit when possible, or split across lines otherwise.
    /// </summary>
    public class LayoutElement : Element {
      public struct SubLayoutInfo {
        public readonly Layoutable layoutable;
        public readonly Position position; // relative position of l in target

        /// <summary>
        /// When no position is given, the default Position value is used.
        /// </summary>
        public SubLayoutInfo(Layoutable layoutable, Position position = new Position()) {
          this.layoutable = layoutable;
          this.position = position;
        }
      }

      /// <summary>
      /// Holds one recorded offset per child. The constructor fills it with one default-position
      /// entry per layoutable, beginLayout empties it, and setChildPosition refills it during
      /// layout.
      /// </summary>
      List<SubLayoutInfo> __layoutableInfos;
      /// <summary>
      /// The fixed child list, kept in constructor order, which getParts, contains and the count
      /// check in endLayout use.
      /// </summary>
      List<Layoutable> __layoutables;

      public LayoutElement(List<Layoutable> layoutables)
        : base(__Composer.instance, __LineComposer.instance) {
        // The recorded offsets are built from the given list first, and the child list is then
        // taken from those records, so both lists share one order.
        __layoutableInfos = layoutables.Map(l => new SubLayoutInfo(l));
        __layoutables = __layoutableInfos.Map(li => li.layoutable);

        Assert.Debug(layoutables.NonEmpty());

        // The group's own content size comes from measuring the children side by side; the font is
        // taken from the first child, so the list must not be empty.
        var (size, margin, centerline) = Measure.horizontal(layoutables);
        layoutable.applyContentMeasure(null, size, margin, layoutables.Head().font, centerline);
      }

      public List<Layoutable> layoutables => __layoutables;

      void clearLayoutInfos() {
        __layoutableInfos = new List<SubLayoutInfo>();
      }

      /// <summary>
      /// Scans the records in order and matches by reference, returning the first match or null
      /// when the child has no recorded position.
      /// </summary>
      SubLayoutInfo? subLayoutInfo(Layoutable l) {
        foreach (var x in __layoutableInfos) {
          if (x.layoutable == l) {
            return x;
          }
        }
        return null;
      }

      /// <summary>
      /// Only appends, so it does not replace an existing record; setChildPosition checks for an
      /// existing record before calling it.
      /// </summary>
      void setSubLayoutPosition(Layoutable l, Position pos) {
        __layoutableInfos.Add(new SubLayoutInfo(l, pos));
      }

      public override List<Layoutable> getParts() {
        return layoutables;
      }

      /// <summary>
      /// Builds an absolute position by adding three offsets: the line's position in its container,
      /// this element's position within the line, and the child's recorded offset within this
      /// element. It returns null for a child without a record and, in debug builds, asserts when
      /// the element is not on a line.
      /// </summary>
      public override Position? positionFor(Layoutable l) {
        if (line != null) {
          Line __line = line;
          SubLayoutInfo? info = subLayoutInfo(l);
          if (info != null) {
            return __line.layoutable.position + layoutable.position + info.Value.position;
          } else {
            return null; 
          }
        } else {
          Assert.DebugFalse();
          return null;
        }
      }

      public bool contains(Layoutable v) => layoutables.Contains(v);
      /// <summary>
      /// True when every argument is one of the children; with no arguments the result is true.
      /// </summary>
      public bool containsAll(params Layoutable[] vs) {
        foreach (var v in vs) {
          if (!contains(v))
            return false;
        }
        return true;
      }

      // layoutable's subset
      public bool includes(params Layoutable[] vs) {
        var set = new List<Layoutable>(vs);
        foreach (var v in layoutables) {
          if (!set.Contains(v))
            return false;
        }
        return true;
      }

      class __Composer : HorizontalComposer {
        public static readonly __Composer instance = new __Composer();

        /// <summary>
        /// Clears the recorded offsets after the base setup and before any child is positioned, so
        /// offsets from an earlier pass do not linger and the duplicate check in setChildPosition
        /// starts fresh.
        /// </summary>
        protected override void beginLayout(Layout.Context context, Layoutable target) {
          base.beginLayout(context, target);
          var layoutElement = target.source as LayoutElement;
          if (layoutElement != null) {
            layoutElement.clearLayoutInfos();
          } else {
            Assert.DebugFalse();
          }
        }

        /// <summary>
        /// Records each child's offset once per pass; a second position for the same child is
        /// ignored (with a debug assertion), so the first one stays in effect.
        /// </summary>
        public override void setChildPosition(Layoutable target, Layoutable l, Position position) {
          var layoutElement = target.source as LayoutElement;
          if (layoutElement != null) {
            if (layoutElement.subLayoutInfo(l) == null) {
              layoutElement.setSubLayoutPosition(l, position);
            } else {
              Assert.DebugFalse();
            }
          } else {
            Assert.DebugFalse();
          }
        }

        /// <summary>
        /// Returns the offset recorded in this pass; for a child with no record it asserts in debug
        /// builds and returns a default Position.
        /// </summary>
        public override Position childContentPosition(Layoutable target, Layoutable l) {
          var layoutElement = target.source as LayoutElement;
          if (layoutElement != null) {
            SubLayoutInfo? info = layoutElement.subLayoutInfo(l);
            if (info != null) {
              return info.Value.position;
            } else {
              Assert.DebugFalse();
              return new Position();
            }
          } else {
            Assert.DebugFalse();
            return new Position();
          }
        }

        protected override void endLayout(Layout.Context context, Layoutable target) {
          var layoutElement = target.source as LayoutElement;
          if (layoutElement != null) {
            // Checked before the base class finishes: every child must have received exactly one
            // position during the pass.
            Assert.Debug(layoutElement.__layoutableInfos.Count == layoutElement.__layoutables.Count);
          } else {
            Assert.DebugFalse();
          }
          base.endLayout(context, target);
        }
      } // __Composer

      class __LineComposer : LineComposer {
        public static readonly LineComposer instance = new __LineComposer();

        /// <summary>
        /// Works in three stages. First it tries the current line under the width check. If that
        /// fails, it opens a new line and tries again. If the group still does not fit, it fits
        /// each child on its own through that child's own line composer, using the same line
        /// context, and merges the results.
        /// </summary>
        public override Info fitLine(Context lineContext, Layoutable target) {
          var element = target.source as LayoutElement;
          if (element != null) {
            // [a, HL], [c] => ...X([a, HL], [c]) X = newLine() or broken
            LineContainer lineContainer = lineContext.lineContainer;
            Line currentLine = lineContainer.currentLine;

            // (1) self-fit
            if (currentLine.addElement(element)) { // append to current line
              // With one child the placement is reported as a single fit; with two or more it is
              // reported as a BrokenFitInfo over just the current line, so callers see the group
              // as a multi-part result.
              if (element.layoutables.Count == 1) {
                // => element fit in currentLine
                return Info.apply(lineContainer, currentLine, element);
              } else {
                Assert.Debug(element.layoutables.Count >= 2);
                // [a,HL,c] fit broken currentLine
                return Info.apply(lineContainer, new List<Line> {currentLine}, new List<Element> {element});
              }
            }

            // (2) next-self-fit
            Line newLine = lineContainer.newLine();
            // The new line stays in the container even when this attempt fails, so the stage-three
            // parts start fitting on that fresh line.
            if (newLine.addElement(element)) {
              return Info.apply(lineContainer, newLine, element);
            }

            // (3) broken-fit
            var infos = new List<Info>(); // [Self_Info_of_table/bg]
            // Each child may land on the current line or open further lines; the Info.apply
            // overload for a list of Infos then merges their lines and elements.
            foreach (Layoutable l in element.layoutables) {
              infos.Add(l.fitLine(lineContext));
            }
            return Info.apply(lineContainer, infos);
          } else {
            Assert.DebugFalse();
            return null;
          }
        }
      } // __LineComposer
    } // LayoutElement

    /// <summary>
    /// A run of text that uses Composer.textComposer for layout and the default Element line
    /// composer, so it is placed whole.
    /// </summary>
    public class TextElement : Element {
      public readonly string text;
      public readonly double tailSpaceTrimedWidth;

      public TextElement(string text,
                         double tailSpaceTrimedWidth) : base(Composer.textComposer, null) {
        this.text = text;
        this.tailSpaceTrimedWidth = tailSpaceTrimedWidth;
      }

      /// <summary>
      /// Applies a measurement made elsewhere: the given size, margin and centerline become the
      /// content measure, with the font taken from source.
      /// </summary>
      public TextElement(Layoutable source,
                         string text,
                         Size textSize,
                         double textCenterline,
                         Margin textMargin,
                         double tailSpaceTrimedWidth) : this(text, tailSpaceTrimedWidth) {
        layoutable.applyContentMeasure(null, textSize, textMargin, source.font, textCenterline);
      }

      /// <summary>
      /// Text has no child layoutables; each call returns a new empty list.
      /// </summary>
      public override List<Layoutable> getParts() => new List<Layoutable>(); // align LayoutElement

      string composerText() => text;

      public override double fitWidth => tailSpaceTrimedWidth;

      TextDisplay __textDisplay;
      /// <summary>
      /// Can be assigned only once: debug builds require the current value to be null and the new
      /// value to be non-null.
      /// </summary>
      public TextDisplay textDisplay {
        get => __textDisplay;
        set {
          Assert.Debug(__textDisplay == null && value != null);
          __textDisplay = value;
        }
      }
    } // TextElement

    //////// Line part
    public class LineLayoutable : Layoutable {
      public readonly Line line;

      public LineLayoutable(Line line,
                            Composer composer,
                            LineComposer lineComposer)
        : base(line, composer, lineComposer) {
        this.line = line;
      }
    }

    /// <summary>
    /// A horizontal row of elements whose size is recomputed from its elements every time elements
    /// are added.
    /// </summary>
    public class Line : TLayoutableSource {
      public readonly LineLayoutable lineLayoutable;
      public readonly LineContainer lineContainer;

      List<Element> __elements = new List<Element>();

      /// <summary>
      /// The layoutable is created before resetWidth runs because resetWidth writes to it; a new
      /// line has no elements, so it starts with zero size and margin.
      /// </summary>
      public Line(LineContainer lineContainer) {
        lineLayoutable = new LineLayoutable(this, Composer.horizontalComposer, null);
        this.lineContainer = lineContainer;
        resetWidth();
      }

      // protocol: TLayoutableSource: begin
      public Layoutable layoutable => lineLayoutable;
      public virtual Layoutable getContainer() => lineContainer.layoutable;
      public virtual List<Layoutable> getParts() => elements.Map(e => e.layoutable);

      public virtual List<Layoutable> getAutoPositionParts() {
        List<Layoutable> parts = getParts();
        return Layoutable.hasNonAutoPosition(parts) ? Layoutable.filterAutoPositionParts(parts) : parts;
      }

      public virtual List<Layoutable> getAutoPositionMeasureParts() {
        return layoutable.autoPositionParts;
      }

      public virtual void onInvalidate(Layout.InvalidReason reason) {
      }

      public virtual bool isNested => false;
      // protocol: TLayoutableSource: end

      // Line's elements
      public List<Element> elements => __elements;
      /// <summary>
      /// Builds a new list on each access.
      /// </summary>
      public List<Layoutable> elementLayoutables => __elements.Map(e => e.layoutable);

      public bool contains(Element e) => elements.Contains(e);

      /// <summary>
      /// With elements, the line is measured as a horizontal run using the first element's font;
      /// with none, only size and margin are zeroed and the rest of the measure is left unchanged.
      /// </summary>
      void resetWidth() {
        if (elements.NonEmpty()) {
          var (size, margin, centerline) = Measure.horizontal(elementLayoutables);
          layoutable.applyContentMeasure(null, size, margin, elements.Head().layoutable.font, centerline);
        } else {
          layoutable.size = new Size();
          layoutable.margin = new Margin();
        }
      }

      public bool isEmpty => elements.IsEmpty();
      public bool mayAddElement(Element element) => element.layoutable.width <= availableWidth;

      /// <summary>
      /// Compares the sum of the widths with the space left; an empty list adds zero width.
      /// </summary>
      public bool mayAddElements(List<Element> elements) {
        double wid = 0;
        foreach (Element e in elements) {
          wid += e.layoutable.width;
        }
        return wid <= availableWidth;
      }

      // return true for success
      public bool addElement(Element element, bool forceAdd = false) {
        if (forceAdd || mayAddElement(element)) {
          __elements.Add(element);
          layoutable.resetAutoParts();
          element.line = this;
          resetWidth();
          return true;
        } else {
          return false;
        }
      }

      /// <summary>
      /// Adds the whole list or nothing; the width test uses the summed widths, not a measure of
      /// the combined run.
      /// </summary>
      public bool addAllElements(List<Element> elements, bool forceAdd = false) {
        if (forceAdd || mayAddElements(elements)) {
          __elements.AddRange(elements);
          layoutable.resetAutoParts();
          foreach (Element e in elements) {
            e.line = this;
          }
          resetWidth();
          return true;
        } else {
          return false;
        }
      }

      // All-or-None add algo
      public List<Element> addElements(List<Element> elements) {
        if (elements.Count >= 1) {
          Element first = elements[0];
          if (addElement(first)) {
            return addElements(elements.Tail());
          } else {
            return elements;
          }
        } else {
          return new List<Element>();
        }
      }

      /// <summary>
      /// The bound comes from the container's contentWidthBound, so every line in one container
      /// shares it.
      /// </summary>
      public double widthBoundValue => lineContainer.widthBoundValue;
      public double availableWidth => widthBoundValue - layoutable.width;

      public List<Layoutable> captureViews {
        get {
          // Collects the children of every LayoutElement on the line, in element order; other
          // kinds of element add nothing.
          return layoutElements.Map(le => le.layoutables).Flatten();
        }
      }

      public List<LayoutElement> layoutElements {
        get {
          return elements.Filter(e => e is LayoutElement).
                          Map(le => le as LayoutElement);
        }
      }

      public LayoutElement layoutElement(Layoutable v) {
        // Returns the first LayoutElement on this line that holds v, or null when none does.
        return layoutElements.Find(le => le.contains(v));
      }

      /// <summary>
      /// Views that are in no LayoutElement are dropped; a LayoutElement holding several of the
      /// views appears once for each of them.
      /// </summary>
      public List<LayoutElement> layoutElementsFor(List<Layoutable> vs) {
        return vs.Map(l => layoutElement(l)).
                  Filter(le => le != null);
      }
    } // Line

    public class LineContainerLayoutable : Layoutable {
      public readonly LineContainer lineContainer;

      public LineContainerLayoutable(LineContainer lineContainer,
                                     Composer composer,
                                     LineComposer lineComposer)
        : base(lineContainer, composer, lineComposer) {
        this.lineContainer = lineContainer;
      }
    }

    // Be wrapped by LineContext
    public class LineContainer : TLayoutableSource { 
      public readonly Context lineContext;
      public readonly LineContainerLayoutable lineContainerLayoutable;

      List<Line> __lines;

      public LineContainer(Context lineContext) {
        lineContainerLayoutable = new LineContainerLayoutable(this,
                                                              Composer.verticalComposer,
                                                              null);
        this.lineContext = lineContext;
        // Starts with one empty line, so currentLine can be used at once; lines are only ever
        // appended after this.
        __lines = new List<Line> {new Line(this)};
      }

      public List<Layoutable> lines {
        // Returns layoutables supplied by the line composer, unlike lineElements, which returns
        // the Line objects themselves.
        get => lineContainerLayoutable.lineComposer.lines(lineContainerLayoutable);
      }

      // Z: __lines
      public List<Line> lineElements {
        get => __lines;
      }

      public double widthBoundValue => layoutable.contentWidthBound;

      // protocol: TLayoutableSource: begin
      public Layoutable layoutable => lineContainerLayoutable;
      public Layoutable getContainer() => lineContext.multiLineComposer.layoutable;
      public List<Layoutable> getParts() => __lines.Map(l => l.layoutable);

      public virtual List<Layoutable> getAutoPositionParts() {
        List<Layoutable> parts = getParts();
        return Layoutable.hasNonAutoPosition(parts) ? Layoutable.filterAutoPositionParts(parts) : parts;
      }

      public virtual List<Layoutable> getAutoPositionMeasureParts() {
        return layoutable.autoPositionParts;
      }

      public virtual void onInvalidate(Layout.InvalidReason reason) {
      }

      public virtual bool isNested => false;
      // protocol: TLayoutableSource: end
      
      // lineContainer's line
      public bool contains(Line l) => lineElements.Contains(l);

      public Line line(int i) {
        // Returns null for an index at or past the end.
        return i < __lines.Count ? __lines[i] : null;
      }

      public int lineNumber(Line l) {
        // Returns -1 for a line that is not in this container, as List.IndexOf does.
        return __lines.IndexOf(l);
      }

      // line number
      public int lineCount => __lines.Count;
      /// <summary>
      /// Returns the last line; it always exists because the constructor adds one and lines are
      /// never removed.
      /// </summary>
      public Line currentLine {
        get {
          Assert.Debug(lineCount >= 1);
          return __lines.Last();
        }
      }

      // eg. (*width o*height) LineContainer.currentLine1 + newLine1 => [currentLine1, newLine1]
      public Line newLine() {
        if (currentLine != null) {
          Line newLine = new Line(this);
          __lines.Add(newLine);
          layoutable.resetAutoParts();
          return newLine;
        } else {
          return currentLine;
        }
      }

      /// <summary>
      /// Tries the current line under the width check; if the element does not fit, it is forced
      /// onto a newly appended line.
      /// </summary>
      public void forceAddElement(Element element) {
        Line currentLine = this.currentLine;
        if (currentLine.addElement(element)) {
        } else if (currentLine != null) {
          newLine().addElement(element, true);
        } else {
          currentLine.addElement(element, true);
        }
      }

      // (Line, LayoutElement)?
      public (Line, LayoutElement)? layoutElement(Layoutable l) {
        // Finds the first line with a LayoutElement that holds l and returns both of them, or null
        // when no line has one.
        Line line = __lines.Find(ln_ => ln_.layoutElement(l) != null);
        return line == null ? ((Line, LayoutElement)?) null : (line, line.layoutElement(l));
      }
    } // LineContainer

    /// <summary>
    /// Result of fitting one element: the lines it occupies and its size, position and centerline.
    /// </summary>
    public abstract class Info {
      public readonly LineContainer lineContainer;
      public readonly List<Line> lines;

      public static SelfFitInfo apply(LineContainer lineContainer, Line line, Element element) {
        return new SelfFitInfo(lineContainer, line, element);
      }

      /// <summary>
      /// Checks in debug builds that the lines belong to this container and that no element
      /// repeats. It then removes duplicate lines and sorts them by line number.
      /// </summary>
      public static BrokenFitInfo apply(LineContainer lineContainer, List<Line> lines, List<Element> elements) {
        // lines not in lineContainer
        Assert.Debug(lines.Find(l => !lineContainer.contains(l)) == null);
        Assert.Debug(new HashSet<Element>(elements).Count == elements.Count); // All is Nodup(elements)

        // lines order as in lineContainer
        List<Line> linesOrdered = new List<Line>(new HashSet<Line>(lines));
        linesOrdered.Sort((left, right) =>
          lineContainer.lineNumber(left) - lineContainer.lineNumber(right));
        List<int> lineNumbers = linesOrdered.Map(l => lineContainer.lineNumber(l));
        int bottomLineNumber = lineContainer.lineNumber(linesOrdered.Head());
        Assert.Debug(lineContainer.lineNumber(linesOrdered.Last()) - bottomLineNumber + 1 == lineNumbers.Count);

        List<Element> elementsLeft = new List<Element>(elements);
        List<(Line, List<Element>)> lineElements = new List<(Line, List<Element>)>();
        // Gives each element to the first line, in line order, that holds it; every line must
        // receive at least one element and no element may be left over. Within a line, elements
        // keep their input order.
        foreach (Line l in linesOrdered) {
          var _elements = new List<Element>();
          foreach (Element element in elementsLeft) {
            if (l.contains(element)) {
              _elements.Add(element);
            }
          }
          Assert.Debug(_elements.NonEmpty());
          foreach (Element element in _elements) {
            elementsLeft.Remove(element);
          }
          lineElements.Add((l, _elements));
        }
        Assert.Debug(elementsLeft.IsEmpty());
        return new BrokenFitInfo(lineContainer, lineElements);
      }

      /// <summary>
      /// Combines the results of fitting the parts by joining their lines and elements; duplicate
      /// lines are removed by the overload above, but the elements must all differ.
      /// </summary>
      public static BrokenFitInfo apply(LineContainer lineContainer, List<Info> infos) {
        return apply(lineContainer,
                     infos.Map(i => i.lines).Flatten(),
                     infos.Map(i => i.elements).Flatten());
      }

      protected Info(LineContainer lineContainer, List<Line> lines) {
        this.lineContainer = lineContainer;
        this.lines = lines;
      }

      public abstract List<Element> elements { get; }

      public int lineCount => lines.Count;
      public abstract Size size { get; }
      public abstract Position position { get; }
      public abstract double centerline { get; }
    }

    /// <summary>
    /// One element placed whole on one line; its position is the line's position plus the element's
    /// offset within that line.
    /// </summary>
    public class SelfFitInfo : Info {
      public readonly Line line;
      public readonly Element element;

      public SelfFitInfo(LineContainer lineContainer, Line line, Element element)
              : base(lineContainer, new List<Line> {line}) {
        this.line = line;
        this.element = element;
      }

      public override List<Element> elements => new List<Element> {element};

      public override Size size => element.layoutable.size;

      public override Position position => line.layoutable.position + element.layoutable.position;

      public override double centerline => element.layoutable.centerline;
    }

    public class BrokenFitInfo : Info {
      public readonly List<(Line, List<Element>)> lineElements;

      public BrokenFitInfo(LineContainer lineContainer, List<(Line, List<Element>)> lineElements)
              : base(lineContainer, lineElements.Map(le => le.Item1)) {
        this.lineElements = lineElements;
      }

      /// <summary>
      /// Elements are listed in line order, each line's elements in the order stored for it.
      /// </summary>
      public override List<Element> elements => lineElements.Map(le => le.Item2).Flatten();

      /// <summary>
      /// With one line, it measures every element currently on that line, not only those listed in
      /// lineElements. With several lines, it measures the lines stacked vertically and aligned
      /// left.
      /// </summary>
      public override Size size {
        get {
          if (lines.IsEmpty()) {
            Assert.DebugFalse();
            return new Size();
          } else if (lines.Count == 1) {
            // as HorizontalComposer
            return Measure.horizontal(lines[0].elements.Map(e => e.layoutable)).Item1;
          } else {
            // as VerticalComposer
            return Measure.vertical(lines.Map(l => l.layoutable), Composer.AlignSpec.Align.alignLeft).Item1;
          }
        }
      }

      /// <summary>
      /// With one line, the position is the line's position plus the offset of the first element on
      /// it; with several lines, it is the position of the lowest-numbered line.
      /// </summary>
      public override Position position {
        get {
          if (lines.IsEmpty()) {
            Assert.DebugFalse();
            return new Position();
          } else if (lines.Count == 1) {
            Line line = lines[0];
            Assert.Debug(line.elements.NonEmpty());
            return line.layoutable.position + line.elements.Head().layoutable.position;
          } else {
            return lines.Head().layoutable.position;
          }
        }
      }

      /// <summary>
      /// Always takes the centerline of the lowest-numbered line, even when several lines are
      /// involved.
      /// </summary>
      public override double centerline {
        get {
          if (lines.IsEmpty()) {
            Assert.DebugFalse();
            return 0;
          } else {
            return lines.Head().layoutable.centerline;
          }
        }
      }
    } // BrokenFitInfo

    /// <summary>
    /// Holds what one multi-line layout needs: the outer layout context, the view that contains the
    /// lines, and the width bound.
    /// </summary>
    public class Context {
      public readonly Layout.Context layoutContext;
      public readonly MultiLineComposerView multiLineComposer; // p containerView of lines
      public readonly double widthBound;

      LineContainer __lineContainer;

      public Context(Layout.Context layoutContext,
                     MultiLineComposerView multiLineComposer,
                     double widthBound) {
        this.layoutContext = layoutContext;
        this.multiLineComposer = multiLineComposer;
        this.widthBound = widthBound;
      }

      /// <summary>
      /// Creates the container on first access and sets its layoutable's widthBound once, so later
      /// accesses return the same container with its existing lines.
      /// </summary>
      public LineContainer lineContainer {
        get {
          if (__lineContainer == null) {
            __lineContainer = new LineContainer(this);
            __lineContainer.layoutable.widthBound = widthBound;
          }
          return __lineContainer;
        }
      }
    } // Context
  } // LineLayout
}
