// Part of the Unity IAP stand-in (no Unity IAP type): the store on this device behind
// IStoreController, IExtensionProvider and IAppleExtensions. It takes no payment: a purchase
// fails with PurchasingUnavailable unless a test approved it (StandardPurchasingModule).
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	internal class LocalStore : IStoreController, IExtensionProvider, IAppleExtensions
	{
		private readonly IStoreListener mListener;
		private readonly StandardPurchasingModule mModule;
		private readonly ProductCollection mProducts;
		private readonly List<Product> mPending = new List<Product>();

		public LocalStore(IStoreListener listener, StandardPurchasingModule module, List<ProductDefinition> definitions)
		{
			mListener = listener;
			mModule = module;

			List<Product> products = new List<Product>();
			foreach (ProductDefinition definition in definitions)
				products.Add(new Product(definition, new ProductMetadata(string.Empty, string.Empty, string.Empty, string.Empty, 0m), true));
			mProducts = new ProductCollection(products);
		}

		#region IStoreController
		public ProductCollection products
		{
			get { return mProducts; }
		}

		/// <summary>
		/// Answers at once: a purchase a test approved reaches ProcessPurchase with a new
		/// transaction and receipt; any other fails with PurchasingUnavailable (ProductUnavailable
		/// for an id the store does not list, ExistingPurchasePending while one is pending).
		/// </summary>
		public void InitiatePurchase(string productId)
		{
			Product product = Array.Find(mProducts.all, x => x.definition.id == productId);
			if (product == null)
			{
				mListener.OnPurchaseFailed(new Product(new ProductDefinition(productId, productId, ProductType.Consumable), new ProductMetadata(string.Empty, string.Empty, string.Empty, string.Empty, 0m), false), PurchaseFailureReason.ProductUnavailable);
				return;
			}

			if (mPending.Contains(product))
			{
				mListener.OnPurchaseFailed(product, PurchaseFailureReason.ExistingPurchasePending);
				return;
			}

			if (!mModule.TakeApproval(productId))
			{
				mListener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable);
				return;
			}

			product.transactionID = Guid.NewGuid().ToString("N");
			product.receipt = "{\"Store\":\"LocalStore\",\"TransactionID\":\"" + product.transactionID + "\",\"Payload\":\"\"}";

			if (mListener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Pending)
				mPending.Add(product);
			else
				Finish(product);
		}

		/// <summary>Ends a purchase that ProcessPurchase left pending.</summary>
		public void ConfirmPendingPurchase(Product product)
		{
			if (product != null && mPending.Remove(product))
				Finish(product);
		}
		#endregion

		#region IExtensionProvider
		public T GetExtension<T>() where T : IStoreExtension
		{
			if (this is T)
				return (T)(object)this;
			return default(T);
		}
		#endregion

		#region IAppleExtensions
		/// <summary>Nothing was ever paid for, so there is nothing to restore: the callback gets true at once.</summary>
		public void RestoreTransactions(Action<bool> callback)
		{
			if (callback != null)
				callback(true);
		}
		#endregion

		/// <summary>A consumable is used up once its purchase ends; other products stay owned.</summary>
		private static void Finish(Product product)
		{
			if (product.definition.type == ProductType.Consumable)
				product.receipt = null;
		}
	}
}
