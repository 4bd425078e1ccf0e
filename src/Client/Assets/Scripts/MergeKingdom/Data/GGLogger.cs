/*
 * Keeps one LogWriter per name in a static dictionary, created on first request, so every caller
 * that asks for the same name shares one instance; the default name is "Global".
 */
using System.Collections.Generic;

namespace BrataRen.Framework.Logger
{
    public static class GGLogger
    {
        public const string DEFAULT_MOCK_LOG_COLOR = "#FF00FF";
        private static readonly Dictionary<string, LogWriter> writers = new Dictionary<string, LogWriter>();

        public static LogWriter GetLogWriter(string name = "Global")
        {
            if (!writers.TryGetValue(name, out LogWriter writer))
            {
                writer = new LogWriter(name);
                writers[name] = writer;
            }
            return writer;
        }
    }
}
