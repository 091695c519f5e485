/*
 * Logging contract with info, warning, debug and error levels. Messages take string values, and
 * errors can also carry an exception, alone or with a message.
 */
using System;

namespace DRAVANIX.Core.Logger
{
    public interface ILogger
    {
        void LogInfo(string message, params string[] values);
        void LogWarning(string message, params string[] values);
        void LogDebug(string message, params string[] values);
        void LogError(string message, params string[] values);
        void LogError(Exception exc);
        void LogError(string message, Exception exception);
    }
}
