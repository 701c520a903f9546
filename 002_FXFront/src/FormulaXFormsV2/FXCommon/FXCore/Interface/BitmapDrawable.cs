/*
 * Contract with a single deleted() notification for drawables.
 */
namespace FXCore {
    public interface BitmapDrawable {
        void deleted();
    }
}
