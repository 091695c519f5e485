using System.ComponentModel;

namespace DRAVANIX.Client.Constants
{
    /// <summary>
    /// Values are implicit and count up from 0, so reordering members changes what each stored or
    /// passed number means.
    /// </summary>
    public enum DRAVANIX_RETURN_CODE
    {
        [Description("VPN Connection")]
        DRAVANIX_CONNECT,
        [Description("VPN Disconnect")]
        DRAVANIX_DISCONNECT,
        /// <summary>
        /// Has the same description as DRAVANIX_CONNECT, so text built from the description alone
        /// cannot tell the two apart.
        /// </summary>
        [Description("VPN Connection")]
        QTH_RC_CONNECTION,
        [Description("Setting IPV4 Address")]
        QTH_RC_SETUP_IPV4_IP,
        [Description("Setting DNS")]
        QTH_RC_SETUP_IPV4_DNS,
        [Description("Setting Routes")]
        QTH_RC_SETUP_IPV4_ROUTE,
        [Description("Setting MTU")]
        QTH_RC_SETUP_MTU,
        [Description("User Authentication")]
        QTH_RC_AUTHENTICATION,
        [Description("Setting Outgoing Interface")]
        QTH_RC_SETUP_OUTGOING_INTERFACE
    }

    /// <summary>
    /// Reports the outcome of a step named by DRAVANIX_RETURN_CODE.
    /// </summary>
    public enum DRAVANIX_RETURN_TYPE
    {
        [Description("Success")]
        DRAVANIX_SUCCESS,
        [Description("Failure")]
        DRAVANIX_FAILURE,
        [Description("In Progress")]
        DRAVANIX_INPROGRESS,
        [Description("Exception")]
        DRAVANIX_EXCEPTION
    }
}
