/*
 * Drives the remote-access (RAS) native calls for one VPN connection. CreateOrUpdatePhoneBookEntry
 * fills a RASENTRY from a VPNPhonebookEntry and writes it under a fixed entry name; for L2TP it
 * then stores the pre-shared key through UpdatePreSharedKey. DialVPN dials with marshalled
 * parameter structures and returns the handle that IsConnectionActive, GetProjectedIP and HangUp
 * take. Each method that allocates sets the struct's size field from Marshal.SizeOf, copies the
 * struct into AllocHGlobal memory and frees that memory in a finally block. One lazily created
 * instance is shared through Instance.
 */
namespace DRAVANIX.Protocol.Implementation.VPNConnection
{
    using System;
    using System.Net;
    using System.Runtime.InteropServices;
    using System.Text;
    using DRAVANIX.Protocol.Core.Common;
    using DRAVANIX.Protocol.Core.Constants;
    using DRAVANIX.Protocol.Implementation.VPNConnection.Native;
    using static DRAVANIX.Protocol.Implementation.VPNConnection.Native.NativeEnums;
    using static DRAVANIX.Protocol.Implementation.VPNConnection.Native.NativeStructs;

    /// <summary>
    /// The class PhoneBookDiler
    /// </summary>
    internal class PhoneBookDialer
    {
        /// <summary>
        /// Phone book dialer instance.
        /// </summary>
        private static PhoneBookDialer dialerInstance;

        /// <summary>
        /// Gets An instance of the class
        /// </summary>
        public static PhoneBookDialer Instance
        {
            // The first read creates the object and every later read returns that same object.
            get
            {
                if (dialerInstance == null)
                {
                    dialerInstance = new PhoneBookDialer();
                }

                return dialerInstance;
            }
        }

