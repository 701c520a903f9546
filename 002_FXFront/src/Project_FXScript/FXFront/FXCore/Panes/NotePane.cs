using System;
using System.Linq;
using System.Collections.Generic;
using CSExtension;

using Object = System.Object;
using Type = System.Type;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Newtonsoft.Json;
using StyleSpec = FXCore.StyleSpec;

namespace FXCore
{
    /// <summary>
    /// Shows each note either as a balloon or, once hidden, as a side note. Every shown note keeps
    /// one NoteInfo keyed by its model.
    /// </summary>
    public class NotePane : ViewPane, NoteHolder
    {
        public readonly CharacterPlayerWindow charWindow;

        private BalloonNoteContainer __balloonContainer = null;
        public BalloonNoteContainer balloonContainer
        {
            get
            {
                if(__balloonContainer == null)
                {
                    __balloonContainer = new BalloonNoteContainer(this);
                }
                return __balloonContainer;
            }
        }

        private SideNoteContainer __sideContainer = null;
        public SideNoteContainer sideContainer
        {
            get
            {
                if(__sideContainer == null)
                {
                    __sideContainer = new SideNoteContainer(this);
                }
                return __sideContainer;
            }
        }

        public NotePane(CharacterPlayerWindow charWindow) : base (charWindow)
        {
            this.charWindow = charWindow;
        }

        public CharacterPlayerWindow.Mode mode => this.charWindow.mode;
        public Double solutionFitWidth => this.charWindow.solutionFitWidth;
        public Double noteFitWidth => this.charWindow.noteFitWidth;
        public Double sideNoteHeaderMargin => this.charWindow.defaultFontSize * 1.1;

        public Double windowFitWidth => this.charWindow.windowFitWidth;
        public Size screenSize => this.charWindow.screenSize;

        protected override ViewPane.RootModel createRootModel()
        {
            var root = new RootModel(this);
            // Both containers must be created here, in this order. RootContainerView's composer
            // expects parts[0] to be the balloon container and parts[1] the side container.
            Assert.Debug(this.__balloonContainer == null && this.__sideContainer == null);
            root.addChild(this.balloonContainer, this.sideContainer);
            var rootView = root.viewModel;

            return root;
        }

        private Dictionary<Model, NoteInfo> __notes = new Dictionary<Model, NoteInfo> {};
        private List<Model> __skippedNotes = new List<Model>{};

        public NoteInfo getNoteInfo(Note note)
        {
            if(__notes.ContainsKey(note.model))
            {
                return __notes[note.model];
            }
            return null;
        }

        /// <summary>
        /// Order matters. The width bound is set before the content joins the tree, and the target
        /// bound is recorded before the balloon is added. Showing the same note twice only asserts.
        /// </summary>
        public void showNote(Note note)
        {
            if(__notes.ContainsKey(note.model) == false)
            {
                var balloonNote = new BalloonNote(this, note);
                
                // Example: if noteFitWidth converts to 300 and the play font is 16, the bound is
                // 300 - 24 = 276.
                var bnoteFilWwidth = Measure.converToLogicalPixelUnit(this.noteFitWidth) - 1.5 * Platform.device.solutionPlayFontSize;
                note.contentModel.widthBoundSpec = new WidthBoundSpec(bnoteFilWwidth);

                balloonNote.preCaptureTargetViewBound();

                var noteInfo = new NoteInfo(note, balloonNote);
                __notes[note.model] = noteInfo;

                this.addChildModel(this.balloonContainer, balloonNote);
                this.addChildModel(balloonNote, note.contentModel);
            }
            else
            {
                Assert.DebugFalse();
            }
        }

        public void undoShowNote(Model content)
        {
            var noteInfo = __notes[content];
            if(noteInfo != null)
            {
                removeChildModel(this.balloonContainer, noteInfo.balloonNote);
                removeChildModel(noteInfo.balloonNote, content);
                
                this.__notes.Remove(content);
                this.clearInactiveModel(content);
            }
            else
            {
                Assert.DebugFalse();
            }
        }

        /// <summary>
        /// Moves the content from its balloon to a new side note. The NoteInfo stays registered, so
        /// undoHideNote can reattach it to the same balloon. The content view's display update is
        /// locked here and unlocked in undoHideNote, so the two calls must pair.
        /// </summary>
        public void hideNote(ViewModel reference, Model content)
        {
            var noteInfo = __notes[content];
            if(noteInfo != null)
            {
                this.removeChildModel(this.balloonContainer, noteInfo.balloonNote);

                var sideNote = new SideNote(this, noteInfo.note);
                addChildModel(this.sideContainer, sideNote);
                addChildModel(sideNote, noteInfo.note.contentModel);

                var view = viewFor(noteInfo.note.contentModel);
                if(view != null)
                {
                    view.layoutable.invalidateTree();
                    view.invalidateDisplayTree();
                    if(view.display != null)
                    {
                        view.display.lockUpdate();
                    }
                    else
                    {
                        Assert.DebugFalse();
                    }
                }

                // A note can be hidden only once before it is restored.
                Assert.Debug(noteInfo.sideNote == null);
                noteInfo.sideNote = sideNote;
            }
            else
            {
                Assert.DebugFalse();
            }            
        }

