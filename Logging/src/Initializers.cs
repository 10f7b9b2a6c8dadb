namespace Logging
{
    /// <summary>
    /// Sets up the configuration the class loggers write to (LogManager.ClassLoggerSetup).
    /// </summary>
    public interface IClassLoggerInitializer
    {
        void InitClassLogger();
    }

    /// <summary>
    /// Sets up the class log file from settings (LogManager.Initialize).
    /// </summary>
    public interface ILogManagerInitializer
    {
        void InitializeClassLogger();
    }
}
