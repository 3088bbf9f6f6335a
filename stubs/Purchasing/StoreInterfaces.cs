// Stand-in for Unity IAP's store interfaces (IStoreListener, IStoreController, IExtensionProvider,
// IAppleExtensions) and the values they pass (PurchaseEventArgs and the result and reason enums).
using System;

namespace UnityEngine.Purchasing
{
	public enum InitializationFailureReason
	{
		NoProductsAvailable,
	}

	public enum PurchaseFailureReason
	{
		PaymentDeclined,
		DuplicateTransaction,
	}

	public enum PurchaseProcessingResult
	{
		Complete,
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; private set; }

		/// <summary>Public so a test can hand a paid purchase to the listener itself; the store never pays.</summary>
		public PurchaseEventArgs(Product purchasedProduct)
		{
			this.purchasedProduct = purchasedProduct;
		}
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>();
	}

	public interface IAppleExtensions
	{
		void RestoreTransactions(Action<bool> callback);
	}
}