        /// <summary>
        /// Reverses hideNote and needs the side note that hideNote recorded.
        /// </summary>
        public void undoHideNote(Model content)
        {
            var noteInfo = __notes[content];
            if(noteInfo != null && noteInfo.sideNote != null)
            {
                var sideNote = noteInfo.sideNote;
                this.removeChildModel(this.sideContainer, sideNote);
                
                this.addChildModel(this.balloonContainer, noteInfo.balloonNote);
                this.addChildModel(noteInfo.balloonNote, content);
                
                var view = viewFor(content);
                if(view != null)
                {
                    view.layoutable.invalidateTree();
                    view.invalidateDisplayTree();
                    if(view.display is Display display)
                    {
                        display.unlockUpdate();
                    }
                    else
                    {
                        Assert.DebugFalse();
                    }
                }

                noteInfo.sideNote = null;
            }
            else
            {
                Assert.DebugFalse();
            }
        }

        /// <summary>
        /// Kept without duplicates.
        /// </summary>
        public void skipNote(Model reference)
        {
            if(__skippedNotes.Contains(reference) == false)
            {
                this.__skippedNotes.Add(reference);
            }
        }

        public bool isSkipedNote(Model reference)
        {
            return __skippedNotes.Contains(reference);
        }

        private Layout.Context lcontext;

        /// <summary>
        /// The layout context is made once and reset on each update. View models refresh first,
        /// then the tree is measured, then laid out.
        /// </summary>
        public override void updateView()
        {
            if(lcontext == null)
            {
                lcontext = new Layout.Context(this);
            }
            rootViewModel.refreshView();
            lcontext.reset(this);
            rootView.layoutable.measure(lcontext);
            rootView.layoutable.layout(lcontext);
       }

        public override void updateDisplay(Display.Context context)
        {
            base.updateDisplay(context);
        }

        public class NoteInfo
        {
            public readonly Note note;
            public readonly BalloonNote balloonNote;
            public SideNote sideNote;

            public NoteInfo(Note note, BalloonNote balloonNote)
            {
                this.note = note;
                this.balloonNote = balloonNote;
            }
        }

        public class RootModel : ViewPane.RootModel
        {
            public readonly NotePane notePane;

            private RootContainerView __view = null;
            public override RootView view
            {
                get
                {
                    if(__view == null)
                    {
                        __view = new RootContainerView(notePane);
                    }
                    return __view;
                }
            }

            public RootModel(NotePane notePane) : base(notePane)
            {
                this.notePane = notePane;
            }

            public override View createViewFrame(ViewModel vmodel, List<ViewModel> args)
            {
                // The root model always hands out its single cached view.
                Assert.Debug(viewModel == vmodel && viewModel.view == null);
                return view;
            }
        }

        private class RootContainerView : ViewPane.RootView
        {
            public readonly NotePane notePane;
            public RootContainerView(NotePane notePane) : base(notePane, __composer)
            {
                this.notePane = notePane;
                // The root sits at the pane origin. Its font is 0.9 of the default, truncated: 20
                // gives 18, and 15 gives 13.
                layoutable.positionSpec = new Position.Spec(0.0, 0.0);

                var font = notePane.viewWindow.defaultFontSize;
                this.measureSpec.fontStyle = new Font.Style(
                    Font.TypeFace.unspecifiedFace,
                    Font.TypeStyle.unspecifiedStyle,
                    (int)((0.9) * font));
            }

            protected override DisplayPane.RootContainer createRootDisplayContainer(DisplayPane dispPane)
            {
                return new DisplayPane.RootContainer(dispPane, DisplayPane.Layer.Note);
            }

            private static readonly __Composer __composer = new __Composer();

            private class __Composer : Composer
            {
                public override void measureAutoSize(Layout.Context context, Layoutable target)
                {
                    if(target.source is RootContainerView view)
                    {
                        var parts = view.layoutable.autoPositionMeasureParts;
                        if(parts.Count == 2)
                        {
                            var balloonContainerView = parts[0].source as BalloonNoteContainer.__View;
                            var sideContainerView = parts[1].source as SideNoteContainer.__View;
                            if(balloonContainerView != null && sideContainerView != null)
                            {
                                var notePane = view.notePane;
                                // The side container starts sideNoteHeaderMargin left of
                                // solutionFitWidth (see composeAutoParts), so the two overlap by
                                // that margin. Example: 400 + 320 - 22 = 698. The height is the
                                // taller of the two containers.
                                var size = new Size(notePane.solutionFitWidth + sideContainerView.width - notePane.sideNoteHeaderMargin, Math.Max(balloonContainerView.height, sideContainerView.height));
                                target.applyContentMeasure(context, size, new Margin(), view.font, 0.0, -1e7);
                                return;
                            }
                            Assert.DebugFalse();
                            return;
                        }
                        Assert.DebugFalse();
                        return;
                    }
                    Assert.DebugFalse();
                }

                public override void composeAutoParts(Layout.Context context, Layoutable target)
                {
                    if(target.source is RootContainerView view)
                    {
                        var parts = view.layoutable.autoPositionMeasureParts;
                        if(parts.Count == 2)
                        {
                            var balloonContainerView = parts[0].source as BalloonNoteContainer.__View;
                            var sideContainerView = parts[1].source as SideNoteContainer.__View;
                            if(balloonContainerView != null && sideContainerView != null)
                            {
                                var notePane = view.notePane;
                                target.setChildPosition(balloonContainerView.layoutable, 0.0, 0.0);
                                target.setChildPosition(sideContainerView.layoutable, notePane.solutionFitWidth - notePane.sideNoteHeaderMargin, 0.0);
                                return;
                            }
                            Assert.DebugFalse();
                            return;
                        }
                        Assert.DebugFalse();
                        return;
                    }
                    Assert.DebugFalse();
                }
            }
        }
    }
}
