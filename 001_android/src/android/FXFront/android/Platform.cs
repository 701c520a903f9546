/*
 * Declares, all as abstract, the members an app head supplies for IPlatform: names, platform
 * flags, the system, storage and resource services, text measuring, timers, server access, in-app
 * purchases and dialogs. The class holds no state of its own, so each subclass answers every
 * member for its own platform.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FXFront.Platform
{
	using FXCore;

	/** The platform base: what every head implements of IPlatform. */
	public abstract class Platform : IPlatform
	{
		public abstract string applicationNamespace { get; }
		public abstract string sharedPrefName { get; }
		/// <summary>
		/// isIOS and isAndroid are separate members, so a subclass has to give a value for each of
		/// them.
		/// </summary>
		public abstract bool isIOS { get; }
		public abstract bool isAndroid { get; }
		public abstract ISystem system { get; }
		public abstract IStorage storage { get; }
		public abstract IPersistentStorage persistentStorage { get; }
		public abstract IResources resources { get; }
		public abstract FormFactor formFactor { get; }

		public abstract (double width, double height) measureString(string str, Font.TypeFace typeFace, Font.TypeStyle typeStyle, int fsize);
		public abstract Timer timer(TTimerHandler handler, int msec);
		public abstract Server.Accessor createAccessor(AccessorMonitor monitor);

		public abstract Task<List<InAppProduct>> getInAppProducts(string productId);
		public abstract Task<PurchaseResult> purchaseInAppProduct(string productId);
		public abstract Task<(bool, bool)> checkPurchase(string productId);

		public abstract void showDialog(string title, string message);
	}
}
