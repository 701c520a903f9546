/*
 * Shows a math model inside a focus window that draws a rounded green outline around the focused
 * element and turns taps into touch press and release pairs. MathModelFocusView lazily creates one
 * ContentFocusWindow, and that window lazily creates its __FocusPane, which builds a __FocusView
 * outline for each focus. Reading measureSize sets an initial focus if there is none. A tap that
 * moves the focus scrolls the enclosing view to the newly focused view and redraws. Clicks on
 * focused views go from the window back to the viewer's overridable onFocusedClick hook.
 */
using CSExtension;

using FXCore;
using static FXCore.Font;
using Color = FXCore.StyleSpec.Color;
using LineStyle = FXCore.StyleSpec.LineStyle;

namespace FXFront
{
    public class MathModelFocusView : MathModelView
    {
        public class ContentFocusWindow : ModelFocusWindow
        {
            public MathModelFocusView contentViewer { get; }

            private class __FocusView : FocusView
            {
                public bool hidden { get; }

                /// <summary>
                /// One shared drawable serves every __FocusView, because it reads per-view state
                /// such as hidden and contentOffset from the target each time a display is created.
                /// </summary>
                private static __Drawable __drawable = new __Drawable();

                public __FocusView(FocusPane fpane, Focus f, bool hidden) : base(fpane, f, __drawable)
                {
                    this.hidden = hidden;
                }

                public override void setTarget(Model t, bool initial = false)
                {
                    // An unchanged target skips relayout unless initial forces it, so the first
                    // setup always positions the outline.
                    if (t != this.target || initial)
                    {
                        this.target = t;

                        // Position and size are given in em units with t as their source, so the
                        // outline tracks the target rather than a fixed spot.
                        this.layoutable.positionSpec = Position.Spec.em(-0.3, -0.2).setSource(t, true);
                        this.layoutable.sizeSpec = Size.Spec.em(0.7, 0.4).setSource(t, true);

                        // Both layout and display are invalidated so the new specs are recomputed
                        // and the outline is redrawn at its new place.
                        this.layoutable.invalidate();
                        this.invalidateDisplay();
                    }
                }

                private class __Drawable : Drawable
                {
                    override public DrawableDisplay createDrawableDisplay(Display.Context dcontext, Displayable target)
                    {
                        // Only __FocusView targets get the outline shape; any other target trips
                        // the debug assertion and falls back to the base drawable.
                        if (target is __FocusView view)
                        {
                            Color color = Color.BoardLightGreen;
                            LineStyle style = new LineStyle(1.5, color, LineStyle.Style.solid);

                            ShapeDisplay d = new ShapeDisplay(dcontext.displayPane, ShapeBuilder.roundRectangle(3),
                                style, null, view.contentOffset);
                            // A hidden outline is still created, only flagged hidden, so the view
                            // keeps a display either way.
                            if (view.hidden) d.hidden = true;
                            return d;
                        }

                        Assert.DebugFalse();

                        return base.createDrawableDisplay(dcontext, target);
                    }
                }
            }

            private class __FocusPane : FocusPane
            {
                public ContentFocusWindow contentFocusWindow { get; }

                public __FocusPane(ContentFocusWindow contentFocusWindow) : base(contentFocusWindow)
                {
                    this.contentFocusWindow = contentFocusWindow;
                }

                override public FocusView createFocusView(Focus f)
                {
                    // Visibility is fixed when the focus view is created, because hidden has no
                    // setter; later changes to enableFocusView do not reach existing focus views.
                    return new __FocusView(this, f, !contentFocusWindow.enableFocusView);
                }
            }

            private ContentViewPane __contentPane;
            public override ContentViewPane contentPane
            {
                get
                {
                    // The content pane is created on first access and reused for the life of the
                    // window.
                    if (this.__contentPane == null)
                    {
                        this.__contentPane = new ContentViewPane(this);
                    }
                    return this.__contentPane;
                }
            }

