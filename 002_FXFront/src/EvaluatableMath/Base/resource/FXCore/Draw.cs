/*
 * Drawing surface contract for strings, paths, images and bitmaps placed at x,y positions. It can
 * also create an off-screen context, which is itself a DrawContext and hands back its result as a
 * bitmap drawable.
 */
namespace FXCore
{
    public interface DrawContext
    {
        void drawString(TextDisplay textDisplay, double x, double y, string _string, Font.TypeFace typeFace, Font.TypeStyle typeStyle, int fsize, StyleSpec.Color color);

        /// <summary>
        /// Both style arguments are nullable value types, unlike strokePath, whose line style must
        /// always be passed.
        /// </summary>
        void drawPath(double x, double y, RenderPath path, StyleSpec.LineStyle? lineStyle, StyleSpec.Color? fillColor);
        void strokePath(double x, double y, RenderPath pathSource, StyleSpec.LineStyle lineStyle);

        void drawImage(double x, double y, double width, double height, Image image);
        void drawBitmap(double x, double y, BitmapDrawable bitmap);
            
        /// <summary>
        /// The returned context takes the same drawing calls, and its bitmapDrawable can then be
        /// passed to drawBitmap on another context.
        /// </summary>
        OffScreenDrawContext createOffScreenContext(Rect bound);
        
        bool intersectCliptRect(double l, double t, double r, double b);
    }

    public interface OffScreenDrawContext : DrawContext
    {
        BitmapDrawable bitmapDrawable { get; }
    }
}
