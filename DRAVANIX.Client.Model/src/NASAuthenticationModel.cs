/*
 * Plain holder for an authentication response. Every field is kept as a string, including yes/no
 * flags and counts such as RetryCount and RetryLimit, so none of these values is parsed or checked
 * here.
 */
using System;

namespace DRAVANIX.Client.Model
{
    public class NASAuthenticationModel
    {
        public string AuthenticationPassed { get; set; }
        public string SessionId { get; set; }
        public string IsAdmin { get; set; }
        public string Version { get; set; }
        public string ErrorValue { get; set; }
        public string Username { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string ModelName { get; set; }
        public string DisplayModelName { get; set; }
        public string Need2StepVerification { get; set; }
        public string LostPhone { get; set; }
        public string RetryCount { get; set; }
        public string RetryLimit { get; set; }
        public string SecurityQuestion { get; set; }
        public string qToken { get; set; }
    }
}
