/*
 * Connects the IAPModule base to Unity IAP. Initialization registers products from IAPManager with
 * a ConfigurationBuilder and passes this object to UnityPurchasing as the store listener. Unity
 * IAP then calls OnInitialized or OnInitializeFailed. On success, the stored controller and
 * extension provider drive purchases, Apple transaction restores and a refresh of product
 * metadata. A purchase starts in OnPlayPurchase, which pauses the network API, and ends in
 * ProcessPurchase or OnPurchaseFailed, which resume it. A purchase the base does not accept as
 * successful is left Pending and is confirmed later in OnCompletePurchase.
 */
namespace NorneFen.IAP
{
	using UnityEngine;
	using UnityEngine.Purchasing;
	using NorneFen.Network;

	public class UnityIAPModule : IAPModule
		, IStoreListener
	{
		public override string moduleName { get { return "UnityIAP"; } }
		public ConfigurationBuilder configurationBuilder { get; private set; }

		[Localization] public string restoreTransactionFailureMessage;

		private bool mRestoredTransactions = false;
		private IStoreController mStoreController;
		private IExtensionProvider mExtensionsProvider;

		/// <summary>
		/// Copies a Unity IAP product into the app's transaction record. The store id is mapped
		/// back through productMapper, and null metadata strings or a missing receipt become empty
		/// strings. The Product itself is kept in moduleData so OnCompletePurchase can confirm it
		/// later.
		/// </summary>
		public IAPTransaction FromProduct(Product product)
		{
			return new IAPTransaction()
			{
				transactionId = product.transactionID,
				productId = productMapper.ModuleToIAP(product.definition.id),
				priceString = (product.metadata.localizedPriceString == null) ? string.Empty : product.metadata.localizedPriceString,
				receipt = (product.hasReceipt) ? product.receipt : string.Empty,
				currency = (product.metadata.isoCurrencyCode == null) ? string.Empty : product.metadata.isoCurrencyCode,
				storeId = (product.definition.storeSpecificId == null) ? string.Empty : product.definition.storeSpecificId,
				moduleData = product
			};
		}

		public static ProductType ConvProductType(IAPProductType productType)
		{
			switch (productType)
			{
				case IAPProductType.Consumable: return ProductType.Consumable;
				case IAPProductType.NonConsumable: return ProductType.NonConsumable;
				case IAPProductType.Subscription: return ProductType.Subscription;
				// Unrecognized product types fall back to NonConsumable.
				default: return ProductType.NonConsumable;
			}
		}

		protected override bool OnInitializeModule()
		{
			// Clearing the flag lets a reinitialized module restore transactions once more.
			mRestoredTransactions = false;
			var sModule = StandardPurchasingModule.Instance();
			configurationBuilder = ConfigurationBuilder.Instance(sModule);
			var products = IAPManager.instance.productList;
			for (int i = 0; i < products.Count; i++)
			{
				// Products without an app-side productId are not registered with the store.
				// Registration itself uses moduleProductId and the converted product type.
				if (string.IsNullOrEmpty(products[i].productId) == true)
					continue;

				configurationBuilder.AddProduct(products[i].moduleProductId, ConvProductType(products[i].productType));
			}
			// Initialization is asynchronous: the method reports success at once, and the real
			// outcome arrives through OnInitialized or OnInitializeFailed.
			UnityPurchasing.Initialize(this, configurationBuilder);
			return true;
		}

		public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
		{
			LogMon.Log("UnityIAPModule.OnInitializeModule()");
			// The base is notified before the controller and extensions are stored. If it calls
			// OnRestoreTransactions synchronously, that call returns early because
			// mExtensionsProvider is still null.
			OnInitialized();
			mStoreController = controller;
			mExtensionsProvider = extensions;

			// Reads mStoreController, so it must follow the assignments above.
			RefreshProductMetadata();
		}

		protected override void OnRestoreTransactions()
		{
			base.OnRestoreTransactions();

			// Restore runs at most once per initialization, and only after OnInitialized has
			// stored the extension provider.
			if (mRestoredTransactions == true || mExtensionsProvider == null)
				return;

			// With no logged-in user nothing happens and the flag stays false, so a later call can
			// still restore.
			if (LoginManager.instance && LoginManager.instance.isLoggedIn == true)
			{
				LogMon.Log($"<b>IAPManager.RestoreTransactions()</b>");
				mRestoredTransactions = true;

				// Only iOS and macOS players request Apple's RestoreTransactions. On other
				// platforms the flag is still set but nothing is requested.
				if (UnityEngine.Application.platform == RuntimePlatform.IPhonePlayer || UnityEngine.Application.platform == RuntimePlatform.OSXPlayer)
				{
					mExtensionsProvider
						.GetExtension<IAppleExtensions>()
						.RestoreTransactions((result) =>
					{
						// A failed restore is logged. When a localization key is configured, the
						// localized text is also passed to IAPManager's error handler. A
						// successful result does nothing here.
						if (result == false)
						{
							LogMon.LogError($"IAPManager.OnInitialized() error : RestoreTransaction failed !!!");

							if (string.IsNullOrEmpty(restoreTransactionFailureMessage) == false)
								IAPManager.instance.OnErrorMessage(LocalizationManager.instance.Get(restoreTransactionFailureMessage));
						}
					});
				}
			}
		}

		/// <summary>
		/// Walks every product the store controller knows and copies availability, localized text,
		/// currency, price and receipt state onto the matching app product. In debug mode it also
		/// builds a one-line-per-product summary, which is logged even when empty.
		/// </summary>
		private void RefreshProductMetadata()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			for (int i = 0; i < mStoreController.products.all.Length; i++)
			{
				var product = mStoreController.products.all[i];
				// Store ids are mapped back to app ids. A product the app does not know yields
				// null and is only reported as NotInApp.
				var iapProduct = IAPModule.GetProduct(productMapper.ModuleToIAP(product.definition.id));

				if (AppManager.debugMode == true)
				{
					if (sb.Length > 0)
						sb.Append("\n");

					sb.Append(product.definition.id)
						.Append(" / ")
						.Append(product.definition.type)
						.Append($"({(product.availableToPurchase ? "O" : "X")})")
						.Append($"({(iapProduct == null ? "NotInApp" : "InApp")})")
						.Append(" / ")
						.Append(product.definition.storeSpecificId)
						.Append(" / ")
						.Append(product.metadata.localizedTitle)
						.Append(" / ")
						.Append(product.metadata.localizedDescription)
						.Append(" / ")
						.Append(product.metadata.isoCurrencyCode)
						.Append(" / ")
						.Append(product.metadata.localizedPriceString);

					if (product.hasReceipt == true)
						sb.Append(" / ")
							.Append(product.receipt);
				}

				if (iapProduct == null)
					continue;

				iapProduct.available = product.availableToPurchase;
				iapProduct.localizedTitle = product.metadata.localizedTitle;
				iapProduct.localizedDescription = product.metadata.localizedDescription;
				iapProduct.currencyCode = product.metadata.isoCurrencyCode;
				iapProduct.localizedPrice = product.metadata.localizedPrice;
				iapProduct.localizedPriceString = product.metadata.localizedPriceString;
				// A receipt on the product is taken to mean it was purchased.
				iapProduct.isPurchased = product.hasReceipt;
			}
			LogMon.Log($"UnityIAPModule.RefreshProductMetadata() : product Info\n{sb.ToString()}");
		}

