/*
 * Internal struct of distinct integer content class identifiers that serve only as constants.
 * CharacterClassId reuses several of them by reference, so changing a value here changes it there
 * too.
 */
namespace FXCore {
    struct ContentClassId {
        public const int __generic__ = 9;
        public const int __block__ = 10;
        public const int __derivation = 11;
        public const int __derivationBlock = 12;
        public const int __expression = 13;
        public const int __narration = 16;
        public const int __canvas = 30;
        public const int __shape = 40;
    }
}
