/*
 * Shapes the cloud account info reply: a message, an int code and a Result holding the user's
 * profile fields.
 */
using System;

namespace DRAVANIX.Client.Services.Entities
{
    public class Result
    {
        public string first_name { get; set; }
        public string last_name { get; set; }
        public string display_name { get; set; }
        public string language { get; set; }
        public bool subscribed { get; set; }
        public int gender { get; set; }
        /// <summary>
        /// The three DateTime members are non-nullable, so Newtonsoft throws on a JSON null for
        /// them, and an absent key leaves DateTime.MinValue.
        /// </summary>
        public DateTime created_at { get; set; }
        public DateTime updated_at { get; set; }
        public bool portal_notify { get; set; }
        public string email { get; set; }
        public string birthday { get; set; }
        public string user_id { get; set; }
        public DateTime notification_read_time { get; set; }
    }

    public class ZENRATECCloudAccountInfoResponseEntity
    {
        public string message { get; set; }
        public int code { get; set; }
        public Result result { get; set; }
    }
}