		public void OnInitializeFailed(InitializationFailureReason error)
		{
			LogMon.Log($"<b>UnityIAPModule.OnInitializeFailed() : {error.ToString()}</b>");
			OnInitializeFailed(error.ToString());
		}

		public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs eventArg)
		{
			// Undoes the pause from OnPlayPurchase before the purchase is handled.
			if(NetworkManager.instance && NetworkManager.instance.api)
			{
				NetworkManager.instance.api.ResumeNetwork();// important api response needed !!!
			}
			LogMon.Log($"<b>UnityIAPModule.ProcessPurchase() : Start, {eventArg.purchasedProduct.definition.id} / {eventArg.purchasedProduct.transactionID}</b>");
			var transaction = FromProduct(eventArg.purchasedProduct);
			// Complete lets Unity IAP finish the transaction now. Pending keeps it open until
			// OnCompletePurchase confirms it with a successful result.
			var ret = (SuccessPurchase(transaction) == true) ? PurchaseProcessingResult.Complete : PurchaseProcessingResult.Pending;
			LogMon.Log($"<b>UnityIAPModule.ProcessPurchase() : Result ({ret.ToString()}),{eventArg.purchasedProduct.definition.id} / {eventArg.purchasedProduct.transactionID}</b>");

			// A system log entry records the result, transaction id and store product id for each
			// processed purchase.
			SystemLogRequest.Send2(LoginManager.instance.selfUserId, NetworkSystemLogLevel.Information, "IAP.UnityIAP.Result", string.Empty, new string[] { "Result", ret.ToString(), "TransactionId", eventArg.purchasedProduct.transactionID, "ProductId", eventArg.purchasedProduct.definition.id });

			return ret;
		}

		public void OnPurchaseFailed(Product _product, PurchaseFailureReason failureReason)
		{
			LogMon.Log($"<b>UnityIAPModule.OnPurchaseFailed() : {failureReason.ToString()}</b>");
			// Resumed on failure too, so a failed purchase does not leave the network paused.
			if(NetworkManager.instance && NetworkManager.instance.api)
			{
				NetworkManager.instance.api.ResumeNetwork();// important api response needed !!!
			}
			FailedPurchase(_product.transactionID, productMapper.ModuleToIAP(_product.definition.id), failureReason.ToString());
		}

		protected override void OnPlayPurchase(IAPProduct product)
		{
			// Until OnInitialized stores the controller, purchases fail immediately.
			if (mStoreController == null)
			{
				OnPurchaseFailed("No Controller");
				return;
			}
			// The network stays paused until the store answers through ProcessPurchase or
			// OnPurchaseFailed.
			if (NetworkManager.instance && NetworkManager.instance.api)
			{
				NetworkManager.instance.api.PauseNetwork();// important api response needed !!!
			}
			mStoreController.InitiatePurchase(product.moduleProductId);
		}

		// ProcessPurchase 에서 PurchaseProcessingResult.Pending 을 리턴했을 때 처리 됨
		protected override void OnCompletePurchase(IAPHistory history, IAPTransaction transaction, bool success)
		{
			// Only successful completions are confirmed; otherwise the purchase stays pending in
			// the store.
			if (success == true)
			{
				SystemLogRequest.Send2(LoginManager.instance.selfUserId, NetworkSystemLogLevel.Information, "IAP.UnityIAP.ConfirmPendingPurchase", string.Empty, new string[] { "HistoryId", history.historyId, "TransactionId", transaction.transactionId, "ProductId", transaction.productId });
				// Confirmation relies on moduleData still holding the Product that FromProduct
				// stored.
				mStoreController.ConfirmPendingPurchase(transaction.moduleData as Product);
			}
		}

		public override void OnDrawAdmin()
		{
			base.OnDrawAdmin();
			UnityGUI.Label("NORNEFEN_UNITY_IAP is defined.", string.Empty);
		}
	}
}
