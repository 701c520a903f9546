// Stand-in for the app store's billing service (billing is not rebuilt here). It knows the store's
// catalog, answers that a product is available and not purchased, and a purchase never goes through.
// Only a test's own call to markPurchased may record a purchase.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Billing
{
	public class BillingProduct
	{
		public string productId, name, description, localizedPrice, currencyCode;
	}

	public enum BillingResult { Purchased, Canceled, Failed }

	public static class BillingService
	{
		/** The products the store lists for this app. */
		static readonly List<BillingProduct> catalog = new List<BillingProduct>
		{
			new BillingProduct { productId = "fxfront.premium_pack", name = "Premium pack", description = "All problems and unlimited solving", localizedPrice = "$4.99", currencyCode = "USD" }
		};

		static readonly HashSet<string> purchased = new HashSet<string>();

		public static Task<List<BillingProduct>> queryProducts(string productId)
		{
			return Task.FromResult(catalog.FindAll(p => p.productId == productId));
		}

		/** (available, purchased) for a product of the catalog. */
		public static Task<(bool, bool)> queryPurchase(string productId)
		{
			bool available = catalog.Exists(p => p.productId == productId);
			return Task.FromResult((available, available && purchased.Contains(productId)));
		}

		/** No payment can be made here: every purchase fails. */
		public static Task<BillingResult> purchase(string productId)
		{
			return Task.FromResult(BillingResult.Failed);
		}

		/** For a test only: records the product as bought. */
		public static void markPurchased(string productId) { purchased.Add(productId); }

		/** For a test only: forgets every purchase. */
		public static void reset() { purchased.Clear(); }
	}
}
