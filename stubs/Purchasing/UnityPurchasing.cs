// Stand-in for Unity IAP's UnityPurchasing.Initialize and the store behind it: a local store that
// lists the configured products and answers every purchase unpaid (OnPurchaseFailed); nothing here
// ever calls ProcessPurchase.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			var products = new List<Product>();
			foreach (var definition in builder.products)
			{
				// No price list here: the price is blank and the title is the product id.
				products.Add(new Product(definition, new ProductMetadata(string.Empty, definition.id, string.Empty), true));
			}
			if (products.Count == 0)
			{
				Debug.Log("Purchasing: no products to initialise");
				listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
				return;
			}
			Debug.Log("Purchasing initialised with " + products.Count + " products");
			listener.OnInitialized(new LocalStoreController(listener, new ProductCollection(products.ToArray())), new LocalExtensionProvider());
		}

		class LocalStoreController : IStoreController
		{
			readonly IStoreListener listener;

			public ProductCollection products { get; private set; }

			public LocalStoreController(IStoreListener listener, ProductCollection products)
			{
				this.listener = listener;
				this.products = products;
			}

			public void InitiatePurchase(Product product)
			{
				// The purchase check stays in force: no payment is ever made here.
				Debug.Log("Purchasing: payment for '" + product.definition.storeSpecificId + "' declined (no billing on this device)");
				listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
			}
		}

		class LocalExtensionProvider : IExtensionProvider
		{
			readonly IAppleExtensions apple = new LocalAppleExtensions();

			public T GetExtension<T>()
			{
				return apple is T ? (T)(object)apple : default(T);
			}
		}

		class LocalAppleExtensions : IAppleExtensions
		{
			public void RestoreTransactions(Action<bool> callback)
			{
				// Nothing was ever bought from this store, so there is nothing to restore.
				Debug.Log("Purchasing: no transactions to restore");
				callback(false);
			}
		}
	}
}
