using log4net;
using DRAVANIX.Core.Common;
using DRAVANIX.Core.Constants;
using System;
using System.Linq;
using System.Reflection;

namespace DRAVANIX.Core.Logger
{
    /// <summary>
    ///     Copy of library class for logging frameworks.
    /// </summary>
    /// <remarks>
    ///     Users of this class should hold onto an instance
    ///     for logging. All methods by default write to
    ///     the main log file; to write to an alternate log
    ///     specify the log type parameter as needed.
    /// </remarks>
    public sealed class Logger : ILogger
    {
        private static Logger instance;
        /// <summary>
        /// A single static log4net logger named after this class, shared by every instance.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly object lockObject = new object();
        private readonly bool isDebugEnabled;
        private readonly bool isInfoEnabled;
        private readonly bool isWarnEnabled;
        private readonly bool isErrorEnabled;

        /// <summary>
        ///     Default constructor
        /// </summary>
        public Logger()
        {
            // Reads the log4net configuration from the application config every time a Logger is
            // built.
            log4net.Config.XmlConfigurator.Configure();
            // Level flags are captured once here, so later changes to the log4net configuration
            // are not seen by this instance.
            this.isDebugEnabled = Log.IsDebugEnabled;
            this.isInfoEnabled = Log.IsInfoEnabled;
            this.isWarnEnabled = Log.IsWarnEnabled;
            this.isErrorEnabled = Log.IsErrorEnabled;
        }

        /// <summary>
        ///     Gets static instance for logger
        /// </summary>
        public static Logger Instance
        {
            get
            {
                // Double-checked locking: the unlocked check skips the lock once created, and the
                // inner check stops two threads both constructing.
                if (instance == null)
                {
                    lock (lockObject)
                    {
                        if (instance == null)
                        {
                            instance = new Logger();
                        }
                    }
                }

                return instance;
            }
        }

        /// <summary>
        ///     logs debug message
        /// </summary>
        /// <param name="message">debug message</param>
        /// <param name="values">format values</param>
        public void LogDebug(string message, params string[] values)
        {
            try
            {
                string logMessage = message;
                // Formatting only runs when values are given, so a message containing braces but
                // no values is logged as is.
                if (values.Any())
                {
                    // A placeholder beyond the values, for example "{1}" with one value, throws
                    // FormatException, which the catch below swallows so nothing is logged.
                    logMessage = string.Format(message, values);
                }

                // Whether this is written depends on the error-level flag checked inside
                // LogMessageWithLevel, not on the debug flag.
                this.LogMessageWithLevel(logMessage, DebugLogLevel.DEBUG);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        ///     logs information message
        /// </summary>
        /// <param name="message">information message</param>
        /// <param name="values">format values</param>
        public void LogInfo(string message, params string[] values)
        {
            try
            {
                string logMessage = message;
                if (values.Any())
                {
                    logMessage = string.Format(message, values);
                }

                // Written only when error logging is enabled, as LogMessageWithLevel gates on that
                // flag.
                this.LogMessageWithLevel(logMessage, DebugLogLevel.INFO);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        ///     logs warning message
        /// </summary>
        /// <param name="message">warning message</param>
        /// <param name="values">format values</param>
        public void LogWarning(string message, params string[] values)
        {
            try
            {
                string logMessage = message;
                if (values.Any())
                {
                    logMessage = string.Format(message, values);
                }

                // Written only when error logging is enabled, as LogMessageWithLevel gates on that
                // flag.
                this.LogMessageWithLevel(logMessage, DebugLogLevel.WARNING);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        ///     logs error message
        /// </summary>
        /// <param name="message">error message</param>
        /// <param name="values">format values</param>
        public void LogError(string message, params string[] values)
        {
            try
            {
                string logMessage = message;
                if (values.Any())
                {
                    logMessage = string.Format(message, values);
                }

                this.LogMessageWithLevel(logMessage, DebugLogLevel.ERROR);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        ///     log exception
        /// </summary>
        /// <param name="exc">exception</param>
        public void LogError(Exception exc)
        {
            // Unlike the string overloads, this has no try/catch, so a failure while formatting or
            // writing reaches the caller.
            if (this.isErrorEnabled)
            {
                DRAVANIXLogManager.ValidateAndLog(
                LogFormatGenerator.GetFunctionalityData(exc),
                string.Empty, string.Empty, string.Empty);
            }
        }

        /// <summary>
        ///  log exception with message
        /// </summary>
        /// <param name="message">message</param>
        /// <param name="ex">exception</param>
        public void LogError(string message, Exception ex)
        {
            // The message argument does not reach the log; only the exception is formatted.
            if (this.isErrorEnabled)
            {
                DRAVANIXLogManager.ValidateAndLog(
                LogFormatGenerator.GetFunctionalityData(ex),
                string.Empty, string.Empty, string.Empty);
            }
        }

        /// <summary>
        ///     log error message at level
        /// </summary>
        /// <param name="message"> error message</param>
        /// <param name="logLevel">level</param>
        private void LogMessageWithLevel(string message, DebugLogLevel logLevel)
        {
            // Every level, debug through error, is gated by the error flag alone.
            if (isErrorEnabled)
            {
                DRAVANIXLogManager.ValidateAndLog(
                LogFormatGenerator.GetLogStringFromMessage(message, logLevel.GetDescription()),
                string.Empty, string.Empty, string.Empty);
            }
        }
    }
}
