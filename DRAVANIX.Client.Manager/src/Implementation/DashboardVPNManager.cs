using DRAVANIX.Client.Manager.Contracts;
using DRAVANIX.Protocol.Contracts.VPNConnection;
using DRAVANIX.Protocol.Core.Common;
using DRAVANIX.Protocol.Core.EventArguments;
using DRAVANIX.Protocol.Core.Synchronize;
using DRAVANIX.Protocol.Implementation.VPNConnection;
using System;
using System.Net;

namespace DRAVANIX.Client.Manager.Implementation
{
    /// <summary>
    /// Manager to dial/disconnect VPN connection
    /// </summary>
    public class DashboardVPNManager : IDashboardVPNManager
    {
        #region Private Fields

        /// <summary>
        /// Kept only for handing to the connection service in the constructor; no member reads it
        /// after that.
        /// </summary>
        private ISynchronizeManager synchronizeManager;
        private IVPNConnectionService vpnDialerService;

        #endregion

        #region Constructor

        /// <summary>
        /// dialStateCallback receives each state change and dialCompletedCallback the dial result,
        /// both raised by the service built below.
        /// </summary>
        public DashboardVPNManager(ISynchronizeManager synchronizeManager,
            EventHandler<VPNConnectionStateChangedEventArgs> dialStateCallback,
             EventHandler<VPNDialCompletedEventArgs> dialCompletedCallback)
        {
            this.synchronizeManager = synchronizeManager;
            // The service is created here rather than injected, so every manager owns its own
            // dialer, and the callbacks bind at construction and cannot be swapped later.
            this.vpnDialerService = new VPNConnectionService(synchronizeManager, dialStateCallback, dialCompletedCallback);
        }

        #endregion

        #region IDashboardVPNManager Members

        /// <summary>
        /// This method initiate dial VPN
        /// </summary>
        /// <param name="phoneBookPath">phone book path</param>
        /// <param name="entryName">phone book entry name</param>
        /// <param name="phoneNumber">server ip/Domain name address</param>
        /// <param name="credentials">VPN credentials</param>
        /// <returns>handle of VPN connection</returns>
        public VPNConnectionHandle DialVPN(string phoneBookPath, string entryName, string phoneNumber, NetworkCredential credentials)
        {
            // Only starts the dial; the outcome arrives through dialCompletedCallback, so a
            // returned handle does not mean the connection is up.
            return vpnDialerService.DialVPN(phoneBookPath, entryName, phoneNumber, credentials);
        }

        /// <summary>
        /// This method initates disconnect of VPN.
        /// </summary>
        /// <param name="connectionHandle">VPN connection handle</param>
        /// <returns>success or failure</returns>
        public bool DisconnectVPNConnection(VPNConnectionHandle connectionHandle)
        {
            return vpnDialerService.DisconnectVPN(connectionHandle);
        }

        /// <summary>
        /// Creates an entry in phonebook with the specified parameters.
        /// </summary>
        /// <param name="phoneBook">Phonebook entry</param>
        /// <returns>success or failure</returns>
        public bool CreateEntryInPhoneBook(VPNPhonebookEntry phoneBook)
        {
            return vpnDialerService.CreateEntryInPhoneBook(phoneBook);
        }

        /// <summary>
        /// Gets IPAdress of Domain & IPAdress assigned by Dialer
        /// </summary>
        /// <param name="connectionHandle">vpn handle</param>
        /// <param name="serverAddress">Domain Name of VPN Server</param>
        /// <param name="address">IPAddress assigned by dialer to client</param>
        /// <returns>success or failure</returns>
        public bool GetProjectedIPAddress(VPNConnectionHandle connectionHandle, ref string serverAddress, ref string address)
        {
            // serverAddress and address are passed by ref, so the caller's variables are
            // overwritten by the service; check the returned flag before using them.
            return vpnDialerService.GetProjectedIPAddress(connectionHandle, ref serverAddress, ref address);
        }

        /// <summary>
        /// Checks whether VPN connection is alive.
        /// </summary>
        /// <param name="connectionHandle">VPN connection hadle</param>
        /// <returns>success or failure</returns>
        public bool IsVPNConnectionAlive(VPNConnectionHandle connectionHandle)
        {
            // Pass a handle obtained from DialVPN; the answer reflects the moment of the call and
            // can change right after.
            return vpnDialerService.IsVPNConnectionAlive(connectionHandle);
        }

        #endregion
    }
}
