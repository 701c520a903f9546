/*
 * Draws the contents of a MathEditWindow inside a padded MathView and acts as that window's
 * EditorHostWidget, converting between view and editor coordinates by the padding offset. Keys and
 * taps from the page go to the window, and the cursor is paused and resumed as the page disappears
 * and reappears.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using FXCore;
using Size = FXCore.Size;
using Rect = FXCore.Rect;
namespace FXFront
{
    public class ProblemEditView : MathView, EditorHostWidget
    {
        public readonly ProblemEditPage editPage;
        public readonly MathEditWindow editWindow;
        public ProblemText problemText { get { return editPage.problemText; } }
        /// <summary>
        /// The edit window is created here with this view, so it exists for the view's whole life.
        /// </summary>
        public ProblemEditView(ProblemEditPage editPage) : base(padding: new Padding(12, 8, 0, 0))
        {
            this.editPage = editPage;
            editWindow = new MathEditWindow(this);
            BackgroundColor = Color.White;
        }
        public override void OnDisappearing()
        {
            base.OnDisappearing();
        }
        public void pauseCursor()
        {
            editWindow.cursorPane.pauseCursorUpdate();
        }
        public void resumeCursor()
        {
            editWindow.cursorPane.resumeCursorUpdate();
        }
        public void cancelSolver()
        {
            editWindow.cancelSolver();
        }
        public override Size measureSize
        {
            get
            {
                var size = editWindow.measureSize;
                // The view is never narrower than widthBound; wider content grows it to the
                // content width plus horizontal padding, and the height is content plus vertical
                // padding.
                return new Size(Math.Max(widthBound, size.width + padding.leftRight),
                                size.height + padding.topBottom);
            }
        }
        protected override void onDraw(DrawContext context, Rect rect)
        {
            var size = measureSize;
            editWindow.render(context);
        }
        public void invalidateViewFrame()
        {
            if (editWindow.invalidateViewFrame())
            {
                redraw();
            }
        }
        public void addOptionKeys(List<Key> keys, bool initial)
        { 
            editPage.keyboardView.addOptionKeys(keys, initial);
        }
        /// <summary>
        /// Viewport in editor coordinates: the scroll viewport minus the padding offset, which
        /// setViewPort adds back.
        /// </summary>
        public Rect getViewPort { get { return scrollViewPort - padding.offset; } }
        public double minViewPortHeight { get { return editPage.minEditorViewPortHeight - padding.topBottom; } }
        public bool setViewPort(double left, double top, double right, double bottom)
        {
            setScrollViewPort(new Rect(left, top, right, bottom) + padding.offset, true);
            return true;
        }
        public void dispatchKey(Key key)
        {
            editWindow.dispatchKeyEvent(key);
            Console.WriteLine("EditView size: " + this.Width + ", " + this.Height);
        }
        public override void dispatchTapEvent(Position position)
        {
            // The tap position is shifted by the padding so the window receives editor
            // coordinates.
            editWindow.dispatchTapEvent(position - padding.offset);
            Console.WriteLine("EditView size: " + this.Width + ", " + this.Height);
        }
    }
}
