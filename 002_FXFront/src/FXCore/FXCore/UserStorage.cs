/*
 * Persists per-user counters, flags and server addresses in platform storage, while the session
 * and solved counts live in the keychain. One instance is created on first use. Its constructor
 * detects a new app version or installation, seeds or resets stored values, advances the session
 * sequence and starts an asynchronous purchase check. Public properties read or write storage on
 * each access rather than caching, except the per-session counters, which live only in memory.
 */
using System;

namespace FXCore {
    public class UserStorage {
        public static readonly UserStorage instance = new UserStorage();

        /// <summary>
        /// Each member's name, via ToString, is its storage key, so renaming a member loses access
        /// to its stored value; the numeric values are not used.
        /// </summary>
        enum Key : int {
            installedVersion, 
            failedProblemCount, 
            oneTimePackPurchased, 
            subscriptionEnd,
            receipts,
            receiptRefreshCount,
            lastReceiptRefreshSession,
            refreshFailCount,
            userAccountId, 
            userAccountName,
            freeProblemSolverAddress,
            premiumProblemSolverAddress,
            reviewPromptDone,
            reviewPromptSessionSequence,
            reviewPromptSolvedProblemCount
        }

        readonly IStorage userDefaults = Platform.storage;

        UserStorage() {
            var ver = userDefaults.readInt(Key.installedVersion.ToString());
            // A stored version of 0, or any version other than the active one, counts as fresh.
            freshVersion = (ver == 0 || ver != Product.activeVersionNumber);
            freshInstall = Keychain.isNewInstallation; 
            // Both cases store the current version and solver addresses; a fresh install also
            // resets counters and flags.
            if (freshVersion || freshInstall) {
                initFreshVersion();
            }
            // Runs once per construction, after any reset, so the current session is counted.
            Keychain.incrementSessionSequence();
            Console.WriteLine("Session sequence: " + Keychain.sessionSequence);
            Console.WriteLine("Solved problem count: " + Keychain.solvedProblemCount);
            updatePurchaseInfo();
        }

        void initFreshVersion() {
            __installedVersion = Product.activeVersionNumber;
            // Addresses for both tiers are stored so AccountManager can pick one from storage by
            // tier.
            premiumProblemSolverAddress = Product.problemSolverAddress(true);
            freeProblemSolverAddress = Product.problemSolverAddress(false);
            if (freshInstall) { 
                initFreshInstall();
            }
        }

        void initFreshInstall() {
            oneTimePackPurchased = false;
            // The session sequence lives in the keychain; the other resets here go to regular
            // storage.
            Keychain.resetSessionSequence(); 
            failedProblemCount = 0;
            refreshFailCount = 0;
            receiptRefreshCount = 0;
            lastReceiptRefreshSession = 0;
            reviewPromptDone = false;
            reviewPromptSessionSequence = 0;
            reviewPromptSolvedProblemCount = 0;
        }

        /// <summary>
        /// The constructor does not await this, so oneTimePackPurchased keeps its previously stored
        /// value until the check completes, and it is overwritten only when the store reports the
        /// product as available.
        /// </summary>
        async void updatePurchaseInfo() {
            var (available, purchased) = await Platform.checkPurchase(Product.data.info.paidServiceProductIdString);
            if (available) {
                Console.WriteLine("updatePurchaseInfo:: purchased = " + purchased);
                oneTimePackPurchased = purchased;
            }
        }

        public bool freshVersion { get; private set; }
        public bool freshInstall { get; private set; }

        /// <summary>
        /// Sessions since the last receipt refresh, e.g. sequence 12 and last refresh 9 give 3; a
        /// negative value trips the debug assertion.
        /// </summary>
        public int sessionsSinceLastRefresh { get { var d = sessionSequence - lastReceiptRefreshSession; Assert.Debug(d >= 0); return d; } }
        void updateRefreshSession() { lastReceiptRefreshSession = sessionSequence; }

        public int sessionSequence { get { return Keychain.sessionSequence; } }

