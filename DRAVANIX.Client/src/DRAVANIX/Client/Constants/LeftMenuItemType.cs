namespace DRAVANIX.Client.Constants
{
    /// <summary>
    /// Specifies the type of left menu item
    /// </summary>
    public enum LeftMenuItemType
    {
        /// <summary>
        /// CurrentVPNConnection left menu item
        /// </summary>
        CurrentVPNConnection,
        /// <summary>
        /// AllConnectionLogs left menu item
        /// </summary>
        AllConnectionLogs,
        /// <summary>
        /// AllSpeedGraph left menu item
        /// </summary>
        AllSpeedGraph,
        /// <summary>
        /// Settings left menu item
        /// </summary>
        Settings,
        /// <summary>
        /// About left menu item
        /// </summary>
        About,
		/// <summary>
		/// VPN device clients left menu item
		/// </summary>
		DRAVANIXDeviceClient
	}
}
