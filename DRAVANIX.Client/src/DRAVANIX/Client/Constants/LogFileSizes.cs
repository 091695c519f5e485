using System.ComponentModel;

namespace DRAVANIX.Client.Constants
{
    /// <summary>
    /// Log file sizes
    /// </summary>
    public enum LogFileSizes
    {
        /// <summary>
        /// Log file size of 50 kilo bytes
        /// </summary>
        [Description("50 KB")]
        Kb50 = 50,
        /// <summary>
        /// Log file size of 250 kilo bytes
        /// </summary>
        [Description("250 KB")]
        Kb250 = 250,
        /// <summary>
        /// Log file size of 500 kilo bytes
        /// </summary>
        [Description("500 KB")]
        Kb500 = 500,
        /// <summary>
        /// Log file size of 1 mega bytes
        /// </summary>
        [Description("1 MB")]
        Mb1 = 1024,
        /// <summary>
        /// Log file size of 5 mega bytes
        /// </summary>
        [Description("5 MB")]
        Mb5 = 5120,
        /// <summary>
        /// Log file size of 10 mega bytes
        /// </summary>
        [Description("10 MB")]
        Mb10 = 10240
    }
}
