using System;
using System.ComponentModel;

namespace DRAVANIX.Protocol.Core.Synchronize
{
    /// <summary>
    /// Manager that handle's event synchronization across the application.
    /// </summary>
    public class SynchronizeManager : ISynchronizeManager
    {
        #region Constructors

        /// <summary>
        /// Constructor that accepts a synchronized object.
        /// </summary>
        /// <param name="synchronizingObject">
        /// An object that implements <see cref="ISynchronizeInvoke"/>.
        /// </param>
        public SynchronizeManager(ISynchronizeInvoke synchronizingObject)
        {
            // Must not be null: both InvokeRequired and Invoke dereference it without a check.
            _synchronizingObject = synchronizingObject;
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets a value that indicates whether a synchronized object requires a call to synchronize.
        /// </summary>
        /// <returns>
        /// True if the caller must call <see cref="Invoke"/>;
        /// or false if it is safe to directly call the synchronized object.
        /// </returns>
        public bool InvokeRequired
        {
            get
            {
                // This is read on every access, because the answer depends on which thread is
                // asking.
                return _synchronizingObject.InvokeRequired;
            }
        }
        #endregion

        #region Private Properties

        /// <summary>
        /// Implemented synchronizing object.
        /// </summary>
        private ISynchronizeInvoke _synchronizingObject { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Provides a synchronous way of invoking a delegate on the synchronizing object's thread.
        /// </summary>
        /// <param name="method">A <see cref="Delegate"/> to call.</param>
        /// <param name="args">An array of objects that are the arguments to pass to method.</param>
        /// <returns>
        /// Always returns true.
        /// </returns>
        public object Invoke(Delegate method, object[] args)
        {
            // This blocks until the delegate has run on the owning thread. Whatever the delegate
            // returns is discarded, so callers get true rather than its result.
            _synchronizingObject.Invoke(method, args);

            return true;
        }
        #endregion
    }
}
