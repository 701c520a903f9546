/*
 * Canvas contract in the FXFront namespace, with invalidation of the whole canvas or of one
 * rectangle and a detach callback. It also holds an enum that names font files.
 */
namespace FXFront
{
    public interface DrawerCanvas
    {
        void invalidate();
        void invalidate(FXCore.Rect rect);

        void onDetach(DrawerView view);
    }

    public enum FontFile
    {
        freeSerifRegular,
        freeSerifBold,
        freeSerifItalic,
        freeSerifBoldItalic,
        tinosRegular,
        tinosItalic,
        robotoRegular,
        robotoCondensedRegular,
        robotoCondensedBold,
        robotoCondensedItalic,

        materialIcons
    }
}
