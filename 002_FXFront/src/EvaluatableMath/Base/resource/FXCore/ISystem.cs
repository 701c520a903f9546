/*
 * Controls screen orientation and the status bar; setScreenOrientation(true) asks for portrait.
 */
namespace FXCore
{
    public interface ISystem
    {
        void setScreenOrientation(bool portrait);
        bool isScreenOrientationPortrait { get; }
        void showStatusBar();
        void hideStatusBar();
    }
}
