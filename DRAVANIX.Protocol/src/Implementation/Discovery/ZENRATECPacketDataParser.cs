/*
 * Turns one discovery reply into a NASEntryModel. ParsePacket checks the length and the 'S', 'e'
 * signature, takes the MAC from the first six bytes, and reads the 16-byte header. It rejects
 * replies whose command id differs from the acquire-server request. It then walks the
 * tag-length-value records after the header, unwrapping extension records and keeping the first
 * value of each listed tag id. Those values fill the name, model and port fields, overriding
 * built-in defaults.
 */
using DRAVANIX.Client.Model;
using DRAVANIX.Core.Common;
using DRAVANIX.Protocol.Core.Common;
using DRAVANIX.Protocol.Core.Constants;
using DRAVANIX.Protocol.Contracts.Discovery;
using DRAVANIX.Protocol.Discovery;
using System;
using System.Text;
using System.IO;
using System.Collections.Generic;

namespace DRAVANIX.Protocol.Implementation.Discovery
{
    public class ZENRATECPacketDataParser : IQNAPPacketDataParser
    {
        #region Fields

        /// <summary>
        /// The header is 8 preamble bytes plus four 2-byte fields (8 + 4 × 2 = 16). Shorter packets
        /// are rejected, and tag records start at this offset.
        /// </summary>
        private const int preambleLength = 16;

        private ushort sequenceNumber;
        private ushort commandID;
        private ushort result;
        private ushort pad;
        /// <summary>
        /// Only its length of 8 is used, as the offset where the header fields start.
        /// </summary>
        private byte[] preamble = new byte[8];

        /// <summary>
        /// Top-level tag ids are read from a single byte, so ids above 0xFF in this list can only
        /// be matched through extension records, which carry 4-byte ids.
        /// </summary>
        private List<int> TagIds = new List<int>() { 0x01, 0x29, 0x49, 0x50, 0x108, 0x107, 0x106, 0x35 };

        #endregion Fields

        #region Public Methods

