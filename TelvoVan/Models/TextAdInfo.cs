/*
 * Carries one text ad as plain settable properties with no logic: an id, four text lines,
 * marketplace app id, url and image url, phone number, hash, type, time values and a logo flag.
 */
using System;

namespace TelvoVan.Models
{
    public class TextAdInfo
    {
        public int TextAdId { get; set; }
        public string Line1 { get; set; }
        public string Line2 { get; set; }
        public string Line3 { get; set; }
        public string Line4 { get; set; }
        public string MarketplaceAppId { get; set; }
        public string Url { get; set; }
        public DateTime UpdatedOn { get; set; }
        public string ImageURL { get; set; }
        public string PhoneNumber { get; set; }
        public string Hash { get; set; }
        public string AdType { get; set; }
        public long Time { get; set; }
        public bool ShowLogo { get; set; }
    }
}
