/*
 * Logging and assertion helpers; messages go to the output event, to which the static constructor
 * subscribes a console writer, and other handlers may be added to it.
 */
using System;

namespace GameServer.Util
{
    public static class Debug
    {
        public static event Action<string> output;

        private static void _print(string s)
        {
            Console.WriteLine(s);
        }

        static Debug()
        {
            Debug.output += _print;
        }

        public static void Log(object format, params object[] paramList)
        {
            // Formatting happens only for a string with at least one parameter; otherwise the
            // object's ToString is sent, and a null format sends null.
            if (format is string && paramList != null && paramList.Length > 0)
            {
                string msg = string.Format(format as string, paramList);
                Debug.output(msg);
            }
            else
            {
                Debug.output(format?.ToString());
            }
        }

        public static void Assert(bool condition, string Message = "")
        {
            if (!condition)
                throw new InvalidCommandException(Message);
        }
    }
}
