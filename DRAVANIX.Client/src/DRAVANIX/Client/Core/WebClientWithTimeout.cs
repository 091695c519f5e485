using System;
using System.Net;

namespace DRAVANIX.Client.Core
{
    /// <summary>
    /// Web client whose requests time out after 3 seconds
    /// </summary>
    public class WebClientWithTimeout : WebClient
    {
        protected override WebRequest GetWebRequest(Uri address)
        {
            WebRequest wr = base.GetWebRequest(address);
            // The value is in milliseconds, so requests time out after 3 seconds.
            wr.Timeout = 3000;
            return wr; 
        }
    }
}
