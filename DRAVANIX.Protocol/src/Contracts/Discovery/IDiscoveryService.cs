/*
 * Declares discovery operations: send a broadcast, register a callback for replies through a
 * receive loop, and restart discovery.
 */
using System;
using DRAVANIX.Protocol.Core.Common;
using System.Timers;

namespace DRAVANIX.Protocol.Contracts.Discovery
{
    public interface IDiscoveryService
    {
        void BroadcastMessage();

        void ReceiveMulticastMessage(EventHandler<DRAVANIX.Core.EventArgs.DiscoverCompletedEventArgs> discoverCompletedCallback);

        void RefreshDiscoverProcess();
    }
}
