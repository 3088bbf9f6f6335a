using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


/// <summary>
/// The store references are static, so they outlive this component; a later instance reuses them
/// instead of initialising the store again.
/// </summary>
public class PurchaseManager : MonoBehaviour, UnityEngine.Purchasing.IStoreListener
{
	// https://unity3d.com/learn/tutorials/topics/mobile-touch/unity-iap-quick-start
	private static UnityEngine.Purchasing.IStoreController m_StoreController;          // The Unity Purchasing system.
	private static UnityEngine.Purchasing.IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

	public Technology[] Technologies;
	public TechItem[] Items;

	/// <summary>
	/// Returns the first item whose GetLevelData() codes contain the text exactly. Null or empty
	/// text always gives null.
	/// </summary>
	public TechItem GetCodeItem(string text)
	{
		if (!string.IsNullOrEmpty(text))
		{
			for (int i = 0; i < Items.Length; i++)
			{
				var item = Items[i];
				var ld = item.GetLevelData();
				for (int j = 0; j < ld.Codes.Length; j++)
				{
					if (ld.Codes[j] == text)
						return item;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Only the first technology listing the item is notified, even if others list it too.
	/// </summary>
	public void NotifyPurchase(TechItem item, int level)
	{
		for (int l = 0; l < Technologies.Length; l++)
		{
			var tech = Technologies[l];
			for (int k = 0; k < tech.Items.Length; k++)
			{
				if (tech.Items[k] == item)
				{
					// Found it
					tech.NotifyPurchased(item, null);
					return;
				}
			}
		}

		Debug.LogError("Unable to find item " + item);
	}

	/// <summary>
	/// Items is rebuilt from Technologies here, replacing any assigned list, and has to be filled
	/// before InitializePurchasing reads it.
	/// </summary>
	void Start()
	{
		// Setup Items list
		var items = new List<TechItem>();
		for (int l = 0; l < Technologies.Length; l++)
		{
			var tech = Technologies[l];
			for (int k = 0; k < tech.Items.Length; k++)
			{
				items.Add(tech.Items[k]);
			}
		}
		Items = items.ToArray();


		// If we haven't set up the Unity Purchasing reference
		if (m_StoreController == null)
		{
			// Initialize the Unity Purchasing system
			InitializePurchasing();
		}
		else
		{
			// Already initialised (the scene was loaded again): relay the products to this scene's items
			OnInitialized(m_StoreController, m_StoreExtensionProvider);
		}
	}


	private void InitializePurchasing()
	{
		if (IsPurchasingInitialised())
			return;

		// Create a builder, first passing in a suite of Unity provided stores.
		var builder = UnityEngine.Purchasing.ConfigurationBuilder.Instance(UnityEngine.Purchasing.StandardPurchasingModule.Instance(), new UnityEngine.Purchasing.Extension.IPurchasingModule[0]);

		// Then add the products of every item level.

		for (int i = 0; i < Items.Length; i++)
		{
			var item = Items[i];

			// An item with no levels still has its level 0 data checked once.
			for (int j = 0; j < Mathf.Max(item.MaxLevels, 1); j++)
			{
				var ld = item.GetLevelData(j);
				var iap = ld.IAP;
				if (!iap.IsValid)
					continue;

				// Check Id duplicates
				bool skip = false;
				// When two levels share a ProductId, only the first one registered is kept.
				foreach (var ckProduct in builder.products)
				{
					if (ckProduct.id == iap.ProductId)
					{
						Debug.LogWarning("Two IAPs with same ProductIDs! " + ckProduct.id);
						skip = true;
						break;
					}
				}
				if (skip) continue;


				// Fill ids per platform
				var ids = new UnityEngine.Purchasing.IDs();

				if (!string.IsNullOrEmpty(iap.ProductIdApple))
					ids.Add(iap.ProductIdApple, "AppleAppStore");
				if (!string.IsNullOrEmpty(iap.ProductIdGoogle))
					ids.Add(iap.ProductIdGoogle, "GooglePlay");
				if (!string.IsNullOrEmpty(iap.ProductIdMicrosoft))
					ids.Add(iap.ProductIdMicrosoft, "WinRT");

				// Create a product
				builder.AddProduct(iap.ProductId, ToProductType(iap.IsConsumable), ids);
			}
		}

		// Kick off the remainder of the set-up with an asynchrounous call, passing the configuration 
		// and this class' instance. Expect a response either in OnInitialized or OnInitializeFailed.
		UnityEngine.Purchasing.UnityPurchasing.Initialize(this, builder);
	}
	UnityEngine.Purchasing.ProductType ToProductType(bool isConsumable)
	{
		return isConsumable ? UnityEngine.Purchasing.ProductType.Consumable : UnityEngine.Purchasing.ProductType.NonConsumable;
	}


	/// <summary>
	/// Both references are set together in OnInitialized, so this is false until the store has
	/// answered.
	/// </summary>
	public bool IsPurchasingInitialised()
	{
		// Only say we are initialized if both the Purchasing references are set.
		return m_StoreController != null && m_StoreExtensionProvider != null;
	}


	public void PurchaseProductID(string productId)
    {
		try
		{
			if (IsPurchasingInitialised())
			{
				var product = m_StoreController.products.WithID(productId);
				// If the look up found a product for this device's store and that product is ready to be sold ... 
				if (product != null && product.availableToPurchase)
				{
					Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
					// ... buy the product. Expect a response either through ProcessPurchase or OnPurchaseFailed asynchronously.
					m_StoreController.InitiatePurchase(product);
				}
				else
				{
					Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
				}
			}
			else
			{
				Debug.Log("BuyProductID FAIL. Not initialized.");
			}
		}
		catch (Exception e)
		{
			Debug.Log("BuyProductID: FAIL. Exception during purchase. " + e);
		}
	}


	// Restore purchases previously made by this customer. Some platforms automatically restore purchases, like Google. 
	// Apple currently requires explicit purchase restoration for IAP, conditionally displaying a password prompt.
	public bool RestorePurchases()
	{
		// If Purchasing has not yet been set up ...
		if (!IsPurchasingInitialised())
		{
			// ... report the situation and stop restoring. Consider either waiting for initialization or retrying initialization.
			Debug.Log("RestorePurchases FAIL. Not initialized.");
			return false;
		}

		// If we are running on an Apple device ... 
		if (PlatformSupportsRestore(Application.platform))
		{
			// ... begin restoring purchases
			Debug.Log("RestorePurchases started ...");

			// Fetch the Apple store-specific subsystem.
			var apple = m_StoreExtensionProvider.GetExtension<UnityEngine.Purchasing.IAppleExtensions>();
			// Begin the asynchronous process of restoring purchases. Expect a confirmation response in 
			// the Action<bool> below, and ProcessPurchase if there are previously purchased products to restore.
			apple.RestoreTransactions((result) =>
			{
				// The first phase of restoration. If no more responses are received on ProcessPurchase then 
				// no purchases are available to be restored.
				Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
			});
			return true;
		}
		else
		{
			// We are not running on an Apple device. No work is necessary to restore purchases.
			Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
			return false;
		}
	}


	//  
	// --- IStoreListener
	//

	public void OnInitialized(UnityEngine.Purchasing.IStoreController controller, UnityEngine.Purchasing.IExtensionProvider extensions)
	{
		// Purchasing has succeeded initializing. Collect our Purchasing references.

		// Overall Purchasing system, configured with products for this application.
		m_StoreController = controller;
		// Store specific subsystem, for accessing device-specific store features.
		m_StoreExtensionProvider = extensions;


		// Receive IAP data from the store using our IAP ids, and relay to the respective TechItem in the scene
		foreach (var product in controller.products.all)
		{
			// Every product goes to every item, so each item must ignore products that are not its
			// own.
			for (int i = 0; i < Items.Length; i++)
			{
				var item = Items[i];
				item.PushProductData(product);
			}
		}
	}


	public void OnInitializeFailed(UnityEngine.Purchasing.InitializationFailureReason error)
	{
		// Purchasing set-up has not succeeded. Check error for reason. Consider sharing this reason with the user.
		Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
	}


	public UnityEngine.Purchasing.PurchaseProcessingResult ProcessPurchase(UnityEngine.Purchasing.PurchaseEventArgs args)
	{
		int level;
		var item = GetItemById(args.purchasedProduct.definition.id, out level);
		if (item != null)
		{
			NotifyPurchase(item, level);
		}
		else
		{
			Debug.Log(String.Format("ProcessPurchase: FAIL. Unrecognized product: '{0}'", args.purchasedProduct.definition.id));
		}

		// Complete is returned even for unrecognised products, so the store will not deliver them
		// again.
		return UnityEngine.Purchasing.PurchaseProcessingResult.Complete;
	}

	/// <summary>
	/// The Default IAP is checked before the levels and reports level -1. A miss also gives -1 and
	/// null. Levels run from 0 to MaxLevels - 1, so an item with zero levels can only match through
	/// Default.
	/// </summary>
	private TechItem GetItemById(string id, out int level)
	{
		for (int i = 0; i < Items.Length; i++)
		{
			var item = Items[i];
			if (item.Default.IAP.ProductId == id)
			{
				level = -1;
				return item;
			}

			for (int j = 0; j < item.MaxLevels; j++)
			{
				var ld = item.GetLevelData(j);
				if (ld.IAP.ProductId == id)
				{
					level = j;
					return item;
				}
			}
		}

		level = -1;
		return null;
	}

	public void OnPurchaseFailed(UnityEngine.Purchasing.Product product, UnityEngine.Purchasing.PurchaseFailureReason failureReason)
	{
		if (failureReason == UnityEngine.Purchasing.PurchaseFailureReason.DuplicateTransaction)
		{
			int level;
			var item = GetItemById(product.definition.id, out level);

			// The store reports that the product is already owned, but it was never counted here.
			// The purchase is granted again so that ownership carries over after local data was
			// lost.
			if (item != null && item.PurchaseCount == 0)
			{
				// Probably SteamCloud reset
				NotifyPurchase(item, level);
				return;
			}
		}

		Debug.Log(String.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}", product.definition.storeSpecificId, failureReason));
	}

	public static bool PlatformSupportsRestore(RuntimePlatform platform)
	{
		// Only these platforms go on to the explicit restore call; RestorePurchases returns false
		// everywhere else.
		return platform == RuntimePlatform.OSXPlayer || platform == RuntimePlatform.IPhonePlayer;
	}
}
