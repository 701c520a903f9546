/*
 * Key-value storage with typed write and read pairs for bool, int, double and string, plus access
 * to a keychain. In the write methods the value comes before the key.
 */
namespace FXCore
{
    public interface IStorage
    {
        void writeBool(bool value, string key);
        bool readBool(string key);
        void writeInt(int value, string key);
        int readInt(string key);
        void writeDouble(double value, string key);
        double readDouble(string key);
        void writeString(string value, string key);
        string readString(string key);

        IKeychain keychain { get; }
    }
}
