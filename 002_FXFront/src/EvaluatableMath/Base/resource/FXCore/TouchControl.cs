/*
 * Contract for controls that receive touch events through handleTouchEvent.
 */
namespace FXCore
{
    public interface TouchControl
    {
        void handleTouchEvent(TouchEvent touchEvent);
    }
}
