namespace DRAVANIX.Core.ResponseModel
{
    /// <summary>
    /// Error is kept separate from ConnectionError, so callers can tell a failed reach from a
    /// failed operation.
    /// </summary>
    public enum ServiceOperationResult
    {
        Failure,
        Success,
        Error,
        ConnectionError,
        /// <summary>The cloud refused the access token: it has expired or was revoked.</summary>
        INVALID_ACCESS_TOKEN,
    }
}
