// Stand-in for Unity IAP's purchasing modules (UnityEngine.Purchasing.Extension.IPurchasingModule,
// StandardPurchasingModule): the module that names the device's store.
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing.Extension
{
	public interface IPurchasingModule
	{
	}
}

namespace UnityEngine.Purchasing
{
	public class StandardPurchasingModule : IPurchasingModule
	{
		static StandardPurchasingModule instance;

		/// <summary>The store the device buys from, as IDs names it: Apple's on Apple platforms, else Google Play.</summary>
		internal string StoreName
		{
			get
			{
				var platform = Application.platform;
				return platform == RuntimePlatform.IPhonePlayer || platform == RuntimePlatform.OSXPlayer ? "AppleAppStore" : "GooglePlay";
			}
		}

		public static StandardPurchasingModule Instance()
		{
			if (instance == null)
			{
				instance = new StandardPurchasingModule();
			}
			return instance;
		}
	}
}
