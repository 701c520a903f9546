/*
 * Supplies a CharacterPlayerWindow with everything it needs to play one solution. Trait carries
 * the fonts, colour, size choice and screen size. The content, note, marker and focus panes are
 * created on first use. Widths, mode and per-frame animation rates are read from the owning
 * MathSolutionView, which reads several of them from its page. ViewerPane builds the content model
 * tree, and measureSize and the viewport methods tie the window's geometry back to the view's
 * scrolling.
 */
using System;
using System.Collections.Generic;

using FXCore;

namespace FXFront {
    public class SolutionWindow : CharacterPlayerWindow {
        /// <summary>
        /// Selects which device font size ViewerPane uses for its default font.
        /// </summary>
        public enum PresentationSize {
            normal,
            large,
            xLarge

        }
        /// <summary>
        /// Value bundle built once by MathSolutionView and stored read-only in the window.
        /// </summary>
        public struct Trait {
            public FXCore.Font.Style defaultFontStyle;
            public StyleSpec.Color forgroundColor;
            public SolutionWindow.PresentationSize presentationSize;
            public bool isPartialPlay;
            /// <summary>
            /// Passed to the base window constructor.
            /// </summary>
            public Size screenSize;

            public Trait(FXCore.Font.Style defaultFontStyle,
                        StyleSpec.Color forgroundColor, SolutionWindow.PresentationSize presentationSize,
                        bool isPartialPlay, Size screenSize) {
                this.defaultFontStyle = defaultFontStyle;
                this.forgroundColor = forgroundColor;
                this.presentationSize = presentationSize;
                this.isPartialPlay = isPartialPlay;
                this.screenSize = screenSize;
            }
        }

        /// <summary>
        /// Content pane whose model tree is a screen-wide vertical box. It holds the framed problem
        /// text, on full play only, followed by the characters' box.
        /// </summary>
        public class ViewerPane : ContentViewPane {
            public readonly SolutionWindow solutionPlayer;
            private readonly FXCore.Font.Style __defaultFontStyle;

            public override FXCore.Font.Style defaultFontStyle => __defaultFontStyle;

            public ViewerPane(SolutionWindow solutionPlayer) : base(solutionPlayer) {
                this.solutionPlayer = solutionPlayer;

                // Every PresentationSize value assigns a size, so 0 remains only for a value
                // outside the enum.
                int fontSize = 0;
                switch (solutionPlayer.presentationSize) {
                    case PresentationSize.normal:
                        fontSize = (int)Platform.device.solutionPlayFontSize;
                        break;
                    case PresentationSize.large:
                        fontSize = (int)Platform.device.solutionPlayLargeFontSize;
                        break;
                    case PresentationSize.xLarge:
                        fontSize = (int)Platform.device.solutionPlayXLargeFontSize;
                        break;
                }
                __defaultFontStyle = new FXCore.Font.Style(FXCore.Font.TypeFace.textWithSerif, FXCore.Font.TypeStyle.normal,
                        fontSize);
            }

            /// <summary>
            /// Created once and reused, so createRootModel and characterRootViewModel refer to the
            /// same model.
            /// </summary>
            private Model __characterRootModel;
            public Model characterRootModel {
                get {
                    if (__characterRootModel == null) {
                        __characterRootModel = new VerticalBoxModel(0) {
                            marginSpec = Margin.Spec.em(0, 1, 0, 1)
                        };
                    }
                    return __characterRootModel;
                }
            }

            /// <summary>
            /// Builds the tree as root, then the screen-wide sub-window box, then the optional
            /// problem frame and the character box. The sub-window must be added to the root before
            /// viewModel can find its view model.
            /// </summary>
            override protected RootModel createRootModel() {
                var root = new ContentRootModel(this);

                double screenWWidth = Platform.device.screenLogicalWidth;

                // Setting the minimum width to the full screen width keeps the sub-window from
                // shrinking narrower than the screen.
                VerticalBoxModel subWindowRootModel = new VerticalBoxModel(0) {
                    minSizeSpec = SizeSpec.fixedWidthSpec(Measure.converToLogicalPixelUnit(screenWWidth)),
                    paddingSpec = new PaddingSpec(new StyleSpec.Padding(
                            new StyleSpec.Sides(0.5, 0.5, 0.5, 0.5), true))
                };

                root.addChild(subWindowRootModel);

                var vm = root.viewModel;
                var svm = viewModel(subWindowRootModel);

                // The sub-window was just added to the root, so a view model is expected.
                Assert.Debug(svm != null);

                if (!solutionPlayer.isPartialPlay) {
                    ProblemText problemText = solutionPlayer.solutionInfo.problemText;
                    // Sizes depend on screen width. For example, at 1000 logical units the text
                    // gets a 600 minimum width and an 800 width bound.
                    double widthBound = Measure.converToLogicalPixelUnit(screenWWidth) * 0.8;
                    problemText.minSizeSpec = SizeSpec.fixedWidthSpec(Measure.converToLogicalPixelUnit(screenWWidth) * 0.6);
                    problemText.widthBoundSpec = new WidthBoundSpec(widthBound);
                    problemText.paddingSpec = PaddingSpec.em(1.3, 0.5, 1.3, 0.5);

                    // Surrounds the problem text with a white frame 3 logical pixels thick,
                    // converted to device pixels.
                    ModelBox bordered = ModelBox.frame(problemText,
                            Platform.device.logicalToDevicePixel(3), null, StyleSpec.Color.White);
                    bordered.paddingSpec = PaddingSpec.em(3, 0.6, 0, 0);

                    addChildModel(svm, bordered);
                }

                // Added last, so in the vertical box the characters sit below the problem frame.
                addChildModel(svm, characterRootModel);
                return root;
            }

