/*
 * Provides constant text keys and lookup helpers for user-facing strings; ofString routes through
 * str, and str and stringFor both return their text argument unchanged.
 */
namespace FXCore
{
    public class Localization
    {
        public const string strAnswer = "Answer";
        public const string strSolution = "Solution";
        public const string strNotes = "Notes";
        public const string strError = "Error";

        public static string str(string str)
        {
            return str;
        }

        public static string ofString(string str)
        {
            return Localization.str(str);
        }

        public static string stringFor(string body, params string[] args)
        {
            return body;
        }
    }
}