        /// <summary>
        /// Kept in memory only, so these start at zero in each process.
        /// </summary>
        public int sessionSolvedCount { get; private set; }
        public int sessionFailedCount { get; private set; }

        public void incrementSolvedProblemCount() { 
            sessionSolvedCount += 1; 
            Keychain.incrementSolvedProblemCount(); 
            Console.WriteLine("incrementSolvedProblemCount: solvedProblemCount = " + solvedProblemCount);
            Console.WriteLine("incrementSolvedProblemCount: sessionSolvedCount = " + sessionSolvedCount);
        }

        public int solvedProblemCount { get { return Keychain.solvedProblemCount; } }

        /// <summary>
        /// An address never written reads as an empty string.
        /// </summary>
        public string freeProblemSolverAddress { get { return readString(Key.freeProblemSolverAddress) ?? ""; } private set { writeString(value, Key.freeProblemSolverAddress); } }
        public string premiumProblemSolverAddress { get { return readString(Key.premiumProblemSolverAddress) ?? ""; } private set { writeString(value, Key.premiumProblemSolverAddress); } }

        bool readBool(Key key) { return userDefaults.readBool(key.ToString()); }
        void writeBool(bool value, Key key) { userDefaults.writeBool(value, key.ToString()); }
        
        int readInt(Key key) { return userDefaults.readInt(key.ToString()); }
        void writeInt(int value, Key key) { userDefaults.writeInt(value, key.ToString()); }

        string readString(Key key) { return userDefaults.readString(key.ToString()); }
        void writeString(string value, Key key) { userDefaults.writeString(value, key.ToString()); }

        int __installedVersion { get { return readInt(Key.installedVersion); } set { writeInt(value, Key.installedVersion); } }
        public int failedProblemCount { get { return readInt(Key.failedProblemCount); } private set { writeInt(value, Key.failedProblemCount); } }
        /// <summary>
        /// Bumps the in-memory session counter and the stored total; += on the property reads
        /// storage and then writes it back.
        /// </summary>
        public void incrementFailedProblemCount() { sessionFailedCount += 1; failedProblemCount += 1; }

        public bool oneTimePackPurchased { get { return readBool(Key.oneTimePackPurchased); } set { writeBool(value, Key.oneTimePackPurchased); } }

        public int receiptRefreshCount { get { return readInt(Key.receiptRefreshCount); } private set { writeInt(value, Key.receiptRefreshCount); } }
        /// <summary>
        /// Both refresh-count updates also record the current session as the last refresh, which
        /// sessionsSinceLastRefresh measures from.
        /// </summary>
        public void resetRefreshCount() { receiptRefreshCount = 0; updateRefreshSession(); }
        public void incrementRefreshCount() { receiptRefreshCount += 1; updateRefreshSession(); }

        public int lastReceiptRefreshSession { get { return readInt(Key.lastReceiptRefreshSession); } private set { writeInt(value, Key.lastReceiptRefreshSession); } }

        public int refreshFailCount { get { return readInt(Key.refreshFailCount); } private set { writeInt(value, Key.refreshFailCount); } }
        public void resetRefreshFailCount() { refreshFailCount = 0; }
        public void incrementRefreshFailCount() { refreshFailCount += 1; }

        void writePromptDone() { reviewPromptDone = true; }
        /// <summary>
        /// Records the current session sequence and solved count as the point of the last review
        /// prompt.
        /// </summary>
        void updatePromptHistory() { reviewPromptSessionSequence = sessionSequence; reviewPromptSolvedProblemCount = solvedProblemCount; }
    
        public bool reviewPromptDone { get { return readBool(Key.reviewPromptDone); } private set { writeBool(value, Key.reviewPromptDone); } }
        public int reviewPromptSessionSequence { get { return readInt(Key.reviewPromptSessionSequence); } private set { writeInt(value, Key.reviewPromptSessionSequence); } }
        public int reviewPromptSolvedProblemCount { get { return readInt(Key.reviewPromptSolvedProblemCount); } private set { writeInt(value, Key.reviewPromptSolvedProblemCount); } }
    }
}