        /// <summary>
        /// Createing or updates the phone book.
        /// </summary>
        /// <param name="phoneBook">Phone book entry</param>
        /// <returns>returns bool</returns>
        internal bool CreateOrUpdatePhoneBookEntry(VPNPhonebookEntry phoneBook)
        {
            // Stays false unless the native write returns 0.
            bool result = false;
            var structSize = Marshal.SizeOf(typeof(RASENTRY));
            int arrSize = structSize;
            var arrPtr = IntPtr.Zero;
            var credentialsPtr = IntPtr.Zero;
            var entryInfo = new RASENTRY();
            // The size field must equal the marshalled struct size so that the native side reads
            // the layout it expects.
            entryInfo.size = structSize;

            entryInfo.dialMode = RasDialMode.DialAll;
            entryInfo.deviceName = phoneBook.DeviceName;
            if (phoneBook.VPNProtocol == VPNProtocol.L2TP)
            {
                entryInfo.vpnStrategy = RasVpnStrategy.L2tpOnly;
            }
            else if (phoneBook.VPNProtocol == VPNProtocol.PPTP)
            {
                entryInfo.vpnStrategy = RasVpnStrategy.PptpOnly;
            }
            else
            {
                entryInfo.vpnStrategy = RasVpnStrategy.Default;
            }

            entryInfo.deviceType = "vpn";
            // Network protocols contain the IP flag alone.
            entryInfo.networkProtocols = Utilities.GetRasNetworkProtocols();
            entryInfo.framingProtocol = RasFramingProtocol.Ppp;
            entryInfo.phoneNumber = phoneBook.PhoneNumber;
            entryInfo.entryType = RasEntryType.Vpn;
            // A fixed set of option flags, plus RequirePap for PAP, RequireMSChap2 for MSCHAP2 and
            // RemoteDefaultGateway when GatewayRedirect is set.
            entryInfo.options = Utilities.GetRasEntryOptions(phoneBook);
            // UsePreSharedKey is added only for L2TP, which matches the key being stored after a
            // successful write.
            entryInfo.options2 = Utilities.GetRasEntryOptions2(phoneBook);
            entryInfo.options3 = 0;
            // This is the assignment that remains in effect: None maps to Default, L2TP to
            // L2tpOnly, PPTP to PptpOnly and any other value to PptpFirst.
            entryInfo.vpnStrategy = Utilities.GetVPNProtocolType(phoneBook.VPNProtocol);

            // Overwrites the caller's EntryName with a fixed name, so the write below and the
            // later key update both address that one entry.
            phoneBook.EntryName = "ZENRATEC_DRAVANIX";
            if (phoneBook.VPNProtocol == VPNProtocol.L2TP)
            {
                // L2TP always gets optional encryption whatever authentication is chosen. Under
                // PPTP, an authentication type that is neither PAP nor MSCHAP2 keeps the zero
                // default.
                entryInfo.encryptionType = RasEncryptionType.Optional;
            }
            else
            {
                switch (phoneBook.AuthenticationType)
                {
                case AuthenticationType.PAP:
                    entryInfo.encryptionType = RasEncryptionType.Optional;
                    break;
                case AuthenticationType.MSCHAP2:
                    entryInfo.encryptionType = Utilities.GetEncryptionType(phoneBook.EncryptionType);
                    break;
                default:
                    break;
                }
            }

            entryInfo.dialExtraPercent = 75;
            entryInfo.dialExtraSampleSeconds = 120;
            entryInfo.hangUpExtraPercent = 10;
            entryInfo.hangUpExtraSampleSeconds = 120;

            // NumRetries = 0
            entryInfo.redialCount = 0;
            entryInfo.areaCode = string.Empty;
            entryInfo.script = string.Empty;
            entryInfo.autoDialDll = string.Empty;
            entryInfo.autoDialFunc = string.Empty;
            entryInfo.deviceName = string.Empty;
            entryInfo.x25Address = string.Empty;
            entryInfo.x25Facilities = string.Empty;
            entryInfo.x25PadType = string.Empty;
            entryInfo.x25UserData = string.Empty;
            entryInfo.dnsSuffix = string.Empty;
            entryInfo.prerequisiteEntryName = string.Empty;
            entryInfo.prerequisitePhoneBook = string.Empty;
            // The buffer is sized exactly to RASENTRY, and arrSize travels with it so the native
            // side receives the struct and its length together.
            arrPtr = Marshal.AllocHGlobal(arrSize);
            Marshal.StructureToPtr(entryInfo, arrPtr, true);
            // A missing native entry point is caught and leaves result false; any other exception
            // still passes through the finally block, which frees the buffers.
            try
            {
                // The last two arguments pass no device information.
                var setEntryResult = UnsafeNativeMethods.Instance.CreateOrUpdatePhonebookEntry(
                    phoneBook.PhoneBookpath, phoneBook.EntryName, arrPtr, arrSize, IntPtr.Zero, 0);

                // Only code 0 counts as success. Codes 5 and 87, and every other code, leave
                // result false.
                switch (setEntryResult)
                {
                    case 5:
                    case 87:
                        break;

                    case 0:
                        if (phoneBook.VPNProtocol == VPNProtocol.L2TP)
                        {
                            // The key is written only after the entry exists, because it addresses
                            // that entry by path and name. result becomes true whatever this call
                            // returns.
                            this.UpdatePreSharedKey(phoneBook.PhoneBookpath, phoneBook.EntryName, phoneBook.PreSharedKey, credentialsPtr);
                        }

                        result = true;
                        break;
                    default:
                        break;
                }
            }
            catch (EntryPointNotFoundException)
            {
            }
            finally
            {
                if (arrPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(arrPtr);
                }

                if (credentialsPtr != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(credentialsPtr);
                }
            }

            return result;
        }

