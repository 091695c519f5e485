/*
 * Declares dialing and hanging up VPN connections from phonebook entries and creating those
 * entries. The handle that DialVPN returns is what the disconnect, projected-address and liveness
 * calls take.
 */
using DRAVANIX.Protocol.Core.Common;
using System.Net;

namespace DRAVANIX.Client.Manager.Contracts
{
    public interface IDashboardVPNManager
    {
        VPNConnectionHandle DialVPN(string phoneBookPath, string entryName, string phoneNumber, NetworkCredential credentials);

        bool DisconnectVPNConnection(VPNConnectionHandle connectionHandle);

        bool CreateEntryInPhoneBook(VPNPhonebookEntry phoneBook);

        /// <summary>
        /// Results come back through the two ref strings, and the bool reports whether the lookup
        /// succeeded.
        /// </summary>
        bool GetProjectedIPAddress(VPNConnectionHandle connectionHandle, ref string serverAddress, ref string address);

        bool IsVPNConnectionAlive(VPNConnectionHandle connectionHandle);
    }
}
