/*
 * Immutable record of one in-app purchase item, as returned in lists by Platform.getInAppProducts;
 * every field is a string set once by the constructor.
 */
using Xamarin.Forms;

namespace FXCore
{
	public struct InAppProduct
	{
		public readonly string name;
		public readonly string description;
		public readonly string productId;
		public readonly string localizedPrice;
		public readonly string currencyCode;
		
		public InAppProduct(string name, string description, string productId, string localizedPrice, string currencyCode)
		{
			this.name = name;
			this.description = description;
			this.productId = productId;
			this.localizedPrice = localizedPrice;
			this.currencyCode = currencyCode;
		}
	}
}
