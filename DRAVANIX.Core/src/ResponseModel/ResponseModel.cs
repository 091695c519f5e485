using DRAVANIX.Core.Common;
using System;

namespace DRAVANIX.Core.ResponseModel
{
    /// <summary>
    ///     Response model for all methods.
    ///     It Provides all method information to UI with operation result.
    /// </summary>
    /// <typeparam name="T">Any Type</typeparam>
    [Serializable]
    public sealed class ResponseModel<T>
    {
        /// <summary>
        ///     Gets / sets Service operation result.
        /// </summary>
        public ServiceOperationResult ServiceOperationResult { get; set; }

        /// <summary>
        ///     Gets / sets Response model data.
        /// </summary>
        public T Data { get; set; }

        /// <summary>
        /// Error details for the UI; nothing here keeps them in step with ServiceOperationResult,
        /// so callers must set all three together.
        /// </summary>
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Plain int code with no enum behind it; its meaning is whatever the setting service
        /// chooses.
        /// </summary>
        public int ErrorCode { get; set; }
    }
}
