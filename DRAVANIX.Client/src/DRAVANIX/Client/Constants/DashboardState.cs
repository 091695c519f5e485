namespace DRAVANIX.Client.Constants
{
    /// <summary>
    /// Indicates the different tunnels states on dashboard screen
    /// </summary>
    public enum DashboardState
    {
        /// <summary>
        /// CONNECTING state
        /// </summary>
        CONNECTING,
        /// <summary>
        /// DISCONNECTING state
        /// </summary>
        DISCONNECTING,
        /// <summary>
        /// RETRYING_CONNECTION state
        /// </summary>
        RETRYING_CONNECTION,
        /// <summary>
        /// DISCONNECTED state
        /// </summary>
        DISCONNECTED,
        /// <summary>
        /// CONNECTED state
        /// </summary>
        CONNECTED
    }
}
