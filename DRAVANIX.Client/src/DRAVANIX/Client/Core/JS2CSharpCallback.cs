/*
 * Holds a flag that sendStatus sets and ResetState clears back to false.
 */
using System;

namespace DRAVANIX.Client.Core
{
    public class JS2CSharpCallback
    {
        public Boolean CanExecuteScript = false;
        public void sendStatus(Boolean status)
        {
            CanExecuteScript = status;
        }

        public void ResetState()
        {
            CanExecuteScript = false;
        }
    }
}
