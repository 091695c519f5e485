/*
 * Contract for turning the raw bytes of one received discovery reply into a device entry.
 */
using DRAVANIX.Protocol.Core.Common;
using DRAVANIX.Client.Model;

namespace DRAVANIX.Protocol.Contracts.Discovery
{
    public interface IQNAPPacketDataParser
    {
        NASEntryModel ParsePacket(byte[] receivedPacket);
    }
}
