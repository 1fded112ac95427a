// Stand-in for Plugin.InAppBilling (not served): a store that connects and answers unpaid. It holds
// no purchases and a purchase attempt returns none; only a test's own RecordPurchase call adds one,
// kept in the device's documents folder as the store keeps a device account's purchases.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    public enum ItemType
    {
        InAppPurchase
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
    }

    public static class CrossInAppBilling
    {
        public static InAppBillingImplementation Current { get; } = new InAppBillingImplementation();
    }

    public class InAppBillingImplementation
    {
        static string FilePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments, Environment.SpecialFolderOption.Create), "store-purchases.txt");

        /// <summary>
        /// For tests only: records a purchase that the store then reports as held.
        /// </summary>
        public void RecordPurchase(string productId)
        {
            File.AppendAllLines(FilePath, new[] { productId });
        }

        public Task<bool> ConnectAsync(bool enablePendingPurchases) => Task.FromResult(true);

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType) =>
            Task.FromResult<IEnumerable<InAppBillingPurchase>>((File.Exists(FilePath) ? File.ReadAllLines(FilePath) : new string[0])
                .Select(id => new InAppBillingPurchase { ProductId = id }).ToList());

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType) =>
            Task.FromResult<InAppBillingPurchase>(null);

        public Task<bool> FinalizePurchaseAsync(string[] transactionIdentifiers) => Task.FromResult(true);
    }
}
