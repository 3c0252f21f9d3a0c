/*
 * Record of one sale, linking the salesperson's and the customer's profit-sharing codes with the
 * sale time, each under a JSON key of the same name.
 */
using System;

namespace WP8_Battery.Model
{
    public class SalesHistory
    {
        public int Id { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "SalesPersonProfitSharingCode")]
        public string SalesPersonProfitSharingCode { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "CustomerProfitSharingCode")]
        public string CustomerProfitSharingCode { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "SaleTime")]
        public DateTime SaleTime { get; set; }
    }
}