            /// <summary>
            /// Looked up each time through viewModel, for the single cached characterRootModel.
            /// </summary>
            public ViewModel characterRootViewModel => 
                    viewModel(characterRootModel);

            public override void updateView() {
                base.updateView();
            }
        }

        public readonly MathSolutionView mathSolutionView;
        public readonly Problem.SolutionInfo solutionInfo;
        public readonly Trait trait;
        public PresentationSize presentationSize => trait.presentationSize;
        public bool isPartialPlay => trait.isPartialPlay;

        /// <summary>
        /// The base constructor receives the solution steps, the main and inactive characters, and
        /// the trait's screen size.
        /// </summary>
        public SolutionWindow(MathSolutionView mathSolutionView,
                Problem.SolutionInfo solutionInfo, Character character, List<Character> inactiveCharacters,
                Trait trait)
                : base(solutionInfo.steps, character, inactiveCharacters, trait.screenSize) {
            this.mathSolutionView = mathSolutionView;
            this.solutionInfo = solutionInfo;
            Assert.Debug(solutionInfo.steps != null);
            this.trait = trait;
        }

        /// <summary>
        /// These read through MathSolutionView, which in turn reads from its SolutionPage, so the
        /// page controls the layout mode and widths.
        /// </summary>
        override public Mode mode => mathSolutionView.mode;
        override public double solutionFitWidth => mathSolutionView.solutionFitWidth;
        override public double noteFitWidth => mathSolutionView.noteFitWidth;
        /// <summary>
        /// Uses only the solution column width, without the note width.
        /// </summary>
        public override double widthBound => mathSolutionView.solutionFitWidth;

        /// <summary>
        /// Comes from the Trait, which MathSolutionView builds with the normal
        /// solutionPlayFontSize, unlike ViewerPane's font, which follows presentationSize.
        /// </summary>
        public override FXCore.Font.Style defaultFontStyle => trait.defaultFontStyle;
        public override StyleSpec.Color forgroundColor => StyleSpec.Color.White;
        /// <summary>
        /// All four rates come from MathSolutionView's speed level, so a speed change reaches the
        /// animation through these overrides.
        /// </summary>
        public override int pauseFrameCount => mathSolutionView.pauseFrameCount;
        public override double transparencyPerFrame => mathSolutionView.transparencyPerFrame;
        public override double movePixelPerFrame => mathSolutionView.movePixelPerFrame;
        public override double strokePixelPerFrame => mathSolutionView.strokePixelPerFrame;

        /// <summary>
        /// The content pane is the lazily created ViewerPane.
        /// </summary>
        public override ContentViewPane contentPane => solutionPlayerPane;

        private ViewerPane __solutionPlayerPane = null;
        public ViewerPane solutionPlayerPane {
            get {
                if (__solutionPlayerPane == null) {
                    __solutionPlayerPane = new ViewerPane(this);
                }
                return __solutionPlayerPane;
            }
        }
        public override ViewModel characterRootViewModel => solutionPlayerPane.characterRootViewModel;


        /// <summary>
        /// Created on first access. noteHolder returns the same instance.
        /// </summary>
        private NotePane __notePane = null;
        public NotePane notePane {
            get {
                if (__notePane == null) {
                    __notePane = new NotePane(this);
                }
                return __notePane;
            }
        }

        override public NoteHolder noteHolder => notePane;

        private MarkerPane __markerPane = null;
        public override MarkerPane markerPane {
            get {
                if (__markerPane == null) {
                    __markerPane = new MarkerPane(this);
                }
                return __markerPane;
            }
        }


        private __FocusPane __playerFocusPane = null;
        public override __FocusPane playerFocusPane {
            get {
                if (__playerFocusPane == null) {
                    __playerFocusPane = new __FocusPane(this);
                }
                return __playerFocusPane;
            }
        }



        /// <summary>
        /// A new list is built on every access. This order puts the focus pane first and the
        /// content pane second.
        /// </summary>
        override public List<ViewPane> viewPanes => new List<ViewPane> {
                focusPane,
                contentPane,
                markerPane,
                notePane
        };

        /// <summary>
        /// Same panes as viewPanes, but the content pane comes before the focus pane when updating.
        /// </summary>
        override public List<ViewPane> viewPaneUpdateList => new List<ViewPane> {
                contentPane,
                focusPane,
                markerPane,
                notePane
        };

        /// <summary>
        /// Takes the larger of each dimension from the content and the notes. For example, content
        /// 500x800 and notes 300x900 give 500x900.
        /// </summary>
        override public Size measureSize {
            get {
                var cpSize = base.measureSize;
                var nSize = notePane.measuredSize;
                return new Size(Math.Max(cpSize.width, nSize.width), Math.Max(cpSize.height, nSize.height));
            }
        }

        override public Rect getViewPort {
            get => mathSolutionView.scrollViewPort;
        }

        /// <summary>
        /// Expands the requested edges outward by the margin before scrolling. For example, left 10
        /// with margin 5 becomes 5. It returns true in every case.
        /// </summary>
        public override bool setViewPort(double left, double top, double right, double bottom, Margin margin) {
            Rect rect = new Rect(left - margin.left, top - margin.top, right + margin.right, bottom + margin.bottom);
            mathSolutionView.setScrollViewPort(rect, false);
            return true;
        }
    }
}
