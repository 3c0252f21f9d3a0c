// Stand-in of the phone's store (Windows.ApplicationModel.Store): it lists the products the host gives
// (Emulator "store PRODUCT PRICE") and answers every purchase as unpaid, leaving each licence inactive.
// Only a test's own call (PhoneHost.Phone.ActivateLicenseForTest) makes a licence active.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Windows.ApplicationModel.Store
{
    public sealed class ProductListing
    {
        public string ProductId { get; internal set; }
        public string Name { get; internal set; }
        public string FormattedPrice { get; internal set; }
    }

    public sealed class ListingInformation
    {
        public IReadOnlyDictionary<string, ProductListing> ProductListings { get; internal set; }
    }

    public sealed class ProductLicense
    {
        public string ProductId { get; internal set; }
        public bool IsActive { get; internal set; }
    }

    public sealed class LicenseInformation
    {
        public IReadOnlyDictionary<string, ProductLicense> ProductLicenses
        {
            get { return CurrentApp.Products.Keys.Concat(CurrentApp.Active).Distinct().ToDictionary(id => id, id => new ProductLicense { ProductId = id, IsActive = CurrentApp.Active.Contains(id) }); }
        }
    }

    public static class CurrentApp
    {
        internal static readonly Dictionary<string, string> Products = new Dictionary<string, string>();
        internal static readonly HashSet<string> Active = new HashSet<string>();

        public static LicenseInformation LicenseInformation
        {
            get { return new LicenseInformation(); }
        }

        public static Task<ListingInformation> LoadListingInformationAsync()
        {
            return PhoneHost.Phone.Dispatcher.Run(() => Listing(Products.Keys));
        }

        public static Task<ListingInformation> LoadListingInformationByProductIdsAsync(IEnumerable<string> productIds)
        {
            return PhoneHost.Phone.Dispatcher.Run(() => Listing(productIds.Where(Products.ContainsKey)));
        }

        /// <summary>The purchase is asked for and left unpaid: no licence becomes active.</summary>
        public static Task<string> RequestProductPurchaseAsync(string productId, bool includeReceipt)
        {
            PhoneHost.Phone.Report("store", "purchase of " + productId + " asked; it stays unpaid");
            return Task.FromResult("");
        }

        private static ListingInformation Listing(IEnumerable<string> ids)
        {
            // Each listing's Name is the product id and its FormattedPrice is the host's price
            // string as given, unlike the phone's store, which gives the name and the local price
            // set in the product's listing.
            return new ListingInformation
            {
                ProductListings = ids.ToDictionary(id => id, id => new ProductListing { ProductId = id, Name = id, FormattedPrice = Products[id] })
            };
        }
    }
}
