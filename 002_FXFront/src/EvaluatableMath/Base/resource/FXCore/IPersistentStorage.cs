/*
 * Holds the same two counters as the keychain, but only allows incrementing them.
 */
namespace FXCore
{
    public interface IPersistentStorage
    {
        int solvedProblemCount { get; }
        void incrementSolvedProblemCount();

        int sessionSequence { get; }
        void incrementSessionSequence();
    }
}
