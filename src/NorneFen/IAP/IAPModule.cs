/*
 * Runs the shared purchase flow that each store-specific subclass plugs into. Subclasses supply
 * initialization, the store purchase call and a completion hook, while this base class maps
 * product IDs, records history status changes, and logs to analytics and the server system log. A
 * store result enters through SuccessPurchase or FailedPurchase. On success with confirmFromServer
 * set, a coroutine waits for a network connection and sends an UpdateIAP request, and
 * OnResponseConfirm matches the reply by purchase ID against mWaitingConfirmPurchase before
 * completing. Completion goes through IAPManager, and a failed completion is retried by a
 * coroutine tracked in mUnCompleteProducts.
 */
namespace NorneFen.IAP
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    public abstract class IAPModule : MonoBehaviour, IKeySelection
    {
        public abstract string moduleName { get; }

        protected abstract bool OnInitializeModule();
        protected abstract void OnPlayPurchase(IAPProduct product);
        protected abstract void OnCompletePurchase(IAPHistory history, IAPTransaction transaction, bool success);

        /// <summary>
        /// Platform names checked by isEnabled; when this list is non-empty it acts as an
        /// allow-list and disabledPlatforms is ignored entirely.
        /// </summary>
        [Platform]
        public List<string> enabledPlatforms = new List<string>();
        [Platform]
        public List<string> disabledPlatforms = new List<string>();
        /// <summary>
        /// When true, SuccessPurchase hands the transaction to the server confirm round-trip and
        /// returns false; when false it completes the purchase at once.
        /// </summary>
        public bool confirmFromServer = true;
        /// <summary>
        /// Retry budget for ProcessCompletePurchase: with the defaults, up to 10 attempts spaced
        /// 0.5 seconds apart, so about 5 seconds before it gives up.
        /// </summary>
        public int completionRetryCount = 10;
        public float completionRetryDelay = 0.5f;

        [IAPProductMapper]
        public IAPProductMapper productMapper = new IAPProductMapper();

        /// <summary>
        /// Transactions sent for server confirmation, keyed by purchaseId; OnResponseConfirm looks
        /// up the reply here and removes the entry, and a repeated purchaseId overwrites the
        /// earlier transaction.
        /// </summary>
        Dictionary<string, IAPTransaction> mWaitingConfirmPurchase = new Dictionary<string, IAPTransaction>();
        /// <summary>
        /// Transaction IDs whose completion is being retried; it stops a second retry coroutine
        /// from starting for the same ID and is listed by OnDrawAdmin.
        /// </summary>
        HashSet<string> mUnCompleteProducts = new HashSet<string>();

        /// <summary>
        /// As an IKeySelection, a module is keyed by its moduleName and the selected value is the
        /// module instance itself.
        /// </summary>
        public string selectionKey { get { return moduleName; } }
        public object selectionValue { get { return this; } }

        public virtual bool isEnabled
        {
            get
            {
                // With no PlatformManager the name is empty, and an empty name counts as enabled
                // on every platform.
                string platformName = (PlatformManager.instance ? PlatformManager.instance.platformName : string.Empty);
		        if (string.IsNullOrEmpty(platformName))
			        return true;

		        // Example: enabledPlatforms = [A] on platform B gives false whatever
		        // disabledPlatforms holds; with enabledPlatforms empty and disabledPlatforms =
		        // [B], platform B gives false and any other gives true.
		        if (enabledPlatforms.Count > 0)
			        return enabledPlatforms.Contains(platformName);
		        else if (disabledPlatforms.Count > 0)
			        return !disabledPlatforms.Contains(platformName);
                else
			        return true;
            }
        }

        protected virtual void OnLoggedIn(LoginUser loginUser)
        { }

        protected virtual void OnRestoreTransactions()
        { }

        /// <summary>
        /// Forwards the lookup to IAPManager with the status pair and add flag unchanged; returns
        /// null when there is no IAPManager instance.
        /// </summary>
        public static IAPHistory GetHistory(string productId, IAPHistoryStatus currentStatus, IAPHistoryStatus nextStatus, bool add = true)
        {
            return IAPManager.instance ? IAPManager.instance.GetHistory(productId, currentStatus, nextStatus, add) : null;
        }

        public static IAPProduct GetProduct(string productId)
        {
            return IAPManager.instance ? IAPManager.instance.GetProduct(productId) : null;
        }

        /// <summary>
        /// Takes a store-side product ID, maps it back to the IAP product ID and looks that up, for
        /// store callbacks that report their own IDs.
        /// </summary>
        public IAPProduct GetModuleProduct(string productId)
        {
		    productId = productMapper.ModuleToIAP(productId);
		    return GetProduct(productId);
        }

        /// <summary>
        /// Needs IAPManager's product list to be filled first: it stamps each product with its
        /// store-side ID, skipping empty productIds, before the subclass hook runs, so
        /// OnInitializeModule and later OnPlayPurchase can read moduleProductId.
        /// </summary>
        public bool InitializeModule()
        {
            List<IAPProduct> iapProductList = IAPManager.instance.productList;
            for (int i = 0; i < iapProductList.Count; ++i)
            {
                var iapProduct = iapProductList[i];
                if (string.IsNullOrEmpty(iapProduct.productId))
                    continue;

                iapProduct.moduleProductId = productMapper.IAPToModule(iapProduct.productId);
            }

            if (!OnInitializeModule())
                return false;

            return true;
        }

        public void RestoreTransactions()
        {
            OnRestoreTransactions();
        }

        public void LoggedIn(LoginUser loginUser)
        {
            OnLoggedIn(loginUser);
        }

        protected void OnInitialized()
        {
            LogMon.Log("<b>" + GetType().Name + ".OnInintialized()</b>");
        }

        protected void OnInitializeFailed(string error)
        {
            LogMon.LogError("<b>" + GetType().Name + ".OnInitializeFailed() error : " + error + "</b>");
            // Protected helper for subclasses: logs, then forwards the error to IAPManager.
            IAPManager.instance.OnInitializeFailed(error);
        }

        protected void OnPurchaseFailed(string error)
        {
            LogMon.LogError("<b>" + GetType().Name + ".OnPurchaseFailed() error : " + error + "</b>");
            IAPManager.instance.OnPurchaseFailed(error);
        }

        public void PlayPurchase(IAPProduct product)
        {
            OnPlayPurchase(product);
        }

        /// <summary>
        /// Returns true only when the purchase was completed synchronously; false covers both a
        /// failed lookup and a started server confirm round-trip.
        /// </summary>
        public bool SuccessPurchase(IAPTransaction transaction)
        {
            LogMon.Log("IAPModule.SuccessPurchase() : " + transaction.productId + "</b>");

            // Change History
            var history = GetHistory(transaction.productId, IAPHistoryStatus.WaitingIAP, IAPHistoryStatus.SuccessIAP);
            // Without a history entry the transaction is not processed any further.
            if (history == null)
            {
                LogMon.LogError("IAPModule.SuccessPurchase() error : can't find product(" + transaction.productId + ") !!!");
                return false;
            }

            // Attaching the transaction lets FailedPurchase and later steps read purchaseId
            // through the history.
            history.transaction = transaction;
            history.receipt = transaction.receipt;

            // Get Product
            var product = GetProduct(transaction.productId);
            if (product == null)
            {
                LogMon.LogError("IAPModule.SuccessPurchase() error : can't find product(" + transaction.productId + ") !!!");
                return false;
            }

            // Track Analytics
            if (Analytics.AnalyticsManager.instance)
            {
                // Quantity is fixed at 1 and the price comes from the catalogue product's
                // localizedPrice, not from the transaction.
                Analytics.AnalyticsManager.instance.LogIAP(transaction.transactionId, product.productName, transaction.productId, product.productCategory, (double)product.localizedPrice, 1L, transaction.currency);
            }

            // System Log
            Network.SystemLogRequest.Send2(LoginManager.instance.selfUserId, Network.NetworkSystemLogLevel.Information, "IAP.Success",
                string.Empty, "HistoryId", (history != null) ? history.historyId : string.Empty, "PurchaseId", transaction.purchaseId, "ProductId", transaction.productId, "TransactionId", transaction.transactionId, "Receipt", transaction.receipt, "LocalPrice", transaction.priceString, "StoreId", transaction.storeId);

            // Send Confirm To Server
            if (confirmFromServer)
            {
                // The coroutine only sends the request; completion happens later in
                // OnResponseConfirm, hence the false return.
                StartCoroutine(ProcessSendConfirm(history, transaction));
                return false;
            }
            else
            {
                return CompletePurchase(history, transaction);
            }
        }

        /// <summary>
        /// Handles a store-reported failure: moves history from WaitingIAP to FailureIAP, logs,
        /// appends Failure, notifies the product's observers, then tells IAPManager.
        /// </summary>
        public void FailedPurchase(string transactionId, string productId, string failureReason)
        {
            LogMon.Log("<b>IAPModule.OnPurchaseFailed() : " + productId + " / " + failureReason + "</b>");

            var product = GetProduct(productId);
            if (product == null)
            {
                LogMon.LogError("IAPManager.ProcessPurchase() error : can't find product(" + productId + ") !!!");
                IAPManager.instance.OnPurchaseFailed("NoProduct");
                return;
            }

            // Change History
            var history = GetHistory(productId, IAPHistoryStatus.WaitingIAP, IAPHistoryStatus.FailureIAP);

            if (Analytics.AnalyticsManager.instance)
            {
                Analytics.AnalyticsManager.instance.LogEvent("IAP", "Failed", failureReason);
            }

            // System Log
            Network.SystemLogRequest.Send2(LoginManager.instance.selfUserId, Network.NetworkSystemLogLevel.Information, "IAP.Failure",
                string.Empty, "HistoryId", (history != null) ? history.historyId : string.Empty, "PurchaseId", (history != null && history.transaction != null) ? history.transaction.purchaseId : string.Empty, "TransactionId", transactionId, "ProductId", productId, "Reason", failureReason);

            history.statusList.Add(IAPHistoryStatus.Failure);

            // Null observers are skipped rather than removed from the list.
            for (int i =0; i < product.productObserverList.Count; ++i)
            {
                var modObserver = product.productObserverList[i];
                if (modObserver == null)
                    continue;

                modObserver.OnPurchaseFailed(product, failureReason);
            }

            IAPManager.instance.OnPurchaseFailed(failureReason);
        }

        /// <summary>
        /// Records WaitingConfirm and registers the transaction before yielding, so the reply can
        /// be matched whenever it arrives; then it waits one frame and polls each frame until the
        /// network is connected, with no timeout.
        /// </summary>
        IEnumerator ProcessSendConfirm(IAPHistory history, IAPTransaction transaction)
        {
            // Change History
            history.statusList.Add(IAPHistoryStatus.WaitingConfirm);

            if (mWaitingConfirmPurchase.ContainsKey(transaction.purchaseId))
            {
                mWaitingConfirmPurchase[transaction.purchaseId] = transaction;
            }
            else
            {
                mWaitingConfirmPurchase.Add(transaction.purchaseId, transaction);
            }

            yield return null;

            while (!Network.NetworkManager.instance.isConnected)
                yield return null;

            // Request Confirm To Server
            UI.DialogManager.instance.StartWaiting("IAP", 0);
            // Escape is disabled on the waiting dialog; EndWaiting in OnResponseConfirm closes it.
            if (UI.DialogManager.instance.waitingDialog)
            {
                UI.DialogManager.instance.waitingDialog.closeOnEscape = false;
            }

            // OnResponseConfirm receives the reply, whose PurcahseId is matched against
            // mWaitingConfirmPurchase.
            Network.UpdateIAPRequest.Send(transaction.purchaseId, transaction.productId, transaction.priceString, transaction.receipt, transaction.transactionId, OnResponseConfirm);
        }

        /// <summary>
        /// On an OK response it ends the waiting dialog, checks the packet and its PurcahseId,
        /// finds the pending transaction, moves history from WaitingConfirm to ReceivedConfirm and
        /// drops the pending entry. A result other than Confirmed appends FailureConfirm and logs
        /// an alert; Confirmed appends SuccessConfirm and completes.
        /// </summary>
        void OnResponseConfirm(Network.RequestPacket request, Network.ResponsePacket response)
        {
            // Non-OK responses return here, leaving the transaction in mWaitingConfirmPurchase.
            if (response.errorCode != Network.NetworkErrorCode.OK)
                return;
	
	        UI.DialogManager.instance.EndWaiting("IAP");

            Network.UpdateIAPResponse responsePacket = response.packetData as Network.UpdateIAPResponse;
            if (responsePacket == null)
            {
                LogMon.LogError("IAPModule.OnResponseConfirm() error : invalid PacketData !!!");
                FailedPurchase(string.Empty, string.Empty, "InvalidPacket");
                return;
            }

            if (string.IsNullOrEmpty(responsePacket.PurcahseId))
            {
                LogMon.LogError("IAPModule.OnResponseConfirm() error : TransactionId Is Empty !!!");
                FailedPurchase(string.Empty, string.Empty, "InvalidTransactionID");
                return;
            }

            IAPTransaction transaction;
            if (!mWaitingConfirmPurchase.TryGetValue(responsePacket.PurcahseId, out transaction))
            {
                LogMon.LogError(string.Format("IAPModule.OnResponseConfirm() error : not found Pending Transaction {0} !!!", responsePacket.PurcahseId));
                return;
            }

            var history = GetHistory(transaction.productId, IAPHistoryStatus.WaitingConfirm, IAPHistoryStatus.ReceivedConfirm);
            history.transaction = transaction;
            // Because non-OK codes returned earlier, the code recorded here is always OK.
            history.confirmErrorCodeList.Add(response.errorCode);

            // Removed before completion, so a second reply with the same PurcahseId is logged as
            // not found and ignored.
            mWaitingConfirmPurchase.Remove(responsePacket.PurcahseId);

            if (responsePacket.Result != Network.IAPResult.Confirmed)
            {
                history.statusList.Add(IAPHistoryStatus.FailureConfirm);

                // System Log
                Network.SystemLogRequest.Send2(LoginManager.instance.selfUserId, Network.NetworkSystemLogLevel.Alert, "IAP.Success.UnConfirmed",
                    string.Empty, "HistoryId", (history != null) ? history.historyId : string.Empty, "ProductId", transaction.productId, "PurchaseId", responsePacket.PurcahseId, "TransactionId", transaction.transactionId, "Receipt", transaction.receipt, "StoreId", transaction.storeId);
            }
            else
            {
                history.statusList.Add(IAPHistoryStatus.SuccessConfirm);

                // System Log
                Network.SystemLogRequest.Send2(LoginManager.instance.selfUserId, Network.NetworkSystemLogLevel.Information, "IAP.Success.Confirmed",
                    string.Empty, "HistoryId", (history != null) ? history.historyId : string.Empty, "ProductId", transaction.productId, "PurchaseId", responsePacket.PurcahseId, "TransactionId", transaction.transactionId, "Receipt", transaction.receipt, "StoreId", transaction.storeId);

                // Complete Purchase
                if (!CompletePurchase(history, transaction))
                {
                    // A false return from CompletePurchase starts the timed retry loop.
                    StartCoroutine(ProcessCompletePurchase(history, transaction));
                }
            }
        }

        /// <summary>
        /// Returns whatever IAPManager.CompletePurchase reports, after passing the same flag to the
        /// subclass hook; a missing product reports NoProduct and returns false without calling the
        /// hook.
        /// </summary>
        protected virtual bool CompletePurchase(IAPHistory history, IAPTransaction transaction)
        {
            LogMon.Log(string.Format("<b>IAPManager.CompletePurchase() : {0}</b>", transaction.productId));

            history.transaction = transaction;

            IAPProduct product = GetProduct(transaction.productId);
            if (product == null)
            {
                LogMon.LogError("IAPModule.CompletePurchase() error : can't find product(" + transaction.productId + ") !!!");
                IAPManager.instance.OnPurchaseFailed("NoProduct");
                return false;
            }

            bool success = IAPManager.instance.CompletePurchase(history, product);
            
            OnCompletePurchase(history, transaction, success);

            return success;
        }

        /// <summary>
        /// Retries completion up to completionRetryCount times, waiting completionRetryDelay before
        /// each attempt. It exits at once for an empty transactionId or one already being retried,
        /// and stops early if the ID has left mUnCompleteProducts when it wakes.
        /// </summary>
        protected virtual IEnumerator ProcessCompletePurchase(IAPHistory history, IAPTransaction transaction)
        {
	        if (string.IsNullOrEmpty(transaction.transactionId) || mUnCompleteProducts.Contains(transaction.transactionId))
		        yield break;
    
            // System Log
            Network.SystemLogRequest.Send2(LoginManager.instance.selfUserId, Network.NetworkSystemLogLevel.Information, "IAP.Success.RetryComplete",
                string.Empty, "HistoryId", (history != null) ? history.historyId : string.Empty, "PurchaseId", transaction.purchaseId, "ProductId", transaction.productId, "TransactionId", transaction.transactionId, "Receipt", transaction.receipt, "StoreId", transaction.storeId);

            LogMon.Log("<b>IAPModule.ProcessCompletePurchase() : TransactionId (" + transaction.transactionId + "), ProductId (" + transaction.productId + ")</b>");
            // Added before the first wait so a second call for the same transaction exits at the
            // guard above.
            mUnCompleteProducts.Add(transaction.transactionId);
            for (int i =0; i < completionRetryCount; ++i)
            {
                yield return new WaitForSeconds(completionRetryDelay);

                if (!mUnCompleteProducts.Contains(transaction.transactionId))
                    yield break;

                if (CompletePurchase(history, transaction))
                {
                    mUnCompleteProducts.Remove(transaction.transactionId);
                    OnCompletePurchase(history, transaction, true);
                    yield break;
                }
            }
            // Reached after every attempt fails; the ID is released so a later call can start
            // retrying again, and the failure is only logged.
            mUnCompleteProducts.Remove(transaction.transactionId);

            // System Log
            Network.SystemLogRequest.Send2(LoginManager.instance.selfUserId, Network.NetworkSystemLogLevel.Information, "IAP.Success.FailedComplete",
                string.Empty, "HistoryId", (history != null) ? history.historyId : string.Empty, "PurchaseId", transaction.purchaseId, "ProductId", transaction.productId, "TransactionId", transaction.transactionId, "Receipt", transaction.receipt, "StoreId", transaction.storeId);
        }

        /// <summary>
        /// Admin view listing the transaction IDs still being retried.
        /// </summary>
        public virtual void OnDrawAdmin()
        {
            UnityGUI.Label("==== UnCompleted ====");
            foreach (var uncompleteTransactionId in mUnCompleteProducts)
            {
                UnityGUI.Label(uncompleteTransactionId);
            }
            UnityGUI.Label("==================");
        }
    }
}
