/*
 * Static facade that forwards each query and action to one IPlatform implementation supplied at
 * startup. initialize stores that implementation and creates the shared Device, so it must run
 * before any other member is used; the other members read the stored implementation on each call.
 * Screen orientation and status bar calls go through its system object, and the rest go to the
 * implementation directly.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace FXCore
{
	public static class Platform
	{
		/// <summary>
		/// Null until initialize runs, so members that dereference it throw NullReferenceException
		/// before then.
		/// </summary>
		static IPlatform __platform;
		public static Device device {get; private set;}

		/// <summary>
		/// Calling this again replaces the implementation and creates a new Device.
		/// </summary>
		public static void initialize(IPlatform platform)
		{
			Platform.__platform = platform;
			Platform.device = new Device();
		}
		
		public static bool isIOS {
			get {
				return __platform.isIOS;
			}
		}
		
		public static bool isAndroid {
			get {
				return __platform.isAndroid;
			}
		}
		
		public static ISystem system {
			get {
				return __platform.system;
			}
		}

		public static IStorage storage {
		   get {
			   return __platform.storage;
		   }
		}

		public static IPersistentStorage persistentStorage {
			get {
				return __platform.persistentStorage;
			}
		}

		public static IResources resources {
			get {
				return __platform.resources;
			}
		}
		
		public static FormFactor formFactor {
			get {
				return __platform.formFactor;
			}
		}

		/// <summary>
		/// The implementation measures the text for the given face, style and integer font size and
		/// returns width and height as a named tuple.
		/// </summary>
		public static (double width, double height) measureString(string str, Font.TypeFace typeFace, Font.TypeStyle typeStyle, int fsize)
		{
			return __platform.measureString(str, typeFace, typeStyle, fsize);
		}

		public static Timer timer(TTimerHandler handler, int msec)
		{
			return __platform.timer(handler, msec);
		}

		public static void setScreenOrientation(bool portrait)
		{
			Platform.system.setScreenOrientation(portrait);
		}

		public static bool isScreenOrientationPortrait {
			get {
				return Platform.system.isScreenOrientationPortrait;
			}
		}

		public static void showStatusBar()
		{
			Platform.system.showStatusBar();
		}

		public static void hideStatusBar()
		{
			Platform.system.hideStatusBar();
		}

		public static Server.Accessor createAccessor(AccessorMonitor monitor)
		{
			return Platform.__platform.createAccessor(monitor);
		}

		public static Task<List<InAppProduct>> getInAppProducts(string productId)
		{
			return Platform.__platform.getInAppProducts(productId);
		}

		public static Task<PurchaseResult> purchaseInAppProduct(string productId)
		{
			return Platform.__platform.purchaseInAppProduct(productId);
		}

		public static Task<(bool, bool)> checkPurchase(string productId)
		{
			return Platform.__platform.checkPurchase(productId);
		}
		
		/// <summary>
		/// Reads the title from Product.data.info at call time, then delegates to the two-argument
		/// overload.
		/// </summary>
		public static void showDialog(string message)
		{
			Platform.showDialog(Product.data.info.titleForDialog, message);
		}

		public static void showDialog(string title, string message)
		{
			Platform.__platform.showDialog(title, message);
		}
	}
}
