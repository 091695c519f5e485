/*
 * Contract for dialling and hanging up VPN connections through phonebook entries. It also covers
 * creating entries, reading the projected server and client addresses, and checking whether a
 * connection is still alive.
 */
using DRAVANIX.Protocol.Core.Common;
using System.Net;

namespace DRAVANIX.Protocol.Contracts.VPNConnection
{
    public interface IVPNConnectionService
    {
        VPNConnectionHandle DialVPN(string phoneBookPath, string entryName, string phoneNumber, NetworkCredential credentials);

        bool DisconnectVPN(VPNConnectionHandle connectionHandle);

        bool CreateEntryInPhoneBook(VPNPhonebookEntry phoneBook);

        bool GetProjectedIPAddress(VPNConnectionHandle connectionHandle, ref string serverAddress, ref string address);

        bool IsVPNConnectionAlive(VPNConnectionHandle connectionHandle);
    }
}
