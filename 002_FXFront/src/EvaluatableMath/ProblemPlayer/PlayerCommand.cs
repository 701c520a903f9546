/*
 * Internal contract for playable sequences. It exposes state flags, the current frame number and
 * frame time, advancing by time, stepping forward and backward, rewind, replay and render-all. It
 * also gives per-frame amounts for pausing, transparency, movement and stroking.
 */
using FXCore;

namespace FXCore
{
    internal interface TPlayable
    {
        bool initial { get; }

        bool playing { get; }

        bool playDone { get; }

        bool playError { get; }

        int frameNumber { get; }
        long frameTime { get; }

        bool pendingDraw { get; }

        bool playNextFrame(long time);

        bool stepForward();
        bool stepBackward();

        bool rewind();
        bool renderAll();
        bool replay();

        int pauseFrameCount { get; }
        double transparencyPerFrame { get; }
        double movePixelPerFrame { get; }
        double strokePixelPerFrame { get; }
    }


}
