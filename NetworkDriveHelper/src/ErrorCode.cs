/*
 * Names the Win32 result codes that the drive-mapping code compares against return values from the
 * network connection calls.
 */
namespace NetworkDriveHelper
{
    public enum ErrorCode : int
    {
        ERROR_SUCCESS = 0,
        ERROR_BAD_NETPATH = 53,
        ERROR_NETWORK_BUSY = 54,
        ERROR_INVALID_PASSWORD = 86,
        ERROR_SESSION_CREDENTIAL_CONFLICT = 1219,
        ERROR_LOGON_FAILURE = 1326,
        ERROR_NOT_CONNECTED = 2250
    }
}
