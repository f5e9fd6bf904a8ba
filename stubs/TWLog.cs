// Stand-in for the TWLogging library, which no package registry serves: it holds only the
// members that the installer calls and writes each message as one line on the console.
using System;

namespace TWLogging
{
    public enum LogLevel
    {
        INFO
    }

    public class TWLog
    {
        public static TWLog Instance { get; } = new TWLog();

        public void Debug(string message, LogLevel level, bool withDateTime)
        {
            // The date and time stand in front of the level only when the caller asks for them.
            string prefix = withDateTime ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " : "";
            Console.WriteLine(prefix + level + " " + message);
        }
    }
}
