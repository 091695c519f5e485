namespace DRAVANIX.Protocol.Core.Constants
{
    /// <summary>
    /// The RAS connection states (RASCONNSTATE) that RasDial reports to its notifier and
    /// RasGetConnectStatus returns; the values are the native ones.
    /// </summary>
    public enum VPNConnectionState
    {
        OpenPort = 0,
        PortOpened,
        ConnectDevice,
        DeviceConnected,
        AllDevicesConnected,
        Authenticate,
        AuthNotify,
        AuthRetry,
        AuthCallback,
        AuthChangePassword,
        AuthProject,
        AuthLinkSpeed,
        AuthAck,
        ReAuthenticate,
        Authenticated,
        PrepareForCallback,
        WaitForModemReset,
        WaitForCallback,
        Projected,
        StartAuthentication,
        CallbackComplete,
        LogonNetwork,
        SubEntryConnected,
        SubEntryDisconnected,
        ApplySettings,
        Interactive = 0x1000,
        RetryAuthentication,
        CallbackSetByCaller,
        PasswordExpired,
        InvokeEapUI,
        Connected = 0x2000,
        Disconnected
    }
}