        /// <summary>
        /// Update the prisheared key.
        /// </summary>
        /// <param name="phoneBookPath">phone book entry path.</param>
        /// <param name="entryName">phonebook entry name.</param>
        /// <param name="preSharedKey">prishared key pointer.</param>
        /// <param name="pCredentials">points to a RASCREDENTIALS structure that contains the calling credentials.</param>
        /// <returns>returns int</returns>
        public int UpdatePreSharedKey(string phoneBookPath, string entryName, string preSharedKey, IntPtr pCredentials)
        {
            int structSize = Marshal.SizeOf(typeof(RASCREDENTIALS));
            var credentialInfo = new RASCREDENTIALS();
            credentialInfo.size = structSize;

            // Options marks only the pre-shared-key field as supplied, and the password field
            // carries the key itself.
            credentialInfo.options = RASCM.PreSharedKey;
            credentialInfo.password = preSharedKey;
            // The parameter is reassigned to a buffer that this method owns and frees. Because the
            // pointer is passed by value, the caller's variable keeps its old value.
            pCredentials = Marshal.AllocHGlobal(structSize);
            try
            {
                Marshal.StructureToPtr(credentialInfo, pCredentials, true);
                // The native result code is returned unchanged.
                return UnsafeNativeMethods.Instance.SetCredentials(phoneBookPath, entryName, pCredentials, false);
            }
            finally
            {
                Marshal.FreeHGlobal(pCredentials);
            }
        }

        /// <summary>
        /// Get the ZENRATEC credential.
        /// </summary>
        /// <param name="phoneBookPath">phone book path.</param>
        /// <param name="entryName"> entry name.</param>
        /// <param name="options">RACM flags.</param>
        /// <returns>returns network credential</returns>
        public NetworkCredential GetZENRATECCredentials(string phoneBookPath, string entryName, RASCM options)
        {
            NetworkCredential credentials = null;

            int structSize = Marshal.SizeOf(typeof(RASCREDENTIALS));
            var credentialInfo = new RASCREDENTIALS();
            credentialInfo.size = structSize;
            // The options flags tell the native call which fields to fill in.
            credentialInfo.options = options;
            var pCredentials = IntPtr.Zero;
            try
            {
                pCredentials = Marshal.AllocHGlobal(structSize);
                Marshal.StructureToPtr(credentialInfo, pCredentials, true);
                var retVal = UnsafeNativeMethods.Instance.GetCredentials(phoneBookPath, entryName, pCredentials);
                // The buffer is read back only on code 0; any other code gives null.
                if (retVal == 0)
                {
                    credentialInfo = Utilities.PtrToStructure<RASCREDENTIALS>(pCredentials);
                    // If the options come back as zero, no fields were returned and the method
                    // gives null rather than an empty credential.
                    if (credentialInfo.options != 0)
                    {
                        credentials = new NetworkCredential(credentialInfo.userName, credentialInfo.password, credentialInfo.domain);
                    }
                }
            }
            catch (TypeLoadException)
            {
            }
            finally
            {
                // Freed here even when a TypeLoadException was caught and the method returns null.
                if (pCredentials != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pCredentials);
                }
            }

            return credentials;
        }

