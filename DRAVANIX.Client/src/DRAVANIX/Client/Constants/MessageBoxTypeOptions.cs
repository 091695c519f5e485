/*
 * Names the kinds of message box the client can show, each tagged with a LocalizedDescription
 * attribute that pairs it with a resource key in Strings.
 */
using DRAVANIX.Client.Helpers;
using DRAVANIX.Client.Shared.Resources;

namespace DRAVANIX.Client.Constants
{
    public enum MessageBoxTypeOptions
    {
        [LocalizedDescription("MessageBoxType_Confirmation", typeof(Strings))]
        DRAVANIXServiceConfirmation = 0,

        /// <summary>
        /// Most members share the MessageBoxType_Confirmation key, so the localized description
        /// alone cannot tell them apart; compare the enum value itself.
        /// </summary>
        [LocalizedDescription("MessageBoxType_Confirmation", typeof(Strings))]
        GenericConfirmation = 1,



        [LocalizedDescription("MessageBoxType_Information", typeof(Strings))]
        GenericMessage = 2,

        /// <summary>
        /// Numbering continues implicitly from GenericMessage = 2, so this member is 3 and
        /// YesNoConfirmation ends at 11; inserting a member above shifts every later value.
        /// </summary>
        [LocalizedDescription("MessageBoxType_Confirmation", typeof(Strings))]
        InstallConfirmation,
        [LocalizedDescription("MessageBoxType_Confirmation", typeof(Strings))]
        EnableConfirmation,
        [LocalizedDescription("MessageBoxType_Confirmation", typeof(Strings))]
        LoginNormalUserConfirmation,

        [LocalizedDescription("MessageBoxType_Confirmation", typeof(Strings))]
        ConfirmVyprVPNProtocolChange,

        [LocalizedDescription("ErrorVyprVPNTunnelCreation", typeof(Strings))]
        ErrorVyprVPNTunnelCreation,

        [LocalizedDescription("MessageBoxType_DownloadUpdate", typeof(Strings))]
        DownloadUpdate,

        [LocalizedDescription("MessageBoxType_Confirmation", typeof(Strings))]
        QBeltAddConfirmation,

        [LocalizedDescription("MessageBoxType_Confirmation", typeof(Strings))]
        QBeltConnectConfirmation,

        [LocalizedDescription("MessageBoxType_Confirmation", typeof(Strings))]
        YesNoConfirmation
    }
}
