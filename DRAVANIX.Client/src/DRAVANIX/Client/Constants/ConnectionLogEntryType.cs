using DRAVANIX.Client.Helpers;
using DRAVANIX.Client.Shared.Resources;

namespace DRAVANIX.Client.Constants
{
    /// <summary>
    /// Indicates the type of connection log entry
    /// </summary>
    public enum ConnectionLogEntryType
    {
        /// <summary>
        /// All connection log entry type
        /// </summary>
        [LocalizedDescription("ConnectionLogEntry_All", typeof(Strings))]
        All,

        /// <summary>
        /// Info connection log entry type
        /// </summary>
        [LocalizedDescription("ConnectionLogEntry_Info", typeof(Strings))]
        Info,

        /// <summary>
        /// Warning connection log message type
        /// </summary>
        [LocalizedDescription("ConnectionLogEntry_Warning", typeof(Strings))]
        Warning,

        /// <summary>
        /// Error connection log entry type
        /// </summary>
        [LocalizedDescription("ConnectionLogEntry_Error", typeof(Strings))]
        Error
    }
}
