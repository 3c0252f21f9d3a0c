/*
 * Record of a profit-sharing member, with its earnings, payment account and details, and the
 * member's UI culture. The JSON keys named on the attributes tie each property to the stored data.
 */
using System;
using HelperLibrary;
using Microsoft.WindowsAzure.MobileServices;

namespace WP8_Battery.Model
{
    /// <summary>
    /// 分润会员
    /// </summary>
    public class ProfitSharingMember
    {
        /// <summary>
        /// Id has no JsonProperty attribute, so it is serialized under its own property name.
        /// </summary>
        public int Id { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "ProfitSharingCode")]
        public string ProfitSharingCode { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "UDID")]
        public string UDID { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "PaymentAccount")]
        public string PaymentAccount { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "PaymentAccountType")]
        public string PaymentAccountType { get; set; }
        /// <summary>
        /// PaymentIssued and Earnings are int values, so any amounts they carry have no fractional
        /// part.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName="PaymentIssued")]
        public int PaymentIssued { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "Earnings")]
        public int Earnings { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "LastUpdate")]
        public DateTime LastUpdate { get; set; }
        /// <summary>
        /// 分润会员所处的系统语言
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "Culture")]
        public UICultureType Culture { get; set; }
    }
}
