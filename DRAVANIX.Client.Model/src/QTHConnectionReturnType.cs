/*
 * Mutable outcome of one connection operation: an argument, a type code, response text, and
 * success and cancel flags.
 */
using System;

namespace DRAVANIX.Client.Model
{
    public class QTHConnectionReturnType
    {
        /// <summary>
        /// Restores defaults so one instance can be reused; Response becomes empty rather than
        /// null.
        /// </summary>
        public void Reset()
        {
            Arg = 0;
            Type = 0;
            Response = string.Empty;
            IsOperationSuccessful = false;
            IsCancelInitiated = false;
        }
        public int Arg { get; set; }
        public int Type { get; set; }
        public string Response { get; set; }
        public bool IsOperationSuccessful { get; set; }
        public bool IsCancelInitiated { get; set; }
    }
}