            /// <summary>
            /// These overrides make the focus window take its width bound, font style and
            /// foreground color from the viewer that owns it.
            /// </summary>
            public override double widthBound => this.contentViewer.widthBound;
            public override FXCore.Font.Style defaultFontStyle => this.contentViewer.defaultFontStyle;
            public override Color forgroundColor => this.contentViewer.forgroundColor;

            private bool enableFocusView => this.contentViewer.enableFocusView;

            private FocusPane __focusPane = null;
            public override FocusPane touchFocusPane
            {
                get
                {
                    // Only one __FocusPane is ever made per window, bound back to this window so
                    // it can read enableFocusView.
                    if (__focusPane == null)
                    {
                        __focusPane = new __FocusPane(this);
                    }
                    return __focusPane;
                }
            }

            public ContentFocusWindow(MathModelFocusView contentViewer, Model model) : base(model)
            {
                this.contentViewer = contentViewer;
            }

            public override void onFocusedClick(View focusView)
            {
                // Clicks on the focused view are relayed to the viewer, whose hook subclasses
                // override.
                this.contentViewer.onFocusedClick(focusView);
            }
        }

        private ContentFocusWindow __contentFocusWindow;

        public MathModelFocusView(Model model, FXCore.Font.Style? fontStyle = null, Color? forgroundColor = null, double? widthBound = null,
            Padding? padding = null) :
            base(model, fontStyle, forgroundColor, widthBound, padding)
        {
        }

        public override ModelWindow contentWindow => this.contentFocusWindow;
        override protected ModelWindow createContentWindow()
        {
            return new __ModelWindow(this, this.model);
        }
        public ContentFocusWindow contentFocusWindow
        {
            get
            {
                if (this.__contentFocusWindow == null)
                {
                    this.__contentFocusWindow = new ContentFocusWindow(this, this.model);
                }

                return this.__contentFocusWindow;
            }
        }

        private bool enableFocusView => true;

        override public Size measureSize
        {
            get
            {
                Size measureSize = base.measureSize;
                // Base measurement runs first; then, if nothing is focused yet, an initial focus
                // is set, so measuring also prepares the focus.
                if (contentFocusWindow.focusedView == null)
                {
                    contentFocusWindow.setInitialFocus();
                }
                return measureSize;
            }
        }

        override public void dispatchTapEvent(Position _position)
        {
            // The tap arrives in padded view coordinates and is moved into content window
            // coordinates; for example, left padding 8 and tap x 20 give x 12.
            Position position = new Position(_position.x - this.padding.left, _position.y - this.padding.top);

            // The old focus is saved so the code after the touch pair can tell whether the tap
            // changed it.
            View originalFocus = this.contentFocusWindow.focusedView;

            // Manually dispatch 'TouchPressEvent' and 'TouchReleaseEvent'
            this.contentFocusWindow.dispatchTouchEvent(new TouchPressEvent(position));
            this.contentFocusWindow.dispatchTouchEvent(new TouchReleaseEvent(position));

            if (originalFocus != this.contentFocusWindow.focusedView)
            {
                // Notify enclosing scroll view of new focus view
                if (this.contentFocusWindow.focusedView is View view)
                {
                    if (view.absolutePosition is Position absolutePosition)
                    {
                        Padding padding = view.padding;
                        // The offset is the top-left corner of the focused view's content, past
                        // its own padding.
                        Position offset = absolutePosition + new Position(padding.left, padding.top);

                        Size size = view.contentSize;

                        // The margin is 0.8 of the font size. For example, font size 20 gives
                        // delta 16, and content at (100, 50) sized 40×30 gives Rect(84, 34, 156,
                        // 96).
                        double delta = view.getFontSize() * 0.8;

                        Rect viewPort = new Rect(offset.x - delta, offset.y - delta,
                            offset.x + size.width + delta, offset.y + size.height + delta);

                        this.setScrollViewPort(viewPort);
                    }
                }

                // A redraw only happens when the focus moved; taps that leave the focus unchanged
                // do nothing visible here.
                this.redraw();
            }
        }

        // Callback for tap events
        virtual public void onFocusedClick(View focusView)
        {
        }
    }
}
