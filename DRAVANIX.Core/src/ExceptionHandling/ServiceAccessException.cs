/*
 * Exception type for service access failures, optionally carrying a message and an inner
 * exception.
 */
using System;

namespace DRAVANIX.Core.ExceptionHandling
{
    /// <summary>
    ///     Represents an exception for service access.
    /// </summary>
    public class ServiceAccessException : Exception
    {
        public ServiceAccessException()
        {

        }

        /// <summary>
        /// A call with no arguments binds to the parameterless constructor, not this one.
        /// </summary>
        public ServiceAccessException(String message = "") : base(message)
        {

        }

        public ServiceAccessException(Exception innerException, String message = "")
            : base(message, innerException)
        {
        }
    }
}