        /// <summary>
        /// Diales a vpn connection.
        /// </summary>
        /// <param name="phoneBookPath">phone book path.</param>
        /// <param name="parameters">dial parameters.</param>
        /// <param name="extensions">dial parameters input/output</param>
        /// <param name="callback">RAS notification callback.</param>
        /// <param name="eapOptions">An array of bytes with length as size of EAP connection data </param>
        /// <returns>returns vpn connection </returns>
        public VPNConnectionHandle DialVPN(string phoneBookPath, RASDIALPARAMS parameters, RASDIALEXTENSIONS extensions, NativeDelegates.RasDialFunc2 callback, RASEAPF eapOptions)
        {
            // When an entry name or phone number is given, an empty phonebook path is passed to
            // Dial as null instead of an empty string. If both are empty, the path is passed as it
            // is.
            if (!string.IsNullOrEmpty(parameters.entryName) || !string.IsNullOrEmpty(parameters.phoneNumber))
            {
                if (string.IsNullOrEmpty(phoneBookPath))
                {
                    phoneBookPath = null;
                }
            }

            var rasExtensions = IntPtr.Zero;
            VPNConnectionHandle connectionHandle = null;
            try
            {
                var rasExtensionsSize = Marshal.SizeOf(typeof(RASDIALEXTENSIONS));
                extensions.size = rasExtensionsSize;
                // Both size fields, including the one in the nested devSpecificInfo, are set
                // before marshalling, because StructureToPtr copies the values as they are at that
                // moment.
                extensions.devSpecificInfo.size = Marshal.SizeOf(typeof(RASDEVSPECIFICINFO));
                rasExtensions = Marshal.AllocHGlobal(rasExtensionsSize);
                Marshal.StructureToPtr(extensions, rasExtensions, true);
                var phoneBookEntry = IntPtr.Zero;
                try
                {
                    var rasDialParamsSize = Marshal.SizeOf(typeof(RASDIALPARAMS));
                    parameters.size = rasDialParamsSize;
                    phoneBookEntry = Marshal.AllocHGlobal(rasDialParamsSize);
                    Marshal.StructureToPtr(parameters, phoneBookEntry, true);
                    // The RasDialFunc2 notifier type tells the call how to invoke callback; the
                    // handle comes back through the out parameter.
                    SafeNativeMethods.Instance.Dial(rasExtensions, phoneBookPath, phoneBookEntry, RasNotifierType.RasDialFunc2, callback, out connectionHandle);
                }
                catch (Exception)
                {
                    // If Dial throws after producing a usable handle, the connection is hung up
                    // with a 50 ms polling interval, releasing a single reference, and the
                    // exception is then rethrown.
                    if (connectionHandle != null && !connectionHandle.IsInvalid)
                    {
                        this.HangUp(connectionHandle, 50, false);
                    }

                    throw;
                }
                finally
                {
                    if (phoneBookEntry != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(phoneBookEntry);
                    }
                }
            }
            finally
            {
                if (rasExtensions != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(rasExtensions);
                }
            }

            // The dial-parameter buffer is freed by the inner finally and the extensions buffer by
            // the outer one, both before this return.
            return connectionHandle;
        }

        /// <summary>
        /// Bypass the normal closing and allow repeated calls to RasHangUp to close VPN connection.
        /// Reference: http://support.microsoft.com/kb/891093
        /// </summary>
        /// <param name="connectionHandle">connection handle.</param>
        /// <param name="pollingInterval">polling interval</param>
        /// <param name="closeAllReferences">Whether to close all refereces to connection.</param>
        /// <returns>Returns whether connection closes.</returns>
        public bool HangUp(VPNConnectionHandle connectionHandle, int pollingInterval, bool closeAllReferences)
        {
            int pollCount = 0;
            // A null handle or a negative interval counts as already closed, and no native call is
            // made.
            if (connectionHandle == null)
            {
                return true;
            }

            if (pollingInterval < 0)
            {
                return true;
            }

            try
            {
                int result = 0;
                // With closeAllReferences, HangUp repeats while it returns 0 and stops at the
                // first nonzero code; otherwise it runs exactly once.
                do
                {
                    result = SafeNativeMethods.Instance.HangUp(connectionHandle);
                }
                while (closeAllReferences && result == 0);

                // Code 6 (invalid handle) is treated as failure here unless every reference was
                // being released, and inside the polling loop below it is taken as proof that the
                // connection is gone.
                if (result == 6 && !closeAllReferences)
                {
                    return false;
                }

                // Only codes 0, 668 and 6 continue to polling, and 6 gets here only when
                // closeAllReferences is true.
                if (result != 0 && result != 668 && result != 6)
                {
                    return false;
                }

                // Polls until the status query fails. An interval of 0 polls without sleeping. The
                // counter reaches 101 on the 102nd pass, so with a 50 ms interval the first repeat
                // hang-up comes after about 5.1 seconds, and later ones every 101 passes.
                while (this.IsConnectionActive(connectionHandle))
                {
                    if (pollingInterval > 0)
                    {
                        System.Threading.Thread.Sleep(pollingInterval);
                    }

                    if (pollCount > 100)
                    {
                        result = SafeNativeMethods.Instance.HangUp(connectionHandle);
                        if (result == 6)
                        {
                            // A repeat hang-up that returns 6 ends the wait at once, while any
                            // other code resets the counter and polling goes on.
                            return true;
                        }

                        pollCount = 0;
                    }

                    pollCount++;
                }

                System.Threading.Thread.Sleep(1000);
                // After a further one-second wait, the handle is marked invalid so that it is not
                // released again.
                connectionHandle.SetHandleAsInvalid();
                return true;
            }
            catch (TypeLoadException)
            {
            }

            // Reached only when a TypeLoadException was caught.
            return false;
        }

