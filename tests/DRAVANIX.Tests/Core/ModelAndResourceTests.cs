/*
 * Checks that NASEntryModel's indexer reports the empty-name error string until Name is set, and
 * that GetDescription on an enum value returns its localized caption from Strings.
 */
using DRAVANIX.Client.Constants;
using DRAVANIX.Client.Model;
using DRAVANIX.Client.Shared.Resources;
using DRAVANIX.Core.Common;
using Xunit;

namespace DRAVANIX.Tests.Core
{
    public class ModelAndResourceTests
    {
        [Fact]
        public void EmptyNameFailsValidationUntilItIsFilled()
        {
            var entry = new NASEntryModel();

            Assert.Equal(Strings.Name_Empty, entry["Name"]);
            Assert.False(entry.IsValidationSuccessful());

            entry.Name = "Office";
            // A field that passes reports an empty string, not null.
            Assert.Equal(string.Empty, entry["Name"]);
            Assert.True(entry.IsValidationSuccessful());
        }

        [Fact]
        public void LocalizedEnumCaptionComesFromTheStrings()
        {
            Assert.Equal(Strings.Tier2Tunnel_OtherService, Tier2TunnelType.OtherNAS.GetDescription());
        }
    }
}
