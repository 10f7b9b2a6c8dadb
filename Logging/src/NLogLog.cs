/*
 * Adapts each ILog call to the NLog logger of the same name, passing message and exception in the
 * order NLog's overloads take them.
 */
using System;

namespace Logging
{
    /// <summary>
    /// ILog over an NLog logger of the same name.
    /// </summary>
    internal class NLogLog : ILog
    {
        private readonly global::NLog.Logger logger;

        public NLogLog(string name)
        {
            // The logger is fetched once, here; it still follows later configuration because the
            // initializers call ReconfigExistingLoggers.
            logger = global::NLog.LogManager.GetLogger(name);
        }

        public string Name => logger.Name;

        public void Debug(string message) => logger.Debug(message);
        /// <summary>
        /// NLog takes the exception first and the message second, the reverse of ILog's order.
        /// </summary>
        public void Debug(string message, Exception exception) => logger.Debug(exception, message);
        public void Info(string message) => logger.Info(message);
        public void Info(string message, Exception exception) => logger.Info(exception, message);
        public void Warn(string message) => logger.Warn(message);
        public void Warn(string message, Exception exception) => logger.Warn(exception, message);
        public void Error(string message) => logger.Error(message);
        public void Error(string message, Exception exception) => logger.Error(exception, message);
        /// <summary>
        /// With no message of its own, the exception's Message is logged; a null exception passes
        /// null for both.
        /// </summary>
        public void Error(Exception exception) => logger.Error(exception, exception?.Message);
        public void Fatal(string message) => logger.Fatal(message);
        public void Fatal(string message, Exception exception) => logger.Fatal(exception, message);
    }
}
