/*
 * Carries a single boolean outcome, such as for ConfirmVPNDisconnectEvent subscribers.
 */
using System.Windows;

namespace DRAVANIX.Client.EventAggregator
{
    public class EventResult
    {
        public bool OperationResult
        {
            get;
            set;
        }
    }
}
