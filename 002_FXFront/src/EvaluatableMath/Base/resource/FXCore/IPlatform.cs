/*
 * Platform abstraction that shared code calls into. It covers system, storage, resources and form
 * factor, string measurement, timers, server accessors, in-app purchases and dialogs. Product
 * queries, purchases and purchase checks are asynchronous Tasks, and PurchaseResult lists the
 * purchase outcomes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FXCore
{
    public enum PurchaseResult
    {
        Purchased, Restored, Pending, Canceled, Failed, Unknown
    }

    public interface TTimerHandler
    {
        void onTimer(Timer timer);
    }

    public interface IPlatform
    {
        string applicationNamespace { get; }
        bool isIOS { get; }
        bool isAndroid { get; }
        ISystem system { get; }
        IStorage storage { get; }
        IPersistentStorage persistentStorage { get; }
        IResources resources { get; }
        FormFactor formFactor { get; }

        (double width, double height) measureString(string str, Font.TypeFace typeFace, Font.TypeStyle typeStyle, int fsize);

        Timer timer(TTimerHandler handler, int msec);

        Server.Accessor createAccessor(AccessorMonitor monitor);

        Task<List<InAppProduct>> getInAppProducts(string productId);
        Task<PurchaseResult> purchaseInAppProduct(string productId);
        /// <summary>
        /// The result is a pair of unnamed bools, so callers must read it by position.
        /// </summary>
        Task<(bool, bool)> checkPurchase(string productId);

        void showDialog(string title, string message);
    }
}
