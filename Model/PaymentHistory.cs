/*
 * Data record for one payment, with a JSON key named on every field except Id, which keeps its own
 * property name.
 */
using System;

namespace WP8_Battery.Model
{
    public class PaymentHistory
    {
        public int Id { get; set; }
        /// <summary>
        /// Email is written and read under the JSON key ProfitSharingCode, so that key's value
        /// lands in this property.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "ProfitSharingCode")]
        public string Email { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "PaymentAccount")]
        public string PaymentAccount { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "PaymentAccountType")]
        public string PaymentAccountType { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "PaymentIssued")]
        public int PaymentIssued { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "PaymentTime")]
        public DateTime PaymentTime { get; set; }
    }
}
