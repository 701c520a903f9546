/*
 * Keeps a layer of focus views above the window content. FocusPane lazily builds a
 * FocusView.Container as its root view, sizes it from the content pane's root view and draws it in
 * the ContentFocus display layer. addFocus relies on a subclass override of createFocusView to
 * build each view. removeFocus finds views by comparing each focus's model with a view's target.
 * updateView resets the pane's layout context, then measures and lays out the root view.
 */
using System.Collections.Generic;

using CSExtension;

namespace FXCore
{
    public class FocusView: View
    {
        public readonly FocusPane focusPane;
        public readonly Focus focus;

        /// <summary>
        /// Passes no composer and the given drawable to View. target is assigned before setTarget,
        /// so the initial call finds it unchanged and the base version does nothing more.
        /// </summary>
        public FocusView(FocusPane focusPane, Focus focus, Drawable drawable) :
            base(focusPane, null, Composer.nullComposer, null, drawable)
        {
            this.focusPane = focusPane;
            this.focus = focus;
            target = focus.model;
            setTarget(focus.model, true);
        }

        public Model target { get; set; }
        /// <summary>
        /// Replaces the target only when it differs from the current one. initial is true only for
        /// the call made from the constructor.
        /// </summary>
        public virtual void setTarget(Model t, bool initial = false)
        {
            if(t != target)
            {
                target = t;
            }
        }

        public class Container: ViewPane.RootView
        {
            public readonly FocusPane focusPane;

            public Container(FocusPane focusPane) : base(focusPane, Composer.nullComposer)
            {
                this.focusPane = focusPane;
                // Anchored at the origin, with a size spec whose source is the content pane's root
                // view.
                layoutable.positionSpec = new Position.Spec(0, 0);
                layoutable.sizeSpec = new Size.Spec(0, 0).setSource(focusPane.viewWindow.contentPane.rootView);
            }

            protected override DisplayPane.RootContainer createRootDisplayContainer(DisplayPane dispPane)
            {
                return new DisplayPane.RootContainer(dispPane, DisplayPane.Layer.ContentFocus);
            }
        }
    }

    public class FocusPane : ViewPane
    {
        private ViewPane.RootView __rootView;
        private readonly Layout.Context lcontext;

        public FocusPane(ViewWindow vwindow): base(vwindow)
        {
            lcontext = new Layout.Context(this);
        }

        public override ViewPane.RootView rootView
        {
            get
            {
                if (__rootView == null)
                {
                    __rootView = new FocusView.Container(this);
                }
                return __rootView;
            }
        }

        public List<FocusView> focusViews
        {
            // Collects the root's children that are FocusViews and skips any other child type.
            get { return rootView.childList.Filter((View v) => v is FocusView).Map((View v) => v as FocusView); }
        }

        public FocusView focusViewFor(Model target)
        {
            // Returns the first FocusView whose target equals the model under ==, or null when
            // none matches.
            return rootView.childList.Find((View v) => v is FocusView && (v as FocusView).target == target) as FocusView;
        }

        public void setFocusTarget(Focus focus)
        {
            // Retargets only when exactly one focus view exists. With zero or several views
            // nothing changes and an error event is logged.
            if(focusViews.Count == 1)
            {
                focusViews[0].setTarget(focus.model);
            }
            else
            {
                Logger.event_("FocusPane::setFocusTarget: error");
            }
        }

        public void addFocus(List<Focus> focuses)
        {
            foreach(var f in focuses)
            {
                // The base createFocusView asserts and returns null, and a null view is skipped,
                // so a subclass must supply the views.
                var focusView = createFocusView(f);
                if(focusView != null)
                {
                    rootView.addChild(focusView);
                }
            }
        }

        public void removeFocus(List<Focus> focuses)
        {
            foreach(var f in focuses)
            {
                // Removes at most one view per focus: the first whose target matches the focus's
                // model.
                var focusView = focusViewFor(f.model);
                if(focusView != null)
                {
                    rootView.removeChild(focusView);
                }
            }
        }

        public void removeAllFocus()
        {
            rootView.removeChilds(focusViews);
        }

        public override void updateView()
        {
            // The context is reset before each pass, and measure runs before layout on the same
            // context.
            lcontext.reset(this);
            rootView.layoutable.measure(lcontext);
            rootView.layoutable.layout(lcontext);
        }

        public override void updateDisplay(Display.Context context)
        {
            base.updateDisplay(context);
        }

        public virtual FocusView createFocusView(Focus f)
        {
            Assert.AbstractMethod();
            return null;
        }
    }
}
