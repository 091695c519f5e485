namespace DRAVANIX.Protocol.Core.Constants
{
    /// <summary>
    /// Tag IDs of the discovery reply that the packet parser reads (the TAG_* numbers in
    /// UDPConstants); 0x107 and up only arrive inside extension tag 202.
    /// </summary>
    public enum PacketTags
    {
        DEVICENAME = 0x01,
        MODELNAME = 0x29,
        HTTPSERVERPORTNUM = 0x35,
        DISPLAYMODELNAME = 0x49,
        HTTPSERVERSECUREPORTNUM = 0x107
    }
}
