using DRAVANIX.Client.Helpers;
using DRAVANIX.Client.Shared.Resources;

namespace DRAVANIX.Client.Constants
{
    /// <summary>
    /// Indicates the type of About menu item
    /// </summary>
    public enum AboutMenuItemType
    {
        /// <summary>
        /// About DRAVANIX menu item
        /// </summary>
        [LocalizedDescription("About_AboutDRAVANIXText", typeof(Strings))]
        AboutDRAVANIX,

        /// <summary>
        /// Introduction menu item
        /// </summary>
        [LocalizedDescription("About_IntroductionText", typeof(Strings))]
        Introduction,

        /// <summary>
        /// Privacy menu item
        /// </summary>
        [LocalizedDescription("About_PrivacyText", typeof(Strings))]
        Privacy,

        /// <summary>
        /// Tutorial menu item
        /// </summary>
        [LocalizedDescription("About_TutorialText", typeof(Strings))]
        Tutorial,

        /// <summary>
        /// Feedback menu item
        /// </summary>
        [LocalizedDescription("About_FeedbackText", typeof(Strings))]
        Feedback,

        /// <summary>
        /// About menu item
        /// </summary>
        [LocalizedDescription("About_AboutZenratecText", typeof(Strings))]
        About
    }
}
