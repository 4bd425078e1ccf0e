/*
 * Writes lines tagged with the writer's name and level to the Unity console, choosing error,
 * warning or plain output from the level. The shorthand methods each forward a fixed level to Log.
 */
using UnityEngine;

namespace BrataRen.Framework.Logger
{
    public class LogWriter
    {
        public string name { get; private set; }

        public LogWriter(string name)
        {
            this.name = name;
        }

        public void Log(LogLevel level, string message, string color = null)
        {
            // Example: a writer named "Global" logging "ready" at Info produces "[Global][Info]
            // ready".
            string line = "[" + name + "][" + level + "] " + message;
            // Critical and Fatal go to LogError. Custom is declared after Fatal, so it is excluded
            // explicitly and falls through to plain Debug.Log, as Debug and Info do.
            if (level >= LogLevel.Critical && level != LogLevel.Custom)
                UnityEngine.Debug.LogError(line);
            else if (level == LogLevel.Warning)
                UnityEngine.Debug.LogWarning(line);
            else
                UnityEngine.Debug.Log(line);
        }

        public void Debug(string message) { Log(LogLevel.Debug, message); }
        public void Info(string message) { Log(LogLevel.Info, message); }
        public void Warning(string message) { Log(LogLevel.Warning, message); }
        public void Critical(string message) { Log(LogLevel.Critical, message); }
        public void Fatal(string message) { Log(LogLevel.Fatal, message); }
    }
}
