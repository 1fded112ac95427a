using System;
using System.Text;

namespace Money.Utils
{
    /// <summary>
    /// No analytics service is wired in; each event and its key/value pairs go to the console.
    /// </summary>
    public static class AppAnalytics
    {
        public static void LogEvent(string name, params string[] keysAndValues)
        {
            var line = new StringBuilder("Analytics: ").Append(name);
            for (int i = 0; i + 1 < keysAndValues.Length; i += 2)
            {
                line.Append(' ').Append(keysAndValues[i]).Append('=').Append(keysAndValues[i + 1]);
            }
            Console.WriteLine(line);
        }
    }
}
