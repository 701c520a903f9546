/*
 * Xamarin.Forms view that logs each tap to the console and forwards its coordinates to the
 * MathView as a Position.
 */
using System;
using Xamarin.Forms;
using FXCore;

namespace FXFront {
    public class TapView : Xamarin.Forms.View {
        private readonly MathView mathView;

        public TapView(MathView mathView) {
            this.mathView = mathView;
        }

        public void onTap(double x, double y) {
            System.Console.WriteLine($"TapView:onTap: {x}, {y}");
            mathView.dispatchTapEvent(new Position(x, y));
        }
    }
}