        /// <summary>
        /// Returns null for null or short input, a missing signature, or a different command id.
        /// Otherwise it returns a filled entry.
        /// </summary>
        public NASEntryModel ParsePacket(byte[] receivedPacket)
        {
            NASEntryModel nasEntry = null;
            string macAddress = string.Empty;
            Dictionary<int, byte[]> packetTagsMapping = new Dictionary<int, byte[]>();

            if (receivedPacket == null || receivedPacket.Length < preambleLength)
            {
                return null;
            }

            if (Convert.ToChar(receivedPacket[6]) == 'S'&& Convert.ToChar(receivedPacket[7]) == 'e')
            {
                // The MAC is taken from bytes 0 to 5, which lie before the signature and header
                // fields.
                macAddress = ParseAsMacAddress(receivedPacket);

                SetPreambleData(receivedPacket);
                if (this.commandID != UDPConstants.FINDER_CMD_ACQUIRE_SERVER)
                {
                    return null;
                }

                packetTagsMapping = GetTagData(receivedPacket);
                nasEntry = GetDiscoveredDeviceDetail(packetTagsMapping);
                // GetDiscoveredDeviceDetail always returns a new entry, so the entry is set even
                // when no tags were found.
                nasEntry.MACAddress = macAddress;
                // Either model name is null when its tag was absent; both are passed as they are
                // to NASIconHelper.
                nasEntry.IconPath = String.Format(@"../../Resources/Images/NASIconImages/{0}", NASIconHelper.GetImagePath(nasEntry.ModelName, nasEntry.DisplayModelName));
            }

            return nasEntry;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Reads four ushorts at offsets 8, 10, 12 and 14; BitConverter uses the machine's byte
        /// order, which is little-endian on x86 and x64.
        /// </summary>
        private void SetPreambleData(byte[] receivedPacket)
        {
            int startIndex = this.preamble.Length;

            this.sequenceNumber = BitConverter.ToUInt16(receivedPacket, startIndex);
            startIndex += 2;

            this.commandID = BitConverter.ToUInt16(receivedPacket, startIndex);
            startIndex += 2;

            this.result = BitConverter.ToUInt16(receivedPacket, startIndex);
            startIndex += 2;

            this.pad = BitConverter.ToUInt16(receivedPacket, startIndex);
        }

        /// <summary>
        /// Each record is a 1-byte id, a 1-byte length (0 to 255), then that many data bytes.
        /// Example: at index 16, bytes 0x01 0x03 a b c give tag 0x01 with data abc, and the next
        /// record starts at 16 + 3 + 2 = 21.
        /// </summary>
        private Dictionary<int, byte[]> GetTagData(byte[] receivedPacket)
        {
            Dictionary<int, byte[]> packetTags = new Dictionary<int, byte[]>();
            int receivedIndex = preambleLength;

            using (MemoryStream receivedStream = new MemoryStream(receivedPacket))
            {
                // Both the id and length bytes must fit before a record is read.
                while (receivedIndex + 1 < receivedPacket.Length)
                {
                    receivedStream.Seek(receivedIndex + 2, SeekOrigin.Begin);
                    int tagID = receivedPacket[receivedIndex], tagLength = receivedPacket[receivedIndex + 1];

                    // A record whose length runs past the end stops parsing; tags read so far are
                    // kept.
                    if (tagLength > receivedPacket.Length - receivedIndex - 2)
                    {
                        break;
                    }

                    byte[] tagData = new byte[tagLength]; // tag data bytes
                    receivedStream.Read(tagData, 0, tagLength);

                    if (TagIds.Contains(tagID))
                    {
                        // When an id repeats, the first value wins.
                        if (!packetTags.ContainsKey(tagID))
                        {
                            packetTags.Add(tagID, tagData);
                        }
                    }
                    else if (tagID == UDPConstants.TAG_EXTENSION)
                    {
                        GetTagExtensionData(tagData, packetTags);
                    }

                    receivedIndex = receivedIndex + tagLength + 2;
                }
            }

            return packetTags;
        }

        /// <summary>
        /// An extension value holds a 4-byte little-endian id, a 1-byte length, then the value;
        /// only this one inner record is read, and any trailing bytes are ignored. Example: 08 01
        /// 00 00 02 x y gives id 0x108 with value x y.
        /// </summary>
        private void GetTagExtensionData(byte[] tagData, Dictionary<int, byte[]> packetTagsMapping)
        {
            if (tagData == null || tagData.Length < 5)
            {
                return;
            }

            using (MemoryStream memStream = new MemoryStream(tagData))
            {
                byte[] mainTagID = new byte[4];
                memStream.Read(mainTagID, 0, 4);

                int mainTag = BitConverter.ToInt32(mainTagID, 0);

                memStream.Seek(4 + 1, SeekOrigin.Begin); //4 for main tag id
                int tagLength = tagData[4];
                if (tagLength > tagData.Length - 5)
                {
                    return;
                }

                byte[] tagValue = new byte[tagLength];

                memStream.Read(tagValue, 0, tagLength);

                if (TagIds.Contains(mainTag) && !packetTagsMapping.ContainsKey(mainTag))
                {
                    packetTagsMapping.Add(mainTag, tagValue);
                }
            }
        }

        /// <summary>
        /// Ports default to 8080 and 443 unless the reply carries port tags, and each tag sets the
        /// LAN and Internet port to the same value.
        /// </summary>
        private NASEntryModel GetDiscoveredDeviceDetail(Dictionary<int, byte[]> packetTagsMapping)
        {
            var nasEntry = new NASEntryModel();
            nasEntry.NASEntryProperties.LANPort = 8080;
            nasEntry.NASEntryProperties.InternetPort = 8080;
            nasEntry.NASEntryProperties.LANSecurePort = 443;
            nasEntry.NASEntryProperties.InternetSecurePort = 443;
            nasEntry.NASEntryProperties.StaySignedIn = true;
            nasEntry.NASEntryProperties.DetectPortAutomatically = true;
            if (packetTagsMapping.ContainsKey((int)PacketTags.DEVICENAME))     //device name
            {
                nasEntry.Name = ParseAsString(packetTagsMapping[(int)PacketTags.DEVICENAME]);
            }

            if (packetTagsMapping.ContainsKey((int)PacketTags.MODELNAME))      //device model
            {
                nasEntry.ModelName = ParseAsString(packetTagsMapping[(int)PacketTags.MODELNAME]);
            }

            if (packetTagsMapping.ContainsKey((int)PacketTags.DISPLAYMODELNAME))      //device displayed model
            {
                nasEntry.DisplayModelName = ParseAsString(packetTagsMapping[(int)PacketTags.DISPLAYMODELNAME]);
            }

            if (packetTagsMapping.ContainsKey((int)PacketTags.HTTPSERVERPORTNUM))     //http port
            {
                nasEntry.NASEntryProperties.LANPort = ParseAsInt(packetTagsMapping[(int)PacketTags.HTTPSERVERPORTNUM]);
                nasEntry.NASEntryProperties.InternetPort = ParseAsInt(packetTagsMapping[(int)PacketTags.HTTPSERVERPORTNUM]);
            }

            if (packetTagsMapping.ContainsKey((int)PacketTags.HTTPSERVERSECUREPORTNUM))       //https port
            {
                nasEntry.NASEntryProperties.LANSecurePort = ParseAsInt(packetTagsMapping[(int)PacketTags.HTTPSERVERSECUREPORTNUM]);
                nasEntry.NASEntryProperties.InternetSecurePort = ParseAsInt(packetTagsMapping[(int)PacketTags.HTTPSERVERSECUREPORTNUM]);
            }

            return nasEntry;
        }

        /// <summary>
        /// An empty or all-zero value yields an empty string. Otherwise the bytes are decoded as
        /// UTF-8, trimmed, and stripped of NULs. Because Trim runs first and does not remove '\0',
        /// "NAS \0\0" becomes "NAS " with its trailing space kept.
        /// </summary>
        private string ParseAsString(byte[] value)
        {
            bool IsParseString = false;
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] != 0x00)
                {
                    IsParseString = true;
                }
            }

