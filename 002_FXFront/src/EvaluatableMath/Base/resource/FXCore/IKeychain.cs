/*
 * Keychain contract: a new-installation flag plus two counters, solved problems and session
 * sequence, each of which can be incremented and reset.
 */
namespace FXCore
{
    public interface IKeychain
    {
        bool isNewInstallation { get; }

        void resetSolvedProblemCount();
        void incrementSolvedProblemCount();
        int solvedProblemCount { get; }

        void incrementSessionSequence();
        void resetSessionSequence();
        int sessionSequence { get; }
    }
}
