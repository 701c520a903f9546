/*
 * Shows one Model in a window. ModelWindow attaches mainModel as the only child of the content
 * pane's root view model. It then renders the content pane through a RenderContext bound to the
 * display pane. ModelFocusWindow adds a focus pane to updating and rendering, routes touches to
 * the content pane, and can pick an initial focus. BracketWrapperView is a horizontally composed
 * view of up to three tagged children: a left bracket, content and a right bracket. Its accessors
 * find these children by tag, not by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

using JToken = Newtonsoft.Json.Linq.JToken;
using JArray = Newtonsoft.Json.Linq.JArray;
using JObject = Newtonsoft.Json.Linq.JObject;

namespace FXCore {
    /*
     * ModelWindow: mainModelに対するViewModelを持つ．
     */

    /* Model both */
    public class ModelWindow:ViewWindow, TRenderable {
        public readonly Model mainModel;
        /// <summary>
        /// Looked up from contentPane on every access, so it stays null until updateView has added
        /// mainModel under the root view model.
        /// </summary>
        public ViewModel mainViewModel {
            get {
                return contentPane.viewModel(mainModel);
            }
        }
        /// <summary>
        /// Created once in the constructor; render resets it to displayPane before each pass.
        /// </summary>
        public readonly Display.RenderContext dcontext;
    
        /// <summary>
        /// The intent is always viewer. A null touchControl leaves the base to build one lazily
        /// through registerTouchControl on first use.
        /// </summary>
        public ModelWindow(Model mainModel, ViewWindowTouchControl touchControl=null):base(Intent.viewer, touchControl) {
            this.mainModel = mainModel;

            // Reading displayPane here runs its lazy creation, so the display pane exists from
            // construction on.
            this.dcontext = new Display.RenderContext(displayPane);
        }

        /* ViewPane */
        public override List<ViewPane> viewPanes {
            get {
                return new List<ViewPane> { contentPane };
            }
        }
        public override List<ViewPane> viewPaneUpdateList {
            get {
                return new List<ViewPane> { contentPane };
            }
        }
        /// <summary>
        /// The first call adds mainModel as the root's child. Later calls only check, in debug
        /// builds, that it is still the root's single child. This runs before base.updateView so
        /// the panes update with the model already present.
        /// </summary>
        public override void updateView() {
            var root = contentPane.rootViewModel;

            if (mainViewModel == null) {
                contentPane.addChildModel(contentPane.rootViewModel, mainModel);
            } else {
                Assert.Debug(root.childList.Contains(mainViewModel) && root.childCount == 1);
            }
            base.updateView();
        }
        /* TRenderable */
        public override bool render(DrawContext context) {
            // The order matters. The view is updated, the context is reset and opened, the content
            // pane draws into it, and only after endRender is the display pane drawn to the
            // platform context. Always returns true.
            updateView();
            dcontext.reset(displayPane);

            dcontext.beginRender();
            contentPane.updateDisplay(dcontext);
            dcontext.endRender();

            displayPane.draw(context);
            return true;
        }
    }

    public class ModelFocusWindow:ModelWindow {
        public ModelFocusWindow(Model mainModel):base(mainModel) {
        }
        
        /// <summary>
        /// Used only when no touch control reached the base constructor. This class's constructor
        /// passes none, so the focus control is created on the first touchControl access.
        /// </summary>
        protected override ViewWindowTouchControl registerTouchControl() {
            return new ViewWindowTouchFocusControl(this); // default: focusAuto=false
        }
        /// <summary>
        /// The base returns null here, so a plain ModelWindow's dispatchTouchEvent returns false,
        /// while this window sends touches to its content pane.
        /// </summary>
        public override ViewPane touchPane {
            get {
                return contentPane;
            }
        }
        
        /* ViewPane */
        public override List<ViewPane> viewPanes {
            get {
                return new List<ViewPane> { contentPane, touchFocusPane };
            }
        }
        /// <summary>
        /// The focus pane is in the update list too, so base.updateView updates it along with the
        /// content.
        /// </summary>
        public override List<ViewPane> viewPaneUpdateList {
            get {
                return viewPanes;
            }
        }
        public override void updateView() {
            base.updateView();
        }
        /* TRenderable */
        public override bool render(DrawContext context) {
            updateView();
            dcontext.reset(displayPane);

            dcontext.beginRender();
            contentPane.updateDisplay(dcontext);
            // The focus pane draws into the same render context after the content. If it is
            // missing, the miss is logged and the content still renders.
            var fpane = touchFocusPane;
            if (fpane != null) {
                fpane.updateDisplay(dcontext);
            } else {
                Logger.ui("ModelFocusWindow:: missing touchFocusPane", false);
            }
            dcontext.endRender();

            displayPane.draw(context);
            return true;
        }
        /// <summary>
        /// Updates first so the view tree exists. It then walks the views top down and focuses the
        /// first focusable one. The callback returns false after setting focus and true to keep
        /// walking.
        /// </summary>
        public void setInitialFocus() {
            updateView();
            if (touchPane != null) {
                touchPane.rootView.visitTopDownDescendents((View v) => {
                    Assert.Debug(v != null);
                    if (v.focusable) {
                        setFocus(v);
                        return false;
                    } else {
                        return true;
                    }
                });
            }
        }
    }
    
    /* Compositor(表示用実装) */
    /* External Composite */
    /* Bracket wrapped dynamic composite view */
    public class BracketWrapperView:View {
        /// <summary>
        /// Children are laid out by the horizontal composer. A small em-based padding is set on the
        /// measure spec.
        /// </summary>
        public BracketWrapperView(ViewPane viewPane, ViewModel viewModel = null) :
            base(viewPane, null, Composer.horizontalComposer) {
            measureSpec.padding = Padding.Spec.em(0.0, 0.1, 0.0, 0.1);
        }
        public BracketWrapperView(ViewModel viewModel) : this(viewModel.viewPane, viewModel) { }
        /// <summary>
        /// Adds only the brackets. Content can be added later, and addContent places it right after
        /// the left bracket.
        /// </summary>
        public BracketWrapperView(ViewPane vpane, BracketView leftBracket, BracketView rightBracket) :
            this(vpane, (ViewModel)null) {
            addLeftBracket(leftBracket);
            addRightBracket(rightBracket);
        }
        public BracketWrapperView(ViewPane vpane, BracketView.BType lbracket, BracketView.BType rbracket) :
            this(vpane, new BracketView(vpane, lbracket), new BracketView(vpane, rbracket)) { }
        public BracketWrapperView(ViewPane vpane) : this(vpane, BracketView.ParenthesisLeft, BracketView.ParenthesisRight) { }
        /// <summary>
        /// Children are added in the order left bracket, content, right bracket.
        /// </summary>
        public BracketWrapperView(View content, BracketView leftBracket, BracketView rightBracket) :
            this(content.viewPane, (ViewModel)null) {
            addLeftBracket(leftBracket);
            addContent(content);
            addRightBracket(rightBracket);
        }
        public BracketWrapperView(View content, BracketView.BType lbracket, BracketView.BType rbracket) :
            this(content, new BracketView(content.viewPane, lbracket), new BracketView(content.viewPane, rbracket)) { }
        public BracketWrapperView(View content) : this(content, BracketView.ParenthesisLeft, BracketView.ParenthesisRight) { }
        
        /// <summary>
        /// Only the parts that exist are measured. For example, a wrapper built by left(vpane, ...)
        /// has only a left bracket and gives a one-element list.
        /// </summary>
        public override List<Layoutable> getAutoPositionMeasureParts() {
            return CSExtension.ListExtension.Filter(
                new List<Layoutable> { content?.layoutable, leftBracket?.layoutable, rightBracket?.layoutable },
                (Layoutable l) => l != null);
        }
        /// <summary>
        /// Invalidating the wrapper also invalidates each bracket's layout and display. Brackets
        /// already invalid are skipped. The reason argument is not used.
        /// </summary>
        public override void onInvalidate(Layout.InvalidReason reason) {
            var lview = leftBracket;
            if (lview != null && !lview.layoutable.invalid) {
                lview.layoutable.invalidate();
                lview.invalidateDisplay();
            }
            var rview = rightBracket;
            if (rview != null && !rview.layoutable.invalid) {
                rview.layoutable.invalidate();
                rview.invalidateDisplay();
            }
        }
        /// <summary>
        /// Debug builds allow only one left bracket. The tag is what lets leftBracket find it
        /// again.
        /// </summary>
        public void addLeftBracket(BracketView bview) {
            Assert.Debug(leftBracket == null);

            addChild(bview + View.Tag.bracketWrapperView_LeftBracket);
        }
        public void addLeftBracket(BracketView.BType bracket) {
            addLeftBracket(new BracketView(viewPane, bracket));
        }
        /// <summary>
        /// Found by tag. A tagged child that is not a BracketView fails a debug assertion and
        /// yields null.
        /// </summary>
        public BracketView leftBracket {
            get {
                var v = findChildWithTag(View.Tag.bracketWrapperView_LeftBracket);
                if (v != null) {
                    if (v is BracketView) { return v as BracketView; }
                    Assert.DebugFalse();
                    return null;
                }
                return null;
            }
        }

        /// <summary>
        /// Same single-instance rule and tag lookup as the left bracket, with the right-bracket
        /// tag.
        /// </summary>
        public void addRightBracket(BracketView bview) {
            Assert.Debug(rightBracket == null);

            addChild(bview + View.Tag.bracketWrapperView_RightBracket);
        }
        public void addRightBracket(BracketView.BType bracket) {
            addRightBracket(new BracketView(viewPane, bracket));
        }
        public BracketView rightBracket {
            get {
                var v = findChildWithTag(View.Tag.bracketWrapperView_RightBracket);
                if (v != null) {
                    if (v is BracketView) { return v as BracketView; }
                    Assert.DebugFalse();
                    return null;
                }
                return null;
            }
        }
        /// <summary>
        /// Inserted directly after the left bracket, so content lands between the brackets even if
        /// the right bracket was added first.
        /// </summary>
        public void addContent(View v) {
            Assert.Debug(content == null);

            addChildAfter(v + View.Tag.bracketWrapperView_Content, leftBracket);
        }
        /// <summary>
        /// Fills the content slot with a placeholder that has a minimum size, so an empty wrapper
        /// still has something between its brackets.
        /// </summary>
        public void addPlaceHolder() {
            var ph = PlaceholderView.withMinSize(viewPane, 0.4, 1.0);
            addContent(ph);
        }
        public View content {
            get {
                return findChildWithTag(View.Tag.bracketWrapperView_Content);
            }
        }
        /// <summary>
        /// Non-null only when the content child is a PlaceholderView. Other content fails a debug
        /// assertion and gives null.
        /// </summary>
        public PlaceholderView placeHolder {
            get {
                var v = content;
                if (v != null) {
                    if (v is PlaceholderView) { return v as PlaceholderView; }
                    Assert.DebugFalse();
                    return null;
                }
                return null;
            }
        }
        /// <summary>
        /// Builds a wrapper with a left bracket and content but no right bracket.
        /// </summary>
        public static BracketWrapperView left(View content, BracketView.BType lbracket) {
            var bwview = new BracketWrapperView(content.viewPane, (ViewModel)null);
            bwview.addLeftBracket(new BracketView(content.viewPane, lbracket));
            bwview.addContent(content);
            return bwview;
        }
        public static BracketWrapperView left(ViewPane vpane, BracketView.BType lbracket) {
            var bwview = new BracketWrapperView(vpane, (ViewModel)null);
            bwview.addLeftBracket(new BracketView(vpane, lbracket));
            return bwview;
        }
        public static View make(View content, BracketView leftBracket, BracketView rightBracket) {
            var bwview = new BracketWrapperView(content, leftBracket, rightBracket);
                bwview.setBracket(content, leftBracket, rightBracket);
            return bwview;
        }
        /// <summary>
        /// The constructor has already created both brackets from the types. The debug assertion
        /// checks this before they are passed on.
        /// </summary>
        public static View make(View content, BracketView.BType lbracket, BracketView.BType rbracket) {
            var bwview = new BracketWrapperView(content, lbracket, rbracket);
            Assert.Debug(bwview.leftBracket != null && bwview.rightBracket != null);
            bwview.setBracket(content, bwview.leftBracket, bwview.rightBracket);
            return bwview;
        }
        /// <summary>
        /// Splits a wrapper into its three parts, any of which may be null. Returns null for any
        /// other view.
        /// </summary>
        public static (BracketView, View, BracketView)? unapply(View view) {
            if (view is BracketWrapperView) {
                var bwview = view as BracketWrapperView;
                return (bwview.leftBracket, bwview.content, bwview.rightBracket);
            }
            return null;
        }
    }
}
