/*
 * Exception type for data access failures, optionally carrying a message and an inner exception.
 */
using System;

namespace DRAVANIX.Core.ExceptionHandling
{
    /// <summary>
    ///     Represents an exception for data access.
    /// </summary>
    public class DataAccessException : Exception
    {
        public DataAccessException()
        {

        }
        public DataAccessException(String message = "") : base(message)
        {

        }
        /// <summary>
        /// The wrapped cause comes first so the message can stay optional.
        /// </summary>
        public DataAccessException(Exception innerException, String message = "")
            : base(message, innerException)
        {

        }
    }
}
