/*
 * Callback contract that receives a Timeline through onTimer.
 */
namespace FXFront
{
    public interface TimelineListener
    {
        void onTimer(Timeline timeline);
    }

}
