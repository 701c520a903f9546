/*
 * Shows an equivalence derivation as a padded, vertical, multi-line view that can take focus only
 * when nested inside another derivation. When focused, it draws a theme-colored border, thicker on
 * the right. In a scrollable window it also scrolls so the view, plus one font size of margin on
 * each side, is visible.
 */
using Xamarin.Forms;
using CSExtension;
namespace FXCore
{
    //View type for ViewModel

    public class EquivalenceDerivationView : DerivationView
    {
        public readonly EquivalenceDerivation equivDerivation;

        public EquivalenceDerivationView(EquivalenceDerivation equivDerivation, ViewModel vmodel)
            : base(equivDerivation, vmodel, Composer.verticalComposer, LineComposer.multiLineContainer)
        {
            this.equivDerivation = equivDerivation;

            measureSpec.padding = Padding.Spec.em(0.3, 0.1, 0.3, 0.1);

            focusable = true;
        }
        /// <summary>
        /// True unless some ancestor's model is an EquivalenceDerivation other than this one.
        /// </summary>
        public bool isRootDerivation
        {
            get
            {
                var r = true;
                Assert.Debug(viewModel != null);
                for (var p = viewModel.parentViewModel; p != null && r; p = p.parentViewModel)
                {
                    if (p.model is EquivalenceDerivation && !(p.model as EquivalenceDerivation == equivDerivation))
                        r = false;
                }
                return r;
            }
        }
        public override bool focusable
        {
            // The && operator binds tighter than ?:, so the view is focusable only when the base
            // flag is set, it is not an expandable view that is shrunk, and it is not the root
            // derivation.
            get { return base.focusable && (!expandable || !shrinked) ? !isRootDerivation : false; }
            set { base.focusable = value; }
        }
        public override void onSetFocus()
        {
            showBorderRight(StyleSpec.Color.themeColor, 2.0);
            showBorderTopBottom(StyleSpec.Color.themeColor, 1.0);
            showBorderLeft(StyleSpec.Color.themeColor, 1.0);

            if (viewWindow is TViewPortScrollable)
            {
                var vw = viewWindow as TViewPortScrollable;
                var disp = display ;
                if (disp != null)
                {
                    var bbb = disp.absoluteBound;
                    if (bbb != null)
                    {
                        var bb = bbb.Value;
                        var ft = getFontSize();
                        // Each side is pushed out by the font size. Bounds 10, 20, 110, 60 with
                        // size 16 give a viewport of -6, 4, 126, 76.
                        vw.setViewPort(bb.left - ft, bb.top - ft, bb.right + ft, bb.bottom + ft, new Margin());
                    }
                }
            }
        }
        public override void onResetFocus()
        {
            hideBorder();
        }
    }
}
