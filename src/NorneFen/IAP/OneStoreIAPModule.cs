/*
 * Connects the shared purchase flow to the OneStore Android billing library through Unity's Java
 * bridge. OnInitializeModule builds a RequestAdapter bound to the current activity, and payment,
 * product-info and receipt-verify requests are Java calls on it. The JSON-string handlers parse
 * the results: successful payment or receipt data becomes IAPTransaction objects through the
 * FromProduct overloads and goes to SuccessPurchase, while payment and verification errors go to
 * FailedPurchase.
 */
namespace NorneFen.IAP
{
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    using Network;
    using UI;

    public class OneStoreIAPModule : IAPModule
    {
        /// <summary>
        /// Java bridge handles created in OnInitializeModule; iapRequestAdapter stays null when no
        /// current activity is found, and each call site checks it before use.
        /// </summary>
        AndroidJavaClass unityPlayerClass;
        AndroidJavaObject currentActivity;
        AndroidJavaObject iapRequestAdapter;

        /// <summary>
        /// Store application ID sent with every payment, product-info and receipt-verify call.
        /// </summary>
        public string appId = string.Empty;

        public override string moduleName { get { return "OneStoreIAP"; } }

        protected override bool OnInitializeModule()
        {
            // Reads the static currentActivity field from Unity's player class; the adapter is
            // created only when it is non-null.
            unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            currentActivity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");

            if (currentActivity != null)
            {
                iapRequestAdapter = new AndroidJavaObject("com.onestore.iap.unity.RequestAdapter", "OneStoreIAPModule", currentActivity, AppManager.debugMode);
            }

            List<IAPProduct> iapProductList = IAPManager.instance.productList;
            for (int i = 0; i < iapProductList.Count; ++i)
            {
                var iapProduct = iapProductList[i];
                if (string.IsNullOrEmpty(iapProduct.productId))
                    continue;
            }

            return true;
        }

        protected override void OnPlayPurchase(IAPProduct product)
        {
            // Without an adapter the request is dropped: no failure is reported to IAPManager.
            if (iapRequestAdapter != null)
            {
                iapRequestAdapter.Call("requestPayment", appId, product.moduleProductId, product.productName, Guid.NewGuid().ToString(), string.Empty);
            }
        }

        protected override void OnCompletePurchase(IAPHistory history, IAPTransaction transaction, bool success)
        {
        }

        public override void OnDrawAdmin()
        {
            base.OnDrawAdmin();

            UnityGUI.Label("unityPlayerClass : " + (unityPlayerClass != null ? unityPlayerClass.ToString() : "null"));
            UnityGUI.Label("currentActivity : " + (currentActivity != null ? currentActivity.ToString() : "null"));
            UnityGUI.Label("iapRequestAdapter : " + (iapRequestAdapter != null ? iapRequestAdapter.ToString() : "null"));
        }

        /// <summary>
        /// Builds a transaction from a payment result: the store product ID is mapped back to the
        /// IAP ID, txid becomes transactionId, and the price gets a backslash prefix, so price 1100
        /// gives \1100; purchaseId is not set here.
        /// </summary>
        public IAPTransaction FromProduct(IapResponse.Product product, string txId, string receipt)
        {
            return new IAPTransaction()
            {
                transactionId = txId,
                productId = productMapper.ModuleToIAP(product.id),
                priceString = "\\" + product.price,
                receipt = receipt,
                currency = "KRW",
                storeId = "OneStore",
                moduleData = product
            };
        }

        /// <summary>
        /// Receipt-verification variant: takes the tid and product_id fields and leaves price and
        /// receipt empty.
        /// </summary>
        public IAPTransaction FromProduct(IapVerifyReceipt.Product product)
        {
            return new IAPTransaction()
            {
                transactionId = product.tid,
                productId = productMapper.ModuleToIAP(product.product_id),
                priceString = string.Empty, // 원스토어는 가격(받는 금액)과 결제 금액이 다르기 때문에 가격 정보를 계산할 수 없음
                receipt = string.Empty,
                currency = "KRW",
                storeId = "OneStore",
                moduleData = product
            };
        }

        public void RequestProductInfo()
        {
            if (iapRequestAdapter != null)
            {
                iapRequestAdapter.Call("requestProductInfo", AppManager.debugMode, appId);
            }
        }

        /// <summary>
        /// Parses a product-info result and refreshes each matching catalogue product, skipping
        /// store IDs that map to no IAP product. Any exception, such as a malformed message or a
        /// missing product list, is logged and swallowed.
        /// </summary>
        public void CommandResponse(string response)
        {
            try
            {
                IapResponse.Response responseMessage = JsonUtility.FromJson<IapResponse.Response>(response);

                LogMon.Log("<b>OneStoreIAPModule.CommandResponse() : </b>\n" + responseMessage);

                // SystemLog
                SystemLogRequest.Send2(Guid.Empty, Network.NetworkSystemLogLevel.Debug, "IAP.OneStore.CommandResponse",
                    string.Empty, "Response", response, "Data", responseMessage.ToString());

                for (int i = 0; i < responseMessage.result.product.Count; ++i)
                {
                    IapResponse.Product product = responseMessage.result.product[i];
                    var iapProduct = GetModuleProduct(product.id);
                    if (iapProduct == null)
                        continue;

                    iapProduct.available = product.purchasability;
                    iapProduct.localizedTitle = product.name;
                    // currencyCode holds the won symbol rather than an ISO code, so price 1100
                    // gives the string "₩ 1100".
                    iapProduct.currencyCode = "₩";
                    iapProduct.localizedPrice = (decimal)product.price;
                    iapProduct.localizedPriceString = iapProduct.currencyCode + " " + product.price;
                    iapProduct.isPurchased = false; // OneStore는 소비형 아이템은 항상 판매가능, 지속형 아이템은 판매성 여부가 존재 
                }
            }
            catch (Exception exception)
            {
                LogMon.LogException(exception);
                LogMon.LogError("<b>OneStoreIAPModule.CommandResponse() error : Exception thrown, Response (" + response + ") !!!</b>");
            }
        }

