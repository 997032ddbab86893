/*
 * Formats warnings for a listener; the retargeting message opens with the location ({1}), then
 * names the expression ({0}) and replacement ({2}).
 */
namespace APIUpdater.Framework.Log
{
    public static class LoggingService
    {
        public static void LogInvalidExpressionInMethodRetargeting(IAPIUpdaterListener listener, string expression, string location, string replacement)
        {
            listener.Log(LogLevel.Warning, "{1}: '{0}' is not a call and cannot be retargeted ({2}). Please, fix this manually.", expression, location, replacement);
        }
    }
}
