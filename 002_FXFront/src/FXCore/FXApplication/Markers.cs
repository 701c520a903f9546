/*
 * Draws a small marker shape over each marked model in a character player window. MarkerPane
 * lazily creates a MarkerView.Container root, sizes it from the content pane's root view and
 * renders it in the ContentMarker display layer. showMarker adds one MarkerView per call, and
 * hideMarker removes the first view with a given marker id. Every MarkerView shares one static
 * drawable that turns the marker's first shape path into a PathDisplay. On updateView, markers
 * whose model the content pane reports as deleted are hidden before the pane measures and lays out
 * its root.
 */
using System.Collections.Generic;

using CSExtension;

namespace FXCore
{
    public class MarkerView: View
    {
        private class __Drawable: FXCore.Drawable
        {
            /// <summary>
            /// Builds the display from the first path of the marker's shape, using the marker's
            /// line style and the view's content offset. A target that is not a MarkerView hits a
            /// debug assertion and falls back to the base drawable.
            /// </summary>
            public override DrawableDisplay createDrawableDisplay(Display.Context dcontext, Displayable target)
            {
                var mv = target as MarkerView;
                if(mv != null)
                {
                    return new PathDisplay(dcontext.displayPane, mv.marker.shape.paths.Head(), mv.marker.lineStyle, null, true, mv.contentOffset);
                }
                Assert.DebugFalse();
                return base.createDrawableDisplay(dcontext, target);
            }
        }
        /// <summary>
        /// One instance serves every MarkerView because the class holds no fields and reads
        /// everything from the target passed in.
        /// </summary>
        private static readonly __Drawable __drawable = new __Drawable();
        public readonly MarkerPane markerPane;
        public readonly Marker marker;
        public readonly Model target;
        public MarkerView(MarkerPane markerPane, Marker marker) :
            base(markerPane, null, Composer.nullComposer, null, __drawable)
        {
            this.markerPane = markerPane;
            this.marker = marker;
            target = marker.model;
            // Position and size are in em units relative to the marked model. The box starts at
            // -0.1 em and is 0.2 em wide and high, so it spans from -0.1 em to +0.1 em on each
            // axis.
            layoutable.positionSpec = Position.Spec.em(-0.1, -0.1).setSource(target);
            layoutable.sizeSpec = Size.Spec.em(0.2, 0.2).setSource(target);
        }
        public class Container: ViewPane.RootView
        {
            public readonly MarkerPane markerPane;

            public Container(MarkerPane markerPane) : base(markerPane, Composer.nullComposer)
            {
                this.markerPane = markerPane;
                layoutable.positionSpec = new Position.Spec(0, 0);
                layoutable.sizeSpec = new Size.Spec(0, 0).setSource(markerPane.viewWindow.contentPane.rootView);
            }

            protected override DisplayPane.RootContainer createRootDisplayContainer(DisplayPane dispPane)
            {
                return new DisplayPane.RootContainer(dispPane, DisplayPane.Layer.ContentMarker);
            }
        }
    }

    public class MarkerPane: ViewPane
    {
        public readonly CharacterPlayerWindow charPlayWindow;
        private ViewPane.RootView __rootView;
        private readonly Layout.Context lcontext;


        public MarkerPane(CharacterPlayerWindow charPlayWindow) : base(charPlayWindow)
        {
            this.charPlayWindow = charPlayWindow;
            lcontext = new Layout.Context(this);
        }

        public override ViewPane.RootView rootView
        {
            get
            {
                if (__rootView == null)
                {
                    __rootView = new MarkerView.Container(this);
                }
                return __rootView;
            }
        }

        public List<MarkerView> markerViews
        {
            get { return rootView.childList.Filter((View v) => v is MarkerView).Map((View v)=> v as MarkerView); }
        }

        /// <summary>
        /// Scans the root's children in order and returns the first MarkerView with the id, or
        /// null.
        /// </summary>
        public MarkerView markerViewFor(int id)
        {
            foreach(View v in rootView.childList)
            {
                var mv = v as MarkerView;
                if(mv != null && mv.marker.id == id)
                {
                    return mv;
                }
            }
            return null;
        }

        public void showMarker(Marker marker)
        {
            // Adds a new view on every call with no duplicate check. Showing the same marker twice
            // gives two views, and each hideMarker call removes only one of them.
            rootView.addChild(new MarkerView(this, marker));
        }

        public void hideMarker(int markerId)
        {
            var markerView = markerViewFor(markerId);
            if(markerView != null)
            {
                rootView.removeChild(markerView);
            }
        }

        public void removeMarker(int markerId)
        {
            hideMarker(markerId);
        }

        public void removeAllMarkers()
        {
            // Iterates a copy so removeChild does not change the list being enumerated. This
            // removes every child of the root, not only MarkerViews.
            foreach(var c in new List<View>(rootView.childList))
            {
                rootView.removeChild(c);
            }
        }

        public override void updateView()
        {
            foreach(var m in markerViews)
            {
                // Markers whose model the content pane reports as deleted are hidden before
                // layout, so no view is laid out against that model.
                if (charPlayWindow.contentPane.isDeletedModel(m.marker.model)) { hideMarker(m.marker.id); }
            }
            lcontext.reset(this);
            rootView.layoutable.measure(lcontext);
            rootView.layoutable.layout(lcontext);
        }

        public override void updateDisplay(Display.Context context)
        {
            base.updateDisplay(context);
        }
    }
}