        /// <summary>
        /// Gets Error string.
        /// </summary>
        /// <param name="errorCode">Error code</param>
        /// <returns>return Error string</returns>
        public string GetErrorString(int errorCode)
        {
            string errorString = null;
            // Zero and negative codes give null without any native call.
            if (errorCode > 0)
            {
                try
                {
                    // The 512-character buffer is filled by the native call.
                    StringBuilder error = new StringBuilder(512);
                    // The text is kept only when the native call returns 0; any other result, or a
                    // missing entry point, gives null.
                    if (SafeNativeMethods.Instance.GetErrorString(errorCode, error, error.Capacity) == 0)
                    {
                        errorString = error.ToString();
                    }
                }
                catch (EntryPointNotFoundException)
                {
                }
            }

            return errorString;
        }

        /// <summary>
        /// Gets Whether RAS connection have been established.
        /// </summary>
        /// <param name="handle">Connection Handle</param>
        /// <returns>Returns boolean.</returns>
        public bool IsConnectionActive(VPNConnectionHandle handle)
        {
            bool result = false;
            var structureSize = Marshal.SizeOf(typeof(RASCONNSTATUS));
            IntPtr pStruct = IntPtr.Zero;

            try
            {
                var connectionStatus = new RASCONNSTATUS();
                connectionStatus.size = structureSize;
                pStruct = Marshal.AllocHGlobal(structureSize);
                Marshal.StructureToPtr(connectionStatus, pStruct, true);
                // Active means the status query returned 0; the filled status struct is never read
                // back.
                result = SafeNativeMethods.Instance.GetConnectionStatus(handle, pStruct) == 0;
            }
            finally
            {
                if (pStruct != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pStruct);
                }
            }

            return result;
        }

        /// <summary>
        /// Gets Projected ip address
        /// </summary>
        /// <param name="handle">Connection Handle.</param>
        /// <param name="serverAddress">address1</param>
        /// <param name="address">address2</param>
        /// <returns>Returns whether projected ip are provided.</returns>
        public bool GetProjectedIP(VPNConnectionHandle handle, ref string serverAddress, ref string address)
        {
            bool result = false;
            IntPtr pProjectionInfo = IntPtr.Zero;

            try
            {
                RASPPPIP projectionInfo = new RASPPPIP();
                int structureSize = Marshal.SizeOf(typeof(RASPPPIP));
                projectionInfo.dwSize = structureSize;
                pProjectionInfo = Marshal.AllocHGlobal(structureSize);
                Marshal.StructureToPtr(projectionInfo, pProjectionInfo, true);
                // structureSize is passed by reference, so the native call may update it.
                result = SafeNativeMethods.Instance.GetProjectedInfo(handle, pProjectionInfo, ref structureSize) == 0;
                // On success both addresses are copied into the ref parameters; on failure they
                // keep the values the caller passed in.
                if (result)
                {
                    projectionInfo = Utilities.PtrToStructure<RASPPPIP>(pProjectionInfo);
                    serverAddress = projectionInfo.szServerIpAddress;
                    address = projectionInfo.szIpAddress;
                }
            }
            finally
            {
                if (pProjectionInfo != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pProjectionInfo);
                }
            }

            return result;
        }
    }
}
