/*
 * Defines the document tree of models (documents, chapters, sections and plain or decorated
 * blocks) and the view frame each one builds. A MainDocument holds DocChapter children, and each
 * DocChapter holds DocSection children. A section's body is located by setBodyOffset, which must
 * run before createSection. createSection loads the body through DocManager, links the loaded
 * Section back to this section, caches it and registers it as active. getSection reuses the cached
 * Section after refreshing its access time, and releaseSection clears it and drops it.
 * DecoratedBlock places a header symbol view before its content, and a custom line composer lays
 * out the child that follows the header.
 */
using System.Collections.Generic;
using CSExtension;

#pragma warning disable CS1591

namespace FXCore {
/// <summary>
/// Base for every document-tree model here; the constructor is protected, so only subclasses are
/// created.
/// </summary>
public class DocObject : Model {
    
    protected DocObject (int modelId=0, ViewBuilder viewBuilder=null) : base(modelId, viewBuilder) {}
}

public class Block : DocObject {

    public Block (int modelId=0, ViewBuilder viewBuilder=null) : base(modelId, viewBuilder) {}

    /// <summary>
    /// Plain blocks and their subclasses get a VertBoxView frame unless a subclass overrides this.
    /// </summary>
    public override View createViewFrame (ViewModel viewModel, List<ViewModel> args) {
        return new VertBoxView(viewModel);
    }
}
public class Narration : Block {
    public Narration (int modelId=0) : base(modelId) {}
}

public class DecoratedBlock : Block {
    public DecoratedBlock (int modelId=0) : base(modelId) {}

    public override View createViewFrame (ViewModel viewModel, List<ViewModel> args) {
        // The header is built from the "." symbol; if no header view comes back, the block falls
        // back to the same VertBoxView frame as Block.
        var header = createHeaderSymbolView(viewModel, ".");
        if (header != null) {
            // A right margin of 0.5 keeps the content from touching the header.
            header.measureSpec.margin = ExpressionView.EMargin.right(0.5);
            return new __View(this, viewModel, header);
        }
        else {
            return new VertBoxView(viewModel);
        }
    }

    /// <summary>
    /// Only a __View frame has a header, so only then are args placed through
    /// ViewBuilder.argContainer with the header passed along; the fallback VertBoxView frame uses
    /// the base behaviour.
    /// </summary>
    public override List<(View, View, List<ViewModel>)> getArgContainers (ViewModel viewModel, List<ViewModel> args) {
        if (viewModel.view is __View v) {
            return ViewBuilder.argContainer(v, v.header, args);
        }
        else {
            return base.getArgContainers(viewModel, args);
        }
    }

    public class __View : View {
        public readonly DecoratedBlock decoratedBlock;
        public readonly View header;

        public __View (DecoratedBlock decoratedBlock, ViewModel vmodel, View header) : base(vmodel.viewPane, vmodel, Composer.firstLineHorzComposer, __lineComposer) {
            this.decoratedBlock = decoratedBlock;
            this.header = header;
            // The header is added first, so it is childList[0]; __LineComposer depends on that
            // position.
            addChild(header);
        }

        static readonly __LineComposer __lineComposer = new __LineComposer();

        class __LineComposer : WrapLineComposer {
            /// <summary>
            /// With the header alone, there is no line container (null). With the header plus one
            /// child, that child's layoutable is used. Any other shape, or a target that is not a
            /// __View, fails a debug assertion and returns null.
            /// </summary>
            protected override Layoutable lineContainer (Layoutable target) {
                if (target.source is __View view) {
                    if (view.childCount == 1 && view.header == view.childList[0]) {
                        return null;
                    }
                    else if (view.childCount == 2 && view.header == view.childList[0]) {
                        return view.childList[1].layoutable;
                    }
                    else {
                        Assert.DebugFalse(); return null;
                    }
                }
                else {
                    Assert.DebugFalse(); return null;
                }
            }
        }
    }
}

public class Document : DocObject {

    public Document (int modelId=0, ViewBuilder viewBuilder=null) : base(modelId, viewBuilder) {}

    public override View createViewFrame (ViewModel viewModel, List<ViewModel> args) {
        return new VertBoxView(viewModel);
    }
}

public class MainDocument : Document, ITitledModel {