            if (!IsParseString)
            {
                return string.Empty;
            }

            return Encoding.UTF8.GetString(value, 0, value.Length).Trim().Replace("\0", string.Empty);
        }

        /// <summary>
        /// Values shorter than 4 bytes are zero-padded on the high side before little-endian
        /// conversion. For example, 90 1F becomes 0x1F90 = 8080, and an empty array gives 0. Longer
        /// values use only their first 4 bytes.
        /// </summary>
        private int ParseAsInt(byte[] value)
        {
            if (value.Length < sizeof(int))
            {
                byte[] buffer = new byte[sizeof(int)];
                Array.Copy(value, buffer, value.Length);
                return BitConverter.ToInt32(buffer, 0);
            }

            return BitConverter.ToInt32(value, 0);
        }

        private bool ParseAsBool(byte[] value)
        {
            // Only an integer value of exactly 1 counts as true.
            return ParseAsInt(value).Equals(1);
        }

        /// <summary>
        /// Accepts only 8-byte values and returns an empty string otherwise. The first byte is
        /// split into nibbles, so 0x43 starts the result with "4.3".
        /// </summary>
        private string ParseFirmwareVersion(byte[] value)
        {
            string firmwareVersion = string.Empty;

            if (value.Length == 8)
            {
                firmwareVersion = string.Format("{0:d}.{1:d}.{2:d}", value[0] >> 4, value[0] & 0x0F, (char)value[2]);
            }

            return firmwareVersion;
        }

        /// <summary>
        /// Formats bytes 0 to 5 as uppercase hex pairs joined by colons, so 0A 1B 2C 3D 4E 5F gives
        /// "0A:1B:2C:3D:4E:5F". A fixed culture keeps the formatting independent of the user's
        /// locale.
        /// </summary>
        private string ParseAsMacAddress(byte[] value)
        {
            StringBuilder macAddress = new StringBuilder();

            for (int i = 0; i < 6; i++)
            {
                macAddress.Append(value[i].ToString("X2", System.Globalization.CultureInfo.GetCultureInfo("en-US")));

                if (i < 5)
                {
                    macAddress.Append(":");
                }
            }

            return macAddress.ToString();
        }

        #endregion Private Methods
    }
}
