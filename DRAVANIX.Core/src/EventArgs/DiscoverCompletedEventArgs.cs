/*
 * Completion data for a discovery session, adding one discovered device and a final-result flag to
 * the base error, cancellation and user state.
 */
using DRAVANIX.Client.Model;
using System;
using System.ComponentModel;

namespace DRAVANIX.Core.EventArgs
{
    /// <summary>
    /// Contains additional information about the discovery session.
    /// </summary>
    public class DiscoverCompletedEventArgs : AsyncCompletedEventArgs
    {
        public DiscoverCompletedEventArgs(NASEntryModel discoveredDevice, bool isFinalResult, Exception error, bool cancelled, object userState)
            : base(error, cancelled, userState)
        {
            DiscoveredDevice = discoveredDevice;
            IsFinalResult = isFinalResult;
        }

        /// <summary>
        /// Both properties are set only by the constructor, so handlers cannot change them.
        /// </summary>
        public NASEntryModel DiscoveredDevice
        {
            get;
            private set;
        }

        public bool IsFinalResult
        {
            get;
            private set;
        }
    }
}
