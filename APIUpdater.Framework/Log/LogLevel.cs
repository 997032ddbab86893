/*
 * The severities a log message can carry: information or a warning.
 */
namespace APIUpdater.Framework.Log
{
    public enum LogLevel
    {
        Info,
        Warning
    }
}
