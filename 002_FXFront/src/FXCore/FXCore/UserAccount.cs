/*
 * Exposes account state through static entry points. Keychain forwards the counters kept in the
 * platform keychain, and UserAccount lazily creates one shared AccountManager. That manager
 * answers premium, solver-address and free-quota questions from UserStorage. Premium status is
 * simply the stored one-time purchase flag, and each quota decision derives from it and the
 * keychain-backed solved count.
 */
namespace FXCore {

    using System;

    public enum ProductSubscriptionLevel { premium, free };

    public class Keychain {
        public static bool isNewInstallation { get { return instance.isNewInstallation; } }
        public static void resetSolvedProblemCount() { instance.resetSolvedProblemCount(); }
        public static void incrementSolvedProblemCount() { instance.incrementSolvedProblemCount(); }
        public static int solvedProblemCount { get { return instance.solvedProblemCount; } }
        public static void incrementSessionSequence() { instance.incrementSessionSequence(); }
        public static void resetSessionSequence() { instance.resetSessionSequence(); }
        public static int sessionSequence { get { return instance.sessionSequence; } }

        /// <summary>
        /// Resolved once when the Keychain type is first used; each static member forwards to this
        /// instance.
        /// </summary>
        static IKeychain instance = Platform.storage.keychain;
    }

    public class AccountManager {
        public void checkVersion() {
        }

        /// <summary>
        /// Reading UserStorage.instance for the first time constructs the storage singleton, which
        /// advances the session sequence and starts a purchase check.
        /// </summary>
        public readonly UserStorage userStorage = UserStorage.instance;

        public bool premiumActive {
            get { return userStorage.oneTimePackPurchased; }
        }


        public bool isPaidServiceEnabled { get { return premiumActive; } 
        }

        /// <summary>
        /// Evaluates premiumActive on each read, so the chosen address follows a change in the
        /// stored purchase flag.
        /// </summary>
        public string problemSolverAddress { 
            get { return premiumActive ? userStorage.premiumProblemSolverAddress : userStorage.freeProblemSolverAddress; } 
        }


        public int sessionSequence { get { return userStorage.sessionSequence; } }

        public int solvedProblemCount { get { return userStorage.solvedProblemCount; } }
        public void solvedOneProblem() { userStorage.incrementSolvedProblemCount(); }
        public void failedOneProblem() { userStorage.incrementFailedProblemCount(); }

        /// <summary>
        /// Premium users are never limited; others need a remaining count above zero.
        /// </summary>
        public bool allowSolve { get { return premiumActive || remainingSolveCount > 0; } }

        private int sessionLimit(int i) {
            var limits = Product.sessionFreeSolutionLimit;
            // Session indexes past the end of the limit list get no free solutions.
            if (i >= limits.Count) { return 0; }
            return limits[i];
        }

        public int remainingSolveCount {
            get {
                // int.MaxValue stands for unlimited when premium.
                if (premiumActive) { return int.MaxValue; }
                Console.WriteLine("Solved count = " + userStorage.solvedProblemCount);
                // Remaining free count is the total limit minus solved so far, e.g. 10 minus 7
                // gives 3; it goes negative once solved exceeds the limit, which allowSolve treats
                // as exhausted.
                var remainingSessionCount = Product.totalMaxFreeSolutionLimit - userStorage.solvedProblemCount;
                Console.WriteLine("remainingSolveCount = " + remainingSessionCount);
                return remainingSessionCount;
            }
        }
    }


    public class UserAccount {
        static AccountManager __accountManager = null;

        public static bool isPaidServiceEnabled { 
            get { return accountManager.isPaidServiceEnabled; } 
        }

        public static bool allowSolverAccess { 
            get { return accountManager.allowSolve; } 
        }

        public static string problemSolverAddress { 
            get { return accountManager.problemSolverAddress; } 
        }

        public static void incrementSolvedProblemCount() { accountManager.solvedOneProblem(); }

        public static AccountManager accountManager {
            get {
                // Created on first access and reused for the rest of the process.
                if (__accountManager == null){ __accountManager = new AccountManager(); }
                return __accountManager;
            } 
        }
    }
}
