/*
 * Severity levels for LogWriter; declaration order matters because levels are compared
 * numerically.
 */
namespace BrataRen.Framework.Logger
{
    public enum LogLevel
    {
        Debug,
        Info,
        Warning,
        Critical,
        Fatal,
        Custom
    }
}
