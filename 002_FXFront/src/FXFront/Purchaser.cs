/*
 * Offers the premium pack from a confirmation dialog and records a purchase in the user storage
 * flag `oneTimePackPurchased`. It looks up the pack through Platform by the product's paid-service
 * id. If the pack is already purchased, the flag is restored without buying again; otherwise a
 * purchase is started.
 */
using System.Collections.Generic;
using Xamarin.Forms;
using FXCore;
using CSExtension;

namespace FXFront
{
  class Purchaser
  {
    static public async void promptPurchase(Page currentPage, string message)
    {
      bool yes = await currentPage.DisplayAlert(Product.data.info.titleForDialog, message, "Premium", "Later");
      if (yes)
      {
        List<InAppProduct> products = await Platform.getInAppProducts(Product.data.info.paidServiceProductIdString);
        // Only the first product returned is used. An empty or null list only trips a debug
        // assertion, so the user sees nothing.
        if (products != null && !products.IsEmpty())
        {
          InAppProduct product = products.Head()!;
          var (isAvailable, isPurchased) = await Platform.checkPurchase(product.productId);
          if (isAvailable && isPurchased)
          {
            UserAccount.accountManager.userStorage.oneTimePackPurchased = true;
            currentPage.DisplayAlert(Product.data.info.titleForDialog, "Recovered the preminum pack.", "OK");
          }
          else
          {
            PurchaseResult result  = await Platform.purchaseInAppProduct(product.productId);
            // Any result other than Purchased leaves the flag unchanged and shows no message.
            if (result == PurchaseResult.Purchased)
            {
              UserAccount.accountManager.userStorage.oneTimePackPurchased = true;
              currentPage.DisplayAlert(Product.data.info.titleForDialog, "Thank you for purchase. Enjoy the App.", "OK");
            }
          }
        }
        else
        {
          Assert.DebugFalse();
        }
      }
    }
  }
}
