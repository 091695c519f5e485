namespace DRAVANIX.Client.Constants
{
    /// <summary>
    /// NAS types
    /// </summary>
    public enum ConnectedNASTypeEnum
    {
        /// <summary>
        /// The tier1 NAS
        /// </summary>
        Tier1NAS,
        /// <summary>
        /// The tier1 surrounding NAS
        /// </summary>
        Tier1SurroundingNAS,
        /// <summary>
        /// The tier2 NAS
        /// </summary>
        Tier2NAS,
        /// <summary>
        /// The tier2 surrounding NAS
        /// </summary>
        Tier2SurroundingNAS,
        /// <summary>
        /// The none
        /// </summary>
        None = 999
    }
}
