/*
 * Shows a math problem and its worked solution in a scrollable page, with toolbar actions to edit
 * the problem text or open a modal SolutionPage. ProblemPage hosts a MathProblemView, which sizes,
 * draws and forwards taps to a ProblemWindow. The ProblemWindow lazily creates a ViewerPane, whose
 * root model stacks a framed problem text and then titled parts (answer, solution and notes, or a
 * single error part) in a SolutionComposer. The composer's layout centers the problem text and
 * answer and, when the solution may not be shown, tints the solution box and places a message over
 * it. With progressive loading, rendering stays locked until the solution, notes or error part
 * loads, and loadIncompleteParts loads the answer on one call and the solution and notes on the
 * next.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using FXCore;
using CSExtension;
using Size = FXCore.Size;
using View = FXCore.View;
using Font = FXCore.Font;
using Layout = FXCore.Layout;
using Rect = FXCore.Rect;
using Device = Xamarin.Forms.Device;

namespace FXFront
{
    /// <summary>
    /// Page for one problem. The title comes from the problem's chapter and index when available,
    /// otherwise from the product's dialog title.
    /// </summary>
    public class ProblemPage : ContentPage
	{
        public readonly Problem problem;
        public readonly Problem.SolutionInfo solutionInfo;
        public readonly ScrollView scrollView;
        public readonly MathProblemView problemView;

        /// <summary>
        /// solutionInfo must be non-null here, because ProblemWindow reads it in its base
        /// constructor call while problemView is built. problem may be null, and then the fallback
        /// title is used.
        /// </summary>
        public ProblemPage(Problem problem, Problem.SolutionInfo solutionInfo)
        {
            string title = "";
            // A null problem or an index of 0 or less skips the chapter title. For example, index
            // 3 in a chapter titled Limits gives "Limits [3]".
            int pindex = problem?.index ?? 0;
            if(pindex > 0) {
                var section = problem.section;
                if(section != null && section.docSection != null) {
                    title = $"{section.docSection.docChapter.title} [{pindex}]";
                }
                else {
                    // The problem has an index but no document section, so the title stays empty
                    // and the fallback below applies.
                    Assert.DebugFalse();
                }
            }

            Title = title.Length > 0 ? title : Product.data.info.titleForDialog;

            // These fields must be set before problemView is created, because MathProblemView's
            // constructor reads solutionInfo back through this page.
            this.problem = problem;
            this.solutionInfo = solutionInfo;

            scrollView = new ScrollView();
            Content = scrollView;

            problemView = new MathProblemView(this, true);
            // The explicit width and height requests give the two-way ScrollView a content size,
            // so a solution wider or taller than the screen can be scrolled.
            Size size = problemView.measureSize;
            scrollView.Content = problemView;
            scrollView.Orientation = ScrollOrientation.Both;
            problemView.WidthRequest = size.width;
            problemView.HeightRequest = size.height;

            string pathPlay;
            string pathEdit;

            // Android and other platforms use different icon image names for the same two actions.
            if (Device.RuntimePlatform == Device.Android) {
                pathEdit = "ic_keyboard_white_36dp.png";
                pathPlay = "ic_play_circle_outline_white_36dp.png";
            }
            else {
                pathEdit = "ic_create_white.png";
                pathPlay = "ic_play_arrow_white.png";
            }

            // Opens the editor on the text of the problem as held by the solution info, not on the
            // Problem object.
            ToolbarItems.Add(new ToolbarItem(
                "Edit",
                pathEdit,
                async () => await ProblemEditPage.openProblemEditor(this, solutionInfo.problemText),
                ToolbarItemOrder.Default,
                0
           ));

            ToolbarItems.Add(new ToolbarItem(
                "Play",
                pathPlay,
                async () => {
                    await openSolution();
                },
                ToolbarItemOrder.Default,
                0
            ));
            Platform.setScreenOrientation(true);
        }

        /// <summary>
        /// Collects what SolutionPage needs. If a model is focused in the content pane, its
        /// character and its view size are passed with fieldSelected true. Otherwise charSize
        /// covers the problem text and solution boxes stacked together. With no solution info, the
        /// method only raises a debug assertion and returns.
        /// </summary>
        private async System.Threading.Tasks.Task openSolution() {

            if(solutionInfo == null) {
                Assert.DebugFalse();
                return;
            }

            var problemWindow = problemView.problemWindow;
            Character character = null;
            Size charSize = new Size();
            Model cmodel = problemWindow.focusedModel;
            if(cmodel != null) {
                character = cmodel.character;
                // A focused model without a view is treated as no selection, so the combined-box
                // size below is used instead.
                View cview = problemWindow.contentPane.viewFor(cmodel);
                if(cview != null) {
                    charSize = cview.size;
                }
                else {
                    Assert.DebugFalse();
                    character = null;
                }
            }

            bool fieldSelected = character != null;

            // The width is the wider box and the height is the sum of both heights. For example,
            // problem text 300x80 and solution 260x400 give 300x480. A box that is missing or not
            // yet measured contributes 0x0.
            if(!fieldSelected) {
                var problemTextBoxSize = problemWindow.solutionViewerPane.problemTextBoxSize;
                var solutionBoxSize = problemWindow.solutionViewerPane.solutionBoxSize;

                charSize = new Size(
                    System.Math.Max(problemTextBoxSize.width, solutionBoxSize.width),
                    problemTextBoxSize.height + solutionBoxSize.height
                );
            }

            // Reading rootViewModel here can make the pane build its root model if that has not
            // happened yet.
            List<Character> characters = problemWindow.contentPane.rootViewModel.inactiveCharacters;

            var nextPage = new SolutionPage(problem, solutionInfo, character, characters, charSize, fieldSelected);

            // The solution page is pushed modally with animation, on top of this page.
            await Navigation.PushModalAsync(nextPage, true);
        }
    }

    /// <summary>
    /// Bridges MathView to a ProblemWindow: it owns the window, reports the window's size plus
    /// padding, and delegates drawing and taps to it.
    /// </summary>
    public class MathProblemView: MathView {
        public readonly ProblemPage problemPage;
        public readonly ProblemWindow problemWindow;

        public MathProblemView(ProblemPage problemPage, bool allowSolutionVisible): base() {
            this.problemPage = problemPage;
            // Progressive loading is off here, so the viewer pane loads every part as soon as its
            // root model is created, and rendering is never locked.
            this.problemWindow = new ProblemWindow(this, solutionInfo, progressiveLoad: false, allowSolutionVisible: allowSolutionVisible);
            BackgroundColor = Color.White;
        }

        public Problem problem => problemPage.problem;
        public Problem.SolutionInfo solutionInfo => problemPage.solutionInfo;

        /// <summary>
        /// A tap becomes a press and a release on the window. The view is redrawn only when the
        /// release was handled.
        /// </summary>
        public override void dispatchTapEvent(Position _position) {
            if (problemWindow.dispatchTapEvent(_position)) {
                redraw();
            }
        }

        /// <summary>
        /// The width is never below widthBound. For example, with widthBound 360 and horizontal
        /// padding 20, a composer width of 300 gives 360 and a width of 400 gives 420. The height
        /// is the composer height plus vertical padding.
        /// </summary>
        public override Size measureSize {
            get {
                var composerSize = problemWindow.measureSize;
                return new Size(
                    System.Math.Max(widthBound, composerSize.width + padding.leftRight),
                    composerSize.height + padding.topBottom
                );
            }
        }

        /// <summary>
        /// All drawing is done by the problem window into the given context.
        /// </summary>
        protected override void onDraw(DrawContext context, Rect rect) {
            Size size = measureSize;
            problemWindow.render(context);
        }
    }

    /// <summary>
    /// Character renderer window whose content is either the solution steps or the error, shown
    /// through one lazily built ViewerPane that also receives touches.
    /// </summary>
    public class ProblemWindow: CharacterRendererWindow {
        public readonly MathView mathView;
        public readonly Problem.SolutionInfo solutionInfo;
        public readonly bool progressiveLoad;
        public readonly bool allowSolutionVisible;

        // Lazy
        private ViewerPane __solutionViewerPane;

        /// <summary>
        /// The font size is the device's solution view font size, truncated to an int.
        /// </summary>
        private readonly FXCore.Font.Style __defaultFontStyle = new FXCore.Font.Style(
            FXCore.Font.TypeFace.textWithSerif,
            FXCore.Font.TypeStyle.normal,
            (int) Platform.device.solutionViewFontSize
        );

        /// <summary>
        /// The base renderer gets the error when the solution failed, otherwise the steps, and at
        /// least one must be present. Progressive loading locks rendering until loadSolution,
        /// loadNote or loadError unlocks it.
        /// </summary>
        public ProblemWindow(MathView mathView, Problem.SolutionInfo solutionInfo, bool progressiveLoad = false, bool allowSolutionVisible = true): base(solutionInfo.isError ? solutionInfo.error : solutionInfo.steps) {
            Assert.Debug(solutionInfo.steps != null || solutionInfo.error != null);
            this.mathView = mathView;
            this.solutionInfo = solutionInfo;
            this.progressiveLoad = progressiveLoad;
            this.allowSolutionVisible = allowSolutionVisible;
            if(progressiveLoad) {
                lockRender();
            }
        }

        public override double widthBound => mathView.widthBound;

        public override FXCore.Font.Style defaultFontStyle => __defaultFontStyle;

        public override StyleSpec.Color forgroundColor => StyleSpec.Color.Black;

        protected override ViewWindowTouchControl registerTouchControl() {
            return new ViewWindowTouchFocusControl(this);
        }

        /// <summary>
        /// Touch handling and content both resolve to the same viewer pane, so accessing either one
        /// creates the pane.
        /// </summary>
        public override ViewPane touchPane => contentPane;
        public override ContentViewPane contentPane => solutionViewerPane;

        /// <summary>
        /// Created on first access. isLoadIncomplete and loadIncompleteParts read the backing field
        /// directly so that they never create the pane themselves.
        /// </summary>
        public ViewerPane solutionViewerPane {
            get {
                if(__solutionViewerPane == null) {
                    __solutionViewerPane = new ViewerPane(this);
                }
                return __solutionViewerPane;
            }
        }

        public override ViewModel characterRootViewModel => solutionViewerPane.characterRootViewModel;

        /// <summary>
        /// The result of the press is discarded, and the caller gets whether the release was
        /// handled.
        /// </summary>
        public bool dispatchTapEvent(Position pos) {
            dispatchTouchEvent(new TouchPressEvent(pos));
            return dispatchTouchEvent(new TouchReleaseEvent(pos));
        }

        /// <summary>
        /// The viewport is the host view's scroll viewport. Setting it scrolls the host, and the
        /// method reports success regardless of the margin.
        /// </summary>
        public override Rect getViewPort => mathView.scrollViewPort;
        public override bool setViewPort(double left, double top, double right, double bottom, Margin margin) {
            mathView.setScrollViewPort(new Rect(left, top, right, bottom), true);
            return true;
        }

        /// <summary>
        /// Each access wraps the note container's view model in a new NoteContainer. It returns
        /// null, after a debug assertion, when that view model does not exist.
        /// </summary>
        public override NoteHolder noteHolder {
            get {
                ViewModel noteViewModel = solutionViewerPane.noteContainer;
                if(noteViewModel != null) {
                    return new NoteContainer(this, noteViewModel);
                }
                else {
                    Assert.DebugFalse();
                    return null;
                }
            }
        }

        #region - LoadParts
        /// <summary>
        /// False while the pane has not been created. Otherwise true until the answer, solution and
        /// note flags are all set.
        /// </summary>
        public bool isLoadIncomplete {
            get {
                var viewerPane = __solutionViewerPane;
                return viewerPane != null && !(viewerPane.answerLoaded && viewerPane.solutionLoaded && viewerPane.noteLoaded);
            }
        }

        /// <summary>
        /// Loads at most one step per call and returns true when it loaded something. On a fresh
        /// progressive pane, the first call loads the answer, the second loads the solution and
        /// notes together, and the third finds nothing left and returns false.
        /// </summary>
        public bool loadIncompleteParts() {
            if(isLoadIncomplete) {
                var viewerPane = __solutionViewerPane;
                if(viewerPane != null) {
                    if(!viewerPane.answerLoaded) {
                        viewerPane.loadAnswer();
                        return true;
                    }
                    else if(!viewerPane.solutionLoaded) {
                        viewerPane.loadSolution();
                        // Notes are loaded only together with the solution, so they must still be
                        // unloaded when the solution is.
                        Assert.Debug(!viewerPane.noteLoaded);
                        viewerPane.loadNote();
                        return true;
                    }
                    else {
                        Assert.DebugFalse();
                        return false;
                    }
                }
                else {
                    Assert.DebugFalse();
                    return false;
                }
            }
            else {
                return false;
            }
        }
        #endregion

        /// <summary>
        /// Model for the container that holds every part of the viewer. Its view lays the parts out
        /// vertically and then re-aligns some of them.
        /// </summary>
        public class SolutionComposer: Model {
            public readonly ViewerPane viewerPane;

            #region - Lifecycle
            public SolutionComposer(ViewerPane viewerPane): base(0) {
                this.viewerPane = viewerPane;
            }
            #endregion

            public override View createViewFrame(ViewModel viewModel, List<ViewModel> args) {
                return new ComposerView(this, viewModel);
            }

            public class ComposerView: View {
                public readonly SolutionComposer solutionComposer;
                /// <summary>
                /// All ComposerView instances share the single static __composer, which keeps no
                /// per-view state.
                /// </summary>
                public ComposerView(SolutionComposer solutionComposer, ViewModel vmodel): base(vmodel.viewPane, vmodel, __composer) {
                    this.solutionComposer = solutionComposer;
                }

                /// <summary>
                /// Looks up the child view whose model is the pane's problem text box. It is null
                /// when the pane has no such model or when that model has no child view here yet.
                /// The three getters below work the same way.
                /// </summary>
                public View problemTextBox {
                    get {
                        Model problemTextBox_ = solutionComposer.viewerPane.problemTextBox;
                        if(problemTextBox_ != null) {
                            return childList.Find(v => v.viewModel != null && v.viewModel.model == problemTextBox_);
                        }
                        return null;
                    }
                }

                public View answerBox {
                    get {
                        Model answer = solutionComposer.viewerPane.answerBox;
                        if(answer != null) {
                            return childList.Find(v => v.viewModel != null && v.viewModel.model == answer);
                        }
                        return null;
                    }
                }

                public View solutionBox {
                    get {
                        Model solution = solutionComposer.viewerPane.solutionBox;
                        if(solution != null) {
                            return childList.Find(v => v.viewModel != null && v.viewModel.model == solution);
                        }
                        return null;
                    }
                }

                public View invisibleMessageBox {
                    get {
                        Model message = solutionComposer.viewerPane.invisibleMessageBox;
                        if(message != null) {
                            return childList.Find(v => v.viewModel != null && v.viewModel.model == message);
                        }
                        return null;
                    }
                }

                /// <summary>
                /// constrainedWidth is widthBound, or the screen width minus two font sizes. A box
                /// that still fits after adding two font sizes gets the full constrained width, and
                /// a larger box gets its width plus two font sizes. For example, with fs 16 and a
                /// bound of 360, a 300 box gives 360 and a 400 box gives 432.
                /// </summary>
                private double measureBoxWidth(Layout.Context context, View box) {
                    double fs = getFontSize();
                    double constrainedWidth = widthBound ?? (Platform.device.screenWidth - fs * 2);
                    if(box.width + fs * 2 <= constrainedWidth) {
                        return constrainedWidth;
                    }
                    else {
                        return box.width + fs * 2;
                    }
                }

                /// <summary>
                /// Centers a box that fits in the constrained width. A box that does not fit is
                /// pinned one font size from the left. Either way it keeps its current y, less
                /// contentOffset_y. For example, a bound of 360 and a 200 box give x = 80.
                /// </summary>
                private void alignBox(Layout.Context context, View box) {
                    double fs = getFontSize();
                    double constrainedWidth = widthBound ?? (Platform.device.screenWidth - fs * 2);
                    Position pos;
                    if(box.width + fs * 2 <= constrainedWidth) {
                        double cx = 0.5 * (constrainedWidth - box.width);
                        pos = new Position(cx, box.y - contentOffset_y);
                        layoutable.setChildPosition(box.layoutable, pos);
                    }
                    else {
                        double left = fs * 1.0;
                        pos = new Position(left, box.y - contentOffset_y);
                        layoutable.setChildPosition(box.layoutable, pos);
                    }
                }

                private static readonly __Composer __composer = new __Composer();
                /// <summary>
                /// Base vertical composer with left alignment. The overrides below adjust its
                /// result after it runs.
                /// </summary>
                private class __Composer: VerticalComposer {
                    public __Composer(): base(Composer.AlignSpec.Align.alignLeft) {
                    }

                    #region - Implement Composer
                    /// <summary>
                    /// Runs the base vertical measure first and then widens the content to the
                    /// largest width that measureBoxWidth requires for the problem text and answer.
                    /// It only ever widens, and the height stays as measured.
                    /// </summary>
                    public override void measureAutoSize(Layout.Context context, Layoutable target) {
                        var boxView = target.source as ComposerView;
                        if(boxView != null) {

                            base.measureAutoSize(context, target);
                            double w = 0;

                            View pt = boxView.problemTextBox;
                            if(pt != null) {
                                w = Math.Max(w, boxView.measureBoxWidth(context, pt));
                            }

                            View ans = boxView.answerBox;
                            if(ans != null) {
                                w = Math.Max(w, boxView.measureBoxWidth(context, ans));
                            }

                            if(w > boxView.contentWidth) {
                                boxView.layoutable.resizeContentMeasure(context, new Size(w, boxView.contentHeight));
                            }
                        }
                        else {
                            Assert.DebugFalse();
                            base.measureAutoSize(context, target);
                        }
                    }

                    /// <summary>
                    /// The base pass stacks the children left-aligned, and then the problem text
                    /// and answer are re-aligned. When the solution may not be shown and both
                    /// solution and answer exist, the solution gets an overlay foreground color
                    /// unless it already has one.
                    /// </summary>
                    public override void composeAutoParts(Layout.Context context, Layoutable target) {
                        var boxView = target.source as ComposerView;
                        if(boxView != null) {

                            base.composeAutoParts(context, target);

                            View pt = boxView.problemTextBox;
                            if(pt != null) {
                                boxView.alignBox(context, pt);
                            }

                            View ans = boxView.answerBox;
                            if(ans != null) {
                                boxView.alignBox(context, ans);
                            }

                            if(!boxView.solutionComposer.viewerPane.allowSolutionVisible) {
                                View solutionBox = boxView.solutionBox;
                                if(solutionBox != null && ans != null) {
                                    var hiddenForgroundColor = StyleSpec.Color.White.withTransparency(0xF8);
                                    if(solutionBox.foregroundColor == null) {
                                        solutionBox.foregroundColor = hiddenForgroundColor;
                                    }

                                    // The message box is excluded from auto positioning by
                                    // getAutoPositionParts, so this explicit position is what
                                    // places it. It sits one font size right of and 0.2 font size
                                    // below the solution box's origin. For example, with fs 20, a
                                    // solution at (20, 300) puts the message at (40, 304).
                                    View invisibleMessageBox = boxView.invisibleMessageBox;
                                    if(invisibleMessageBox != null) {
                                        double fs = boxView.getFontSize();
                                        Position p = new Position(
                                            solutionBox.position.x + fs * 1.0,
                                            solutionBox.position.y + fs * 0.2
                                        );

                                        target.setChildPosition(invisibleMessageBox.layoutable, p);
                                    }
                                }
                            }
                        }
                        else {
                            Assert.DebugFalse();
                        }
                    }
                    #endregion
                }

                /// <summary>
                /// Removes the message box from the parts that the vertical composer stacks, so
                /// that it can overlap the solution box instead of taking its own row.
                /// </summary>
                public override List<Layoutable> getAutoPositionParts() {
                    View ibox = invisibleMessageBox;
                    if(ibox != null) {
                        return base.getAutoPositionParts().Filter(l => l != ibox.layoutable);
                    }
                    else {
                        return base.getAutoPositionParts();
                    }
                }
            }
        }

        /// <summary>
        /// Model for a part heading: a title pill followed by a horizontal bar in the theme color
        /// that fills the rest of the row.
        /// </summary>
        public class TitleBox: Model {
            public readonly ViewerPane viewPane;
            public readonly ModelBox titleBox;
            public readonly StyleSpec.Color themeColor;
            public TitleBox(ViewerPane viewPane, ModelBox titleBox, StyleSpec.Color themeColor): base(0) {
                this.viewPane = viewPane;
                this.titleBox = titleBox;
                this.themeColor = themeColor;
            }

            #region - Implement Model
            /// <summary>
            /// The bar is tagged so that the view can find it again, and it is added before any
            /// argument views, which measureAutoSize relies on when it expects the bar as the first
            /// part.
            /// </summary>
            public override View createViewFrame(ViewModel viewModel, List<ViewModel> args) {
                ComposerView viewFrame = new ComposerView(this, viewModel);
                var hbar = new ShapeView(viewModel, ShapeBuilder.rectangle, stroke: false, logicalUnitPath: false);
                hbar.setTag(View.Tag.titleBox_HLine);
                hbar.fillColor = themeColor;
                viewFrame.addChild(hbar);
                return viewFrame;
            }

            public override List<(View, View, List<ViewModel>)> getArgContainers(ViewModel viewModel, List<ViewModel> args) {
                var viewFrame = viewModel.view as ComposerView;
                if(viewFrame != null) {
                    var hbar = viewFrame.hbar;
                    return ViewBuilder.argContainer(viewFrame, hbar, args);
                }
                else {
                    Assert.DebugFalse();
                    return null;
                }
            }
            #endregion

            private class ComposerView: View {
                public readonly TitleBox titleBox;
                public ComposerView(TitleBox titleBox, ViewModel vmodel): base(vmodel.viewPane, vmodel, __composer) {
                    this.titleBox = titleBox;
                }

                /// <summary>
                /// The bar is cached after the first successful lookup by tag. If it is missing,
                /// the getter asserts and the lookup is retried on the next access.
                /// </summary>
                private ShapeView __hbar;
                public ShapeView hbar {
                    get {
                        if(__hbar == null) {
                            var hbar = findChildWithTag(Tag.titleBox_HLine) as ShapeView;
                            if(hbar != null) {
                                __hbar = hbar;
                            }
                            else {
                                Assert.DebugFalse();
                            }
                        }
                        return __hbar;
                    }
                }

                #region - Composer
                private static readonly __Composer __composer = new __Composer();
                private class __Composer: Composer {
                    #region - Implement Composer
                    /// <summary>
                    /// Requires exactly two parts, the bar first and then the pill. The row width
                    /// is widthBound, or the screen width minus two font sizes. The bar takes the
                    /// rest of the row at 0.06 font size thick. For example, a row of 328 and a
                    /// pill of 100 give a 228-wide bar, 0.96 thick at fs 16.
                    /// </summary>
                    public override void measureAutoSize(Layout.Context context, Layoutable target) {
                        var boxView = target.source as ComposerView;
                        if(boxView != null) {
                            var parts = boxView.layoutable.autoPositionParts;
                            if(parts.Count == 2 && parts[0] == boxView.hbar.layoutable) {
                                Layoutable mainBox = parts[1];
                                double fs = boxView.getFontSize();
                                double width = boxView.widthBound ?? Platform.device.screenWidth - fs * 2;
                                boxView.hbar.layoutable.applyContentMeasure(context, new Size(width - mainBox.width, fs * 0.06));
                                if(boxView.hbar.pathViews.Count == 1) {
                                    boxView.hbar.pathViews[0].layoutable.applyContentMeasure(context, new Size(width - mainBox.width, fs * 0.06));
                                }
                                else {
                                    Assert.DebugFalse();
                                }
                                // The whole title box spans the full row, takes its height and
                                // centerline from the pill, and has an empty margin.
                                target.applyContentMeasure(context, new Size(width, mainBox.height), new Margin(), boxView.font, mainBox.centerline, -10000000);
                            }
                            else {
                                Assert.DebugFalse();
                            }
                        }
                        else {
                            Assert.DebugFalse();
                        }
                    }
                    /// <summary>
                    /// The pill is placed at the origin and the bar directly to its right, centered
                    /// vertically by subtracting half the bar's thickness. For example, a pill 24
                    /// high at fs 16 puts the bar at y = 12 - 0.48 = 11.52.
                    /// </summary>
                    public override void composeAutoParts(Layout.Context context, Layoutable target) {
                        var boxView = target.source as ComposerView;
                        if(boxView != null) {
                            var parts = boxView.layoutable.autoPositionParts;
                            if(parts.Count == 2 && parts[0] == boxView.hbar.layoutable) {
                                Layoutable mainBox = parts[1];
                                double fs = boxView.getFontSize();
                                target.setChildPosition(mainBox, new Position());
                                target.setChildPosition(boxView.hbar.layoutable, new Position(mainBox.width, mainBox.height * 0.5 - fs * 0.03));
                            }
                            else {
                                Assert.DebugFalse();
                            }
                        }
                        else {
                            Assert.DebugFalse();
                        }
                    }
                    #endregion
                }
                #endregion
            }
        }

        /// <summary>
        /// Content pane that builds the viewer's root model and loads its parts on demand. It keeps
        /// the part models, their load flags, and the container view model that every part is
        /// appended to.
        /// </summary>
        public class ViewerPane: ContentViewPane {
            public readonly ProblemWindow solutionViewer;
            private Model __noteContainerModel;
            private bool __progressiveLoad;
            private ViewModel partContainerViewModel;

            public ViewerPane(ProblemWindow solutionViewer): base(solutionViewer) {
                this.solutionViewer = solutionViewer;
                // Starts from the window's setting. setProgessiveLoad can turn progressive loading
                // on later, and createRootModel reads this value to decide whether to load the
                // parts upfront.
                this.__progressiveLoad = this.solutionViewer.progressiveLoad;
            }

            public FXCore.Problem.SolutionInfo solutionInfo => solutionViewer.solutionInfo;

            public bool isErrorSolution => solutionInfo.isError;

            public bool allowSolutionVisible => solutionViewer.allowSolutionVisible;

            /// <summary>
            /// Vertical box created on first use to hold the notes, with the padding in em units
            /// given below.
            /// </summary>
            private Model noteContainerModel {
                get {
                    if(__noteContainerModel == null) {
                        var frame = new VerticalBoxModel();
                        frame.paddingSpec = new PaddingSpec(new StyleSpec.Padding(new StyleSpec.Sides(0.2, 0.4, 0.2, 0.4), true));
                        __noteContainerModel = frame;
                    }
                    return __noteContainerModel;
                }
            }
            /// <summary>
            /// It may be null until loadNote has added the note model to the part container.
            /// </summary>
            public ViewModel noteContainer => viewModel(noteContainerModel);

            #region - LazyLoad parts
            public void setProgessiveLoad() {
                __progressiveLoad = true;
            }

            private bool __answerLoaded, __solutionLoaded, __noteLoaded;
            public bool answerLoaded => __answerLoaded;
            public bool solutionLoaded => __solutionLoaded;
            public bool noteLoaded => __noteLoaded;

            private Model __problemTextBox;
            public Model problemTextBox => __problemTextBox;
            /// <summary>
            /// Returns 0x0 until the problem text box exists and has a defined measure.
            /// openSolution relies on this when no field is selected.
            /// </summary>
            public Size problemTextBoxSize {
                get {
                    Model tb = __problemTextBox;
                    if(tb != null) {
                        View v = viewFor(tb);
                        if(v != null && v.layoutable.measureDefined) {
                            return v.size;
                        }
                        else {
                            return new Size();
                        }
                    }
                    else {
                        return new Size();
                    }
                }
            }

            private Model __answerBox;
            public Model answerBox => __answerBox; 

            /// <summary>
            /// The same model holds the solution body or, for a failed solution, the error body.
            /// </summary>
            public readonly VerticalBoxModel characterRootModel = new VerticalBoxModel();
            public Model solutionBox => characterRootModel;
            public Size solutionBoxSize {
                get {
                    Model sb = solutionBox;
                    if(sb != null) {
                        View v = viewFor(sb);
                        if(v != null && v.layoutable.measureDefined) {
                            return v.size;
                        }
                        else {
                            return new Size();
                        }
                    }
                    else {
                        return new Size();
                    }
                }
            }

            private Model __invisibleMessageBox;
            public Model invisibleMessageBox => __invisibleMessageBox;

            /// <summary>
            /// Builds the root model in this order: the composer as the root's child, then the
            /// framed problem text, then the parts. The parts are loaded now unless progressive
            /// loading is on, and a failed solution gets only the error part.
            /// partContainerViewModel must be set before any part is added.
            /// </summary>
            protected override RootModel createRootModel() {
                ContentRootModel rootFrame = new ContentViewPane.ContentRootModel(this);
                double widthBound = this.widthBound;

                var solutionComposer = new SolutionComposer(this);
                // The composer's minimum width is the pane's full widthBound, converted to logical
                // pixel units.
                solutionComposer.minSizeSpec = SizeSpec.fixedWidthSpec(Measure.converToLogicalPixelUnit(widthBound));
                solutionComposer.paddingSpec = new PaddingSpec(new StyleSpec.Padding(new StyleSpec.Sides(0.5, 1, 0.5, 1), true));

                rootFrame.addChild(solutionComposer);
                var solutionComposerViewModel = rootFrame.viewModel;
                partContainerViewModel = viewModel(solutionComposer);
                Assert.Debug(partContainerViewModel != null);

                var problemText = solutionInfo.problemText;

                // MinWidth is fixed as 60% of the width bound
                problemText.minSizeSpec = SizeSpec.fixedWidthSpec(Measure.converToLogicalPixelUnit(widthBound * 0.6));

                // For example, a widthBound of 400 gives the problem text a fixed minimum width of
                // 240 and a width bound of 320, in logical units.
                double maxProblemWidth = Measure.converToLogicalPixelUnit(widthBound) * 0.8;
                problemText.widthBoundSpec = new WidthBoundSpec(maxProblemWidth);

                problemText.paddingSpec = PaddingSpec.em(1.3, 0.5, 1.3, 0.5);

                // The frame uses the product theme color, with a border width converted from 3
                // logical pixels to device pixels.
                var problemTextWindow = FXCore.ModelBox.frame(problemText, Platform.device.logicalToDevicePixel(3.0), null, Product.themeColor, 1);
                problemTextWindow.attachViewTag(View.Tag.center);

                addChildModel(partContainerViewModel, problemTextWindow);
                this.__problemTextBox = problemTextWindow;

                if(!isErrorSolution) {
                    if(!__progressiveLoad) {
                        loadAnswer();
                        loadSolution();
                        loadNote();
                    }
                }
                else {
                    loadError();
                }

                return rootFrame;
            }

            /// <summary>
            /// When the solution is not loaded yet, rootModel is read only for its side effect of
            /// creating the root model, so that the parts exist before the view model lookup.
            /// </summary>
            public ViewModel characterRootViewModel {
                get {
                    if(!__solutionLoaded) {
                        // Lazy load
                        var _ = rootModel;
                    }
                    return viewModel(characterRootModel);
                }
            }

            /// <summary>
            /// Runs once, and never for a failed solution. A missing answer still sets the flag, so
            /// no answer box is shown and loading moves on. The answer appears under an outlined
            /// "Answer" heading.
            /// </summary>
            public void loadAnswer() {
                if(!__answerLoaded && !isErrorSolution) {
                    var answerBox = solutionInfo.answer;
                    if(answerBox != null) {
                        answerBox.attachViewTag(View.Tag.center);
                        answerBox.paddingSpec = new PaddingSpec(new StyleSpec.Padding(new StyleSpec.Sides(0.0, 0.2, 0.0, 0.2), true));
                        loadPart(answerBox, "Answer", StyleSpec.Color.Brick, filledBox:false);

                        __answerBox = answerBox;
                    }

                    __answerLoaded = true;
                }
            }

            /// <summary>
            /// Adds the solution under an outlined heading and unlocks rendering. When the solution
            /// may not be shown and an answer exists, it also adds the premium-pack message once.
            /// That message is appended after the solution but is then positioned over it by the
            /// composer.
            /// </summary>
            public void loadSolution() {
                if(!__solutionLoaded && !isErrorSolution) {
                    loadPart(characterRootModel, "Solution", StyleSpec.Color.MuteBlue, filledBox: false);

                    __solutionLoaded = true;
                    solutionViewer.unlockRender();

                    if(!allowSolutionVisible && __answerBox != null) {
                        Assert.Debug(__invisibleMessageBox == null);
                        __invisibleMessageBox = new StaticText(Localization.str("To view solution, need premium pack"), FXCore.Font.TypeFace.unspecifiedFace, FXCore.Font.TypeStyle.normal, (int) (Platform.device.normalFontSizeLogical * 0.8), StyleSpec.Color.DarkerGray);
                        Assert.Debug(partContainerViewModel != null);
                        addChildModel(partContainerViewModel, __invisibleMessageBox);
                    }
                }
            }

            /// <summary>
            /// Not guarded by a load flag. The error reuses the solution model as its body and gets
            /// a filled heading.
            /// </summary>
            public void loadError() {
                if(isErrorSolution && solutionInfo.error != null) {
                    loadPart(characterRootModel, "Error", StyleSpec.Color.Brick, filledBox: true);
                    solutionViewer.unlockRender();
                }
                else {
                    Assert.DebugFalse();
                }
            }

            /// <summary>
            /// Runs once, and never for a failed solution. Each unlockRender call after the first
            /// one repeats an unlock that already happened.
            /// </summary>
            public void loadNote() {
                if(!__noteLoaded && !isErrorSolution) {
                    loadPart(noteContainerModel, "Notes", StyleSpec.Color.DreamGreen, filledBox: true);

                    __noteLoaded = true;
                    solutionViewer.unlockRender();
                }
            }

            /// <summary>
            /// Appends a TitleBox heading and then the part itself to the part container, so each
            /// part appears below its heading in load order. The pill uses 0.8 of the normal font
            /// size, truncated to an int. A filled pill has a themed background and white text, and
            /// an outlined pill has no background and themed text.
            /// </summary>
            private void loadPart(Model part, string titleText, StyleSpec.Color themeColor, bool filledBox) {
                Assert.Debug(partContainerViewModel != null);
                int fs = (int) (Platform.device.normalFontSizeLogical * 0.8);
                double borderThickness = 2;

                var partName = FXCore.ModelBox.textPillBox(
                    titleText,
                    background: filledBox ? themeColor : StyleSpec.Color.None,
                    borderColor: themeColor,
                    borderWidth: borderThickness,
                    typeFace: FXCore.Font.TypeFace.textNonSerif,
                    typeStyle: FXCore.Font.TypeStyle.bold,
                    typeSize: fs,
                    textColor: filledBox ? StyleSpec.Color.White : themeColor
                );

                {
                    var text = partName.content;
                    if(text != null) {
                        text.paddingSpec = PaddingSpec.em(0.5, 0.1, 0.5, 0);
                    }
                }

                var boxView = new TitleBox(this, partName, themeColor);
                boxView.marginSpec = Margin.Spec.em(0, 1.0, 0, 1.0);
                boxView.addChild(partName);

                Assert.Debug(partContainerViewModel != null);
                addChildModel(partContainerViewModel, boxView);

                addChildModel(partContainerViewModel, part);
            }
            #endregion
        }
    }
}
