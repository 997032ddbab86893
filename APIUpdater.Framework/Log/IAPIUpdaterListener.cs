/*
 * Receives each log message as a level, format string and arguments.
 */
namespace APIUpdater.Framework.Log
{
    public interface IAPIUpdaterListener
    {
        void Log(LogLevel level, string format, params object[] args);
    }
}
