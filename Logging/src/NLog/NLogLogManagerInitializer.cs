namespace Logging.NLog
{
    /// <summary>
    /// Base of the settings-driven initializers: after a subclass changed NLog's configuration,
    /// loggers handed out earlier are brought onto it.
    /// </summary>
    public class NLogLogManagerInitializer : ILogManagerInitializer
    {
        public virtual void InitializeClassLogger()
        {
            if (global::NLog.LogManager.Configuration != null)
            {
                global::NLog.LogManager.ReconfigExistingLoggers();
            }
        }
    }
}
