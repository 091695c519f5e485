/*
 * Adapts a WPF Dispatcher to ISynchronizeInvoke, so that components built on that interface run
 * their callbacks on the dispatcher's thread. Invoke runs synchronously through the dispatcher.
 * BeginInvoke wraps the returned DispatcherOperation in a DispatcherAsyncResult. EndInvoke looks
 * for that operation in AsyncState, waits for it, and returns its result.
 */
using System;
using System.Windows.Threading;

namespace DRAVANIX.Client.Core.Synchronize
{
    using System.ComponentModel;

    public class DispatcherSynchronizingObject : ISynchronizeInvoke
    {
        private Dispatcher dispatcher;

        public DispatcherSynchronizingObject(Dispatcher dispatcher)
        {
            if (dispatcher == null)
            {
                throw new ArgumentNullException("dispatcher");
            }
            this.dispatcher = dispatcher;
        }

        /// <summary>
        /// Always true, so callers always marshal through the dispatcher, even when they are
        /// already on its thread.
        /// </summary>
        public bool InvokeRequired
        {
            get
            {
                // No need to check 
                return true;
            }
        }

        public IAsyncResult BeginInvoke(Delegate method, object[] args)
        {
            return new DispatcherAsyncResult(this.dispatcher.BeginInvoke(method, args));
        }

        public object EndInvoke(IAsyncResult result)
        {
            DispatcherAsyncResult dispatcherAsyncResult = result as DispatcherAsyncResult;
            if (dispatcherAsyncResult != null)
            {
                DispatcherOperation dispatcherOperation = dispatcherAsyncResult.AsyncState as DispatcherOperation;
                if (dispatcherOperation != null)
                {
                    // Blocks until the queued delegate has run, so Result holds its return value.
                    dispatcherOperation.Wait();
                    return dispatcherOperation.Result;
                }
            }

            // Reached when the result did not come from BeginInvoke here, or when it carries no
            // DispatcherOperation.
            return null;
        }

        public object Invoke(Delegate method, object[] args)
        {
            return this.dispatcher.Invoke(method, args);
        }
    }
}
