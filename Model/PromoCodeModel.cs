/*
 * Record of a promo code: whether it was used, when, by which UDID and under which culture, each
 * field mapped to a JSON key.
 */
using System;

namespace WP8_Battery.Model
{
    public class PromoCodeModel
    {
        public int Id { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "PromoCode")]
        public string PromoCode { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "IsUsed")]
        public bool IsUsed { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "UsedTime")]
        public DateTime UsedTime { get; set; }
        [Newtonsoft.Json.JsonProperty(PropertyName = "UDID")]
        public string UDID { get; set; }
        /// <summary>
        /// CurrentCulture is a plain string here, unlike the UICultureType used for a member's
        /// culture.
        /// </summary>
        [Newtonsoft.Json.JsonProperty(PropertyName = "CurrentCulture")]
        public string CurrentCulture { get; set; }
    }
}
