/*
 * Base class for a window that owns view panes and a display pane and is drawn through a
 * DrawContext. The touch control, view context and display pane are each created lazily on first
 * access and then kept. Subclasses supply the panes, the rendering, the bounds and the styles; the
 * base versions assert as abstract. Touch events go through the touch control to touchPane. Focus
 * state and focus changes are delegated to the same touch control.
 */
using System.Collections.Generic;

using Xamarin.Forms;
using Newtonsoft.Json;

using JToken = Newtonsoft.Json.Linq.JToken;
using JArray = Newtonsoft.Json.Linq.JArray;
using JObject = Newtonsoft.Json.Linq.JObject;

namespace FXCore {
    /*
     * ViewWindow: ViewPane の枠
     * DrawContext を通して描画環境に提供される．
     */

    public class ViewWindow {
        /// <summary>
        /// Fixed at construction; the forViewer, forBrowser, forPlayer and forEditor flags each
        /// compare against it.
        /// </summary>
        public enum Intent {
            viewer,
            browser,
            player,
            editor,
        };
        public readonly Intent intent;

        /// <summary>
        /// Set from the constructor argument, or filled by registerTouchControl the first time
        /// touchControl is read.
        /// </summary>
        private ViewWindowTouchControl __touchControl;
        public ViewWindowTouchControl touchControl {
            get {
                if (__touchControl == null) {
                    __touchControl = registerTouchControl();
                }
                return __touchControl;
            }
        }

        /// <summary>
        /// Subclasses override this to supply their own control; the base hands out the shared
        /// default.
        /// </summary>
        protected virtual ViewWindowTouchControl registerTouchControl() {
            return ViewWindowTouchControl.defaultContol;
        }
        
        public ViewWindow(Intent intent, ViewWindowTouchControl touchControl=null) {
            this.intent = intent;
            __touchControl = touchControl;
        }

        /* ViewContext */
        private View.Context __viewContext;
        /// <summary>
        /// Built on first access with this window as its owner, then reused.
        /// </summary>
        public View.Context viewContext {
            get {
                if (__viewContext == null) {
                    __viewContext = createViewContext();
                }
                return __viewContext;
            }
        }
        private View.Context createViewContext() {
            return new View.Context(this);
        }
        
        /* ViewPane */
        public virtual List<ViewPane> viewPanes {
            // Subclasses must override. The base asserts and falls back to an empty list.
            get {
                Assert.AbstractMethod();
                // abstract
                return new List<ViewPane>();
            }
        }
        /// <summary>
        /// The panes that updateView walks. It may differ from viewPanes, as in ModelWindow, which
        /// updates only the content pane.
        /// </summary>
        public virtual List<ViewPane> viewPaneUpdateList {
            get {
                Assert.AbstractMethod();
                // abstract
                return new List<ViewPane>();
            }
        }
        public virtual ContentViewPane contentPane {
            get {
                Assert.AbstractMethod();
                // abstract
                return new ContentViewPane(this);
            }
        }
        
        private DisplayPane __displayPane;
        /// <summary>
        /// Created on first access through the overridable createDisplayPane and kept for the
        /// window's lifetime.
        /// </summary>
        public DisplayPane displayPane {
            get {
                if (__displayPane == null) {
                    __displayPane = createDisplayPane();
                }
                return __displayPane;
            }
        }
        protected virtual DisplayPane createDisplayPane() {
            return new DisplayPane(this);
        }
        public virtual ViewPane mainPane {
            get {
                return contentPane;
            }
        }
        public virtual ViewPane modelPane {
            get {
                return contentPane;
            }
        }
        /// <summary>
        /// Updates the view before reading, so the size reflects the current panes rather than a
        /// stale measurement.
        /// </summary>
        public virtual Size measureSize {
            get {
                updateView();
                return mainPane.measuredSize;
            }
        }
        /// <summary>
        /// Updates the panes in list order; an empty list does nothing.
        /// </summary>
        public virtual void updateView() {
            foreach(var v in viewPaneUpdateList) {
                v.updateView();
            }
        }
        public virtual bool render(DrawContext dcontext) {
            Assert.AbstractMethod();
            // abstract
            return false;
        }
        /* Bound */
        public virtual double widthBound {
            get {
                Assert.AbstractMethod();
                // abstract
                return 0;
            }
        }
        /* ViewStyle */
        public virtual Font.Style defaultFontStyle {
            get {
                Assert.AbstractMethod();
                // abstract
                return new Font.Style();
            }
        }
        /// <summary>
        /// Derived from defaultFontStyle, so subclasses only need to supply the style.
        /// </summary>
        public virtual double defaultFontSize {
            get {
                return defaultFontStyle.typeSize;
            }
        }
        public virtual StyleSpec.Color forgroundColor {
            get {
                Assert.AbstractMethod();
                // abstract
                return StyleSpec.Color.None;
            }
        }
        public bool forViewer {
            get {
                return intent == Intent.viewer;
            }
        }
        public bool forBrowser {
            get {
                return intent == Intent.browser;
            }
        }
        public bool forPlayer {
            get {
                return intent == Intent.player;
            }
        }
        public bool forEditor {
            get {
                return intent == Intent.editor;
            }
        }

        /* Touch dispatcher 
         * 一つの ViewWindow が表示領域を保有するので，タッチディスパッチは ViewWindow単位で行われるべき．
         */
        virtual public ViewPane touchPane {
            get {
                return null;
            }
        }
        /// <summary>
        /// The first FocusPane in viewPanes, or null when there is none.
        /// </summary>
        virtual public FocusPane touchFocusPane {
            get {
                return viewPanes.Find(vp => vp is FocusPane) as FocusPane;
            }
        }
        /// <summary>
        /// With no touch pane the event is not passed on and false is returned. Otherwise the
        /// result is the event's isDone flag after the touch control has handled it.
        /// </summary>
        public bool dispatchTouchEvent(TouchEvent e) {
            var vpane = touchPane;

            if (vpane != null) {
                touchControl.dispatchTouchEvent(vpane, e);
                return e.isDone;
            }
            return false;
        }
        /* Touch Focus */
        public View clickedView {
            get {
                return touchControl.clickedView;
            }
        }

        public View focusedView {
            get { return touchControl.focusedView; }
        }            

        public Model focusedModel {
            get { return touchControl.focusedModel; }
        }
        /// <summary>
        /// Focus changes go through the touch control. The empty onSetFocus, onResetFocus and
        /// onFocusedClick hooks below are the callbacks that subclasses can override.
        /// </summary>
        public virtual void setFocus(View fv) {
            touchControl.setFocus(fv);
        }
        public virtual void resetFocus() {
            touchControl.resetFocus();
        }
        /* FocusControl callback */
        public virtual void onSetFocus(View fv) { }
        public virtual void onResetFocus(View fv) { }
        public virtual void onFocusedClick(View fv) { }
    }
}