    /// <summary>
    /// Depth-first search that skips Expression subtrees. A MainDocument with a non-empty keyString
    /// is collected, and its children are not searched. Any other model is searched through its
    /// children. Example: an unkeyed root with two child MainDocuments keyed "a" and "b" yields
    /// [("a", …), ("b", …)], and a keyed root yields only itself.
    /// </summary>
    public static List<(string, MainDocument)> subDocumentsKeyStrings (Model model) {
        var list = new List<(string, MainDocument)>();
        if (!(model is Expression)) {
            if (model is MainDocument doc && doc.keyString != "") {
                list.Add((doc.keyString, doc));
            }
            else {
                foreach (var child in model.childList) {
                    list.AddRange(subDocumentsKeyStrings(child));
                }
            }
        }
        return list;
    }

    public MainDocument (int modelId=0, ViewBuilder viewBuilder=null) : base(modelId, viewBuilder) {
        title = "";
    }

    public string title {get;set;}

    /// <summary>
    /// A new list is built on each read; every child is expected to be a DocChapter (checked only
    /// in debug), and any other child would map to null.
    /// </summary>
    public List<DocChapter> chapters {
        get {
            Assert.Debug(childList.TrueForAll(c => c is DocChapter));
            return childList.Map(c => c as DocChapter);
        }
    }

    Content.Table __contentTable;
    /// <summary>
    /// Write-once: the setter debug-asserts that no table is set yet and that the new value is
    /// non-null.
    /// </summary>
    public Content.Table contentTable {
        get => __contentTable;
        set {
            Assert.Debug(__contentTable == null && value != null);
            __contentTable = value;
        }
    }
}
public class DocChapter : Block, ITitledModel, ISequencedModel {
    public DocChapter (int modelId=0) : base(modelId) {
        title = "";
        index = -1;
    }

    public string title {get;set;}
    public int index {get;set;}

    public List<DocSection> sections {
        get {
            Assert.Debug(childList.TrueForAll(c => c is DocSection));
            return childList.Map(c => c as DocSection);
        }
    }

    /// <summary>
    /// Out-of-range indexes return null. For example, with 3 sections, s = 3 gives null. An
    /// in-range index always loads anew through createSection and does not reuse a cached Section.
    /// </summary>
    public Section loadSection (int s) {
        var sections_ = sections;
        if (0 <= s && s < sections_.Count) {
            return sections_[s].createSection();
        }
        else {
            return null;
        }
    }
}

public class DocSection : Block, ITitledModel, ISequencedModel {
    public DocSection (int modelId=0) : base(modelId) {
        title = "";
        index = -1;
    }

    public string title {get;set;}
    public int index {get;set;}

    ////////////////////////////////////////////////////////////////////

    int __offset = -1;
    /// <summary>
    /// Both stay -1 until setBodyOffset runs; createSection debug-asserts that offset ≥ 0 and size
    /// &gt; 0.
    /// </summary>
    int __size = -1;

    int offset => __offset;
    int size => __size;
    public void setBodyOffset (int _offset, int _size) {
        Assert.Debug(_offset >= 0 && _size >= 0);
        __offset = _offset;
        __size = _size;
    }

    ////////////////////////////////////////////////////////////////////

    Section __section;
    public Section section => __section;

    /// <summary>
    /// Returns the cached Section after resetting it with the next access time, or loads it through
    /// createSection when nothing is cached.
    /// </summary>
    public Section getSection() {
        if (__section != null) {
            var section = __section;
            section.reset(Section.nextAccessTime);
            return section;
        }
        else {
            var section = createSection();
            Assert.Debug(section != null);
            return section;
        }
    }

    /// <summary>
    /// Does nothing when no section is loaded; otherwise the Section is cleared before the
    /// reference is dropped.
    /// </summary>
    public void releaseSection() {
        if (__section != null) {
            __section.clear();
            __section = null;
        }
    }

    public Section createSection() {
        Assert.Debug(__offset >= 0 && __size > 0);
        if (DocManager.loadSection(__offset, __size) is Section section) {
            // Link back, cache and register happen only after a successful load; a failed load
            // returns null and leaves any earlier cached Section in place.
            section.docSection = this;
            __section = section;
            Section.registerActiveSection(this);
            return section;
        }
        else {
            return null;
        }
    }

    ////////////////////////////////////////////////////////////////////
    // DocChapter

    DocChapter __docChapter;
    /// <summary>
    /// Found lazily as the nearest DocChapter among the ancestors and then cached; a section
    /// without one fails a debug assertion and returns null.
    /// </summary>
    public DocChapter docChapter {
        get {
            if (__docChapter == null) {
                foreach (var p in enumerateAncstors(false)) {
                    if (p is DocChapter) {
                        __docChapter = p as DocChapter;
                        break;
                    }
                }
                Assert.Debug(__docChapter != null);
            }
            return __docChapter;
        }
    }
}

} // end of namespace FXCore