        /// <summary>
        /// Only writes the parsed error to the Unity console; nothing is forwarded to IAPManager.
        /// </summary>
        public void CommandError(string message)
        {
            Debug.Log("--------------------------------------------------------");
            Debug.Log("[UNITY] CommandError >>> " + message);
            Debug.Log("--------------------------------------------------------");
            IapError.Error obj = JsonUtility.FromJson<IapError.Error>(message);
            Debug.Log(">>> " + obj.ToString());
            Debug.Log("--------------------------------------------------------");
        }

        /// <summary>
        /// Handles a payment result. With confirmFromServer each product becomes a transaction
        /// sharing the result's txid and receipt and goes to SuccessPurchase; otherwise a
        /// verifyReceipt call is made on the adapter instead.
        /// </summary>
        public void PaymentResponse(string response)
        {
            try
            {
                IapResponse.Response arg = JsonUtility.FromJson<IapResponse.Response>(response);
                LogMon.Log("<b>OneStoreIAPModule.PaymentResponse() : </b>\n" + arg);

                // SystemLog
                SystemLogRequest.Send2(Guid.Empty, Network.NetworkSystemLogLevel.Debug, "IAP.OneStore.PaymentResponse",
                    string.Empty, "Response", response, "Data", arg.ToString());

                // "0000" is the only code treated as success; anything else is logged and dropped
                // without reporting a failure.
                if ("0000" != arg.result.code) {
                    LogMon.LogError("<b>OneStoreIAPModule.PaymentResponse() error : not success code, Code (" + arg.result.code + "), Response (" + response + ") !!!</b>");
                    return;
				}

				if (arg.result.product.Count == 0)
				{
					LogMon.LogError("<b>OneStoreIAPModule.PaymentResponse() error : no product, Response (" + response + ") !!!</b>");
					return;
				}

                if (confirmFromServer)
                {
					for (int i = 0; i < arg.result.product.Count; ++i)
					{
						// 완료 처리
						IapResponse.Product product = arg.result.product[i];
						IAPTransaction transaction = FromProduct(product, arg.result.txid, arg.result.receipt);
						SuccessPurchase(transaction);
					}
				}
				else if (iapRequestAdapter != null)
				{
					iapRequestAdapter.Call("verifyReceipt", appId, arg.result.txid, arg.result.receipt);
				}
			}
            catch (Exception exception)
            {
                LogMon.LogException(exception);
                LogMon.LogError("<b>OneStoreIAPModule.PaymentResponse() error : Exception thrown, Response (" + response + ") !!!</b>");
            }
        }

        /// <summary>
        /// Resumes the network API when present, then reports the failure, treating requestId as a
        /// store product ID mapped back to the IAP ID.
        /// </summary>
        public void PaymentError(string message)
        {
            if (NetworkManager.instance && NetworkManager.instance.api)
            {
                NetworkManager.instance.api.ResumeNetwork();
            }

            IapError.Error obj = JsonUtility.FromJson<IapError.Error>(message);
            FailedPurchase(string.Empty, productMapper.ModuleToIAP(obj.requestId), obj.errorMessage);
        }

        /// <summary>
        /// Each verified product becomes a transaction through the receipt overload and goes to
        /// SuccessPurchase; an empty list is logged but not reported as a failure.
        /// </summary>
        public void ReceiptVerificationResponse(string result)
        {
            try
            {
                IapVerifyReceipt.VerifyReceipt arg = JsonUtility.FromJson<IapVerifyReceipt.VerifyReceipt>(result);
                LogMon.Log("<b>OneStoreIAPModule.ReceiptVerificationResponse() : </b>\n" + arg);

                // SystemLog
                SystemLogRequest.Send2(Guid.Empty, Network.NetworkSystemLogLevel.Debug, "IAP.OneStore.ReceiptVerificationResponse",
                    string.Empty, "Response", result, "Data", arg.ToString());

                if (arg.product.Count == 0)
                {
                    LogMon.LogError("<b>OneStoreIAPModule.ReceiptVerificationResponse() error : no product, Result (" + result + ") !!!</b>");
                }

                for (int i = 0; i < arg.product.Count; ++i)
                {
                    // 완료 처리
                    IapVerifyReceipt.Product product = arg.product[i];
                    IAPTransaction transaction = FromProduct(product);
                    if (!SuccessPurchase(transaction))
                    {
                    }
                }
            }
            catch (Exception exception)
            {
                LogMon.LogException(exception);
                LogMon.LogError("<b>OneStoreIAPModule.ReceiptVerificationResponse() error : Exception thrown, Response (" + result + ") !!!</b>");
            }
        }

        /// <summary>
        /// Same handling as PaymentError: resume the network, then report the failure through
        /// FailedPurchase.
        /// </summary>
        public void ReceiptVerificationError(string message)
        {
            if (NetworkManager.instance && NetworkManager.instance.api)
            {
                NetworkManager.instance.api.ResumeNetwork();
            }

            IapError.Error obj = JsonUtility.FromJson<IapError.Error>(message);
            FailedPurchase(string.Empty, productMapper.ModuleToIAP(obj.requestId), obj.errorMessage);
        }
    }
}
