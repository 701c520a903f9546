/*
 * Supplies the Android answers to the platform's abstract members. These are fixed names for the
 * application namespace and the preference store, text measuring through Fonts, and new Timer and
 * ServerAccessor objects. In-app purchases are passed to BillingService, and its results are
 * turned into the platform's own types. MainActivity builds it with the activity and hands it to
 * FXCore.Platform.initialize.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Billing;

namespace FXFront.Droid
{
	using FXCore;

	/** The platform of the Android app. */
	public class DroidPlatform : AndroidPlatform
	{
		public DroidPlatform(Android.App.Activity activity) : base(activity)
		{
		}

		public override string applicationNamespace { get { return "FXFront.Droid"; } }

		public override string sharedPrefName { get { return "FXFrontKeychain"; } }

		public override (double width, double height) measureString(string str, Font.TypeFace typeFace, Font.TypeStyle typeStyle, int fsize)
		{
			return Fonts.measureString(str, typeFace, typeStyle, fsize);
		}

		public override Timer timer(TTimerHandler handler, int msec)
		{
			return new FXFront.Timer(handler, msec);
		}

		public override Server.Accessor createAccessor(AccessorMonitor monitor)
		{
			return new ServerAccessor(monitor);
		}

		public override async Task<List<InAppProduct>> getInAppProducts(string productId)
		{
			var products = await BillingService.queryProducts(productId);
			// ConvertAll keeps the order and count, copying five fields of each billing product
			// into an InAppProduct; when no products come back, the result is an empty list.
			return products.ConvertAll(p => new InAppProduct(p.name, p.description, p.productId, p.localizedPrice, p.currencyCode));
		}

		public override async Task<PurchaseResult> purchaseInAppProduct(string productId)
		{
			switch (await BillingService.purchase(productId))
			{
				case BillingResult.Purchased: return PurchaseResult.Purchased;
				case BillingResult.Canceled: return PurchaseResult.Canceled;
				// Every BillingResult other than Purchased or Canceled is reported as Failed.
				default: return PurchaseResult.Failed;
			}
		}

		public override Task<(bool, bool)> checkPurchase(string productId)
		{
			return BillingService.queryPurchase(productId);
		}
	}
}
