/*
 * Buys or restores the single non-consumable PRO in-app product and records the result in
 * Settings.IsPRO. BuyPRO connects to the billing service and looks for an existing purchase of the
 * product. If one is found it is restored without a new charge; otherwise a new purchase is
 * started and then finalized. Every outcome, including an exception, comes back as a (success,
 * message) tuple rather than as a throw.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.InAppBilling;

namespace Money.Core.Services
{
    public class DebtFreeStoreManager : IDebtFreeStoreManager
    {
        /// <summary>
        /// Product ID matched against both the stored purchases and the new purchase result.
        /// </summary>
        private static readonly string PRO_SKU = "pro";

        public async Task<Tuple<bool, string>> BuyPRO()
        {
            try
            {
                if (!await CrossInAppBilling.Current.ConnectAsync(true))
                {
                    return new Tuple<bool, string>(false, "Can not connect to Google Play");
                }
                // check purchases
                var purchases = await CrossInAppBilling.Current.GetPurchasesAsync(ItemType.InAppPurchase);
                // A null purchase list skips the restore step and goes straight to buying.
                if (purchases != null)
                {
                    // check for this non-consumable product
                    var resultPurchase = new List<InAppBillingPurchase>(purchases).Find(p => PRO_SKU.Equals(p.ProductId));
                    if (resultPurchase != null)
                    {
                        // we are done
                        Settings.Settings.IsPRO = true;
                        return new Tuple<bool, string>(true, "Purchase is restored!");
                    }
                } // restoring purchases finished
                  // attempt purchase
                var purchase = await CrossInAppBilling.Current.PurchaseAsync(PRO_SKU, ItemType.InAppPurchase);
                // A null result or a result for a different product ID counts as failure and gives
                // the 'Can not find SKU' message.
                if (purchase != null && PRO_SKU.Equals(purchase.ProductId))
                {
                    // We did it!
                    await CrossInAppBilling.Current.FinalizePurchaseAsync(new[] { purchase.PurchaseToken });
                    Settings.Settings.IsPRO = true;
                    return new Tuple<bool, string>(true, "");
                }
                return new Tuple<bool, string>(false, "Can not find SKU");
            }
            catch (Exception e)
            {
                // Any exception from connecting, querying or purchasing becomes a failure tuple
                // carrying the exception's message.
                return new Tuple<bool, string>(false, e.Message);
            }
        }
    }
}
