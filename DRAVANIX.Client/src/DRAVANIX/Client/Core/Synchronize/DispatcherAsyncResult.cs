/*
 * Wraps a DispatcherOperation as an IAsyncResult. AsyncWaitHandle is a ManualResetEvent that is
 * set once the operation completes or aborts, so a caller can block on it. IsCompleted reads the
 * operation's status directly.
 */
using System;
using System.Threading;
using System.Windows.Threading;

namespace DRAVANIX.Client.Core.Synchronize
{
    /// <summary>
    /// The IAsyncResult of a call DispatcherSynchronizingObject queued on the dispatcher; its
    /// AsyncState is the DispatcherOperation, which EndInvoke waits on.
    /// </summary>
    public class DispatcherAsyncResult : IAsyncResult
    {
        private readonly DispatcherOperation operation;
        private readonly ManualResetEvent completed = new ManualResetEvent(false);

        public DispatcherAsyncResult(DispatcherOperation operation)
        {
            this.operation = operation;
            operation.Completed += (sender, e) => completed.Set();
            operation.Aborted += (sender, e) => completed.Set();
            // An operation that finished before the handlers were attached raises neither event
            // again, so the event is set here; otherwise a waiter would block forever.
            if (IsCompleted)
            {
                completed.Set();
            }
        }

        public object AsyncState
        {
            get { return operation; }
        }

        public WaitHandle AsyncWaitHandle
        {
            get { return completed; }
        }

        public bool CompletedSynchronously
        {
            get { return false; }
        }

        public bool IsCompleted
        {
            get { return operation.Status == DispatcherOperationStatus.Completed || operation.Status == DispatcherOperationStatus.Aborted; }
        }
    }
}
