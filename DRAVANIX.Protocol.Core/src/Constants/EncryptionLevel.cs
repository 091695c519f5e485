/*
 * Lists VPN encryption levels with display text in Description attributes; the numeric values 0 to
 * 3 are set explicitly.
 */
using System.ComponentModel;

namespace DRAVANIX.Protocol.Core.Constants
{
    public enum EncryptionLevel
    {
        [Description("None (No MPPE)")]
        None = 0,
        [Description("Medium (AES 40/128 bit)")]
        Medium = 1,
        [Description("High (AES 128 bit)")]
        High = 2,
        [Description("Secure Encryption ")]
        Optional = 3
    }
}
