namespace DRAVANIX.Client.Services.Entities
{
    /// <summary>
    /// VPN status of a cloud device as bit flags: 0 is no VPN, bit 0x2 marks QBelt (as
    /// NASEntryModel.IsQBeltEnabled reads it), bit 0x1 any other enabled service of the package.
    /// </summary>
    [System.Flags]
    public enum ZENRATECCloudVPNStatus
    {
        Disable = 0,
        PackageEnable = 1,
        QBeltEnable = 2
    }
}
