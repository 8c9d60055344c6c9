/*
 * Coordinates in-app purchases. OnPostAwake picks the first enabled IAPModule from moduleList,
 * indexes productList by productId and indexes currencyList by currency code. Start initializes
 * that module and either restores transactions at once or, when restorePurchaseAfterLogin is set,
 * waits for the LoginManager login callback. A purchase starts in PlayPurchase, which records an
 * IAPHistory and hands the product to the module; the module later calls CompletePurchase, which
 * passes the product to the first non-null observer and records the outcome. Failures end the
 * "IAP" waiting dialog and show an error dialog, a popup or a log line.
 */
using System;
using System.Collections.Generic;
using NorneFen.UI;
using NorneFen.Network;
using UnityEngine;

namespace NorneFen.IAP //@
{
	/// <summary>
	/// IAP : In App Purchase
	/// Restore means Login
	/// https://developer.apple.com/library/iaptg.html
	/// </summary>
	public class IAPManager : ManagerBase<IAPManager>
	{
		/// <summary>
		/// Set in OnPostAwake to the first entry of moduleList whose isEnabled is true; left as
		/// serialized if none is enabled.
		/// </summary>
		[IAPModule] public IAPModule activeModule;
		[EditorButton("SetupModules", "", "", false, 0f, true, true)] public bool setupModules;
		[EditorButton("SetupCurrencyInfo", "", "", false, 0f, true, true)] public bool setupCurrencyInfo;
		/// <summary>
		/// When true, OnLoggedIn restores transactions on login; when false, Start restores once
		/// right after the module initializes.
		/// </summary>
		public bool restorePurchaseAfterLogin = true;
		public bool showErrorMessage = true;
		public bool showWaitingDialog = true;
		/// <summary>
		/// Passed to DialogManager.StartWaiting for the "IAP" waiting dialog opened by
		/// PlayPurchase.
		/// </summary>
		public float maxWaitingTime = 3.0f;
		/// <summary>
		/// An empty title hides the dialog title; an empty initialize or purchase message
		/// suppresses that error entirely.
		/// </summary>
		[Localization]public string errorDialogTitle = "Dialog/Error/Title";
		[Localization]public string errorDialogButtonClose = "Button/Close";
		[Localization]public string initializeFailureMessage = "Dialog/Error/IAP/Intialize";
		[Localization]public string purchaseFailureMessage = "Dialog/Error/IAP/Purchase";
		[Localization]public string restoreFailureMessage = "Dialog/Error/IAP/RestoreIAP";
		[AdvancedList("", true)] public List<IAPModule> moduleList = new List<IAPModule>();
		[AdvancedList("", true)] public List<string> categoryList = new List<string>();
		[AdvancedList("", true)] public List<IAPProduct> productList = new List<IAPProduct>();
		/// <summary>
		/// Filled in OnPostAwake from productList, skipping empty ids; keys compare
		/// case-sensitively, unlike the case-insensitive match in GetHistory.
		/// </summary>
		Dictionary<string, IAPProduct> mProductDict = new Dictionary<string, IAPProduct>();

		/// <summary>
		/// Tab-separated rows parsed by SetupCurrencyInfo: country, currency name, currency code,
		/// symbol, and a fifth column that SetupCurrencyInfo does not read.
		/// </summary>
		public string importCurrencies = 
		"Albania\tLek\tALL\tLek\t4c, 65, 6b\n" +
		"Afghanistan\tAfghani\tAFN\t؋\t60b\n" +
		"Argentina\tPeso\tARS\t$\t24\n" +
		"Aruba\tGuilder\tAWG\tƒ\t192\n" +
		"Australia\tDollar\tAUD\t$\t24\n" +
		"Azerbaijan\tManat\tAZN\t₼\t20bc\n" +
		"Bahamas\tDollar\tBSD\t$\t24\n" +
		"Barbados\tDollar\tBBD\t$\t24\n" +
		"Belarus\tRuble\tBYR\tp.\t70, 2e\n" +
		"Belize\tDollar\tBZD\tBZ$\t42, 5a, 24\n" +
		"Bermuda\tDollar\tBMD\t$\t24\n" +
		"Bolivia\tBoliviano\tBOB\t$b\t24, 62\n" +
		"Bosnia and Herzegovina\tConvertible Marka\tBAM\tKM\t4b, 4d\n" +
		"Botswana\tPula\tBWP\tP\t50\n" +
		"Bulgaria\tLev\tBGN\tлв\t43b, 432\n" +
		"Brazil\tReal\tBRL\tR$\t52, 24\n" +
		"Brunei\tDarussalam Dollar\tBND\t$\t24\n" +
		"Cambodia\tRiel\tKHR\t៛\t17db\n" +
		"Canada\tDollar\tCAD\t$\t24\n" +
		"Cayman\tDollar\tKYD\t$\t24\n" +
		"Chile\tPeso\tCLP\t$\t24\n" +
		"China\tYuan Renminbi\tCNY\t¥\ta5\n" +
		"Colombia\tPeso\tCOP\t$\t24\n" +
		"Costa Rica\tColon\tCRC\t₡\t20a1\n" +
		"Croatia\tKuna\tHRK\tkn\t6b, 6e\n" +
		"Cuba\tPeso\tCUP\t₱\t20b1\n" +
		"Czech Republic\tKoruna\tCZK\tKč\t4b, 10d\n" +
		"Denmark\tKrone\tDKK\tkr\t6b, 72\n" +
		"Dominican Republic\tPeso\tDOP\tRD$\t52, 44, 24\n" +
		"Caribbean\tDollar\tXCD\t$\t24\n" +
		"Egypt\tPound\tEGP\t£\ta3\n" +
		"El Salvador\tColon\tSVC\t$\t24\n" +
		"Estonia\tKroon\tEEK\tkr\t6b, 72\n" +
		"Euro Member\tEuro\tEUR\t€\t20ac\n" +
		"Falkland Islands\tPound\tFKP\t£\ta3\n" +
		"Fiji\tDollar\tFJD\t$\t24\n" +
		"Georgia\tLari\tGEL\t₾\t20be\n" +
		"Ghana\tCedis\tGHC\t¢\ta2\n" +
		"Gibraltar\tPound\tGIP\t£\ta3\n" +
		"Guatemala\tQuetzal\tGTQ\tQ\t51\n" +
		"Guernsey\tPound\tGGP\t£\ta3\n" +
		"Guyana\tDollar\tGYD\t$\t24\n" +
		"Honduras\tLempira\tHNL\tL\t4c\n" +
		"Hong Kong\tDollar\tHKD\t$\t24\n" +
		"Hungary\tForint\tHUF\tFt\t46, 74\n" +
		"Iceland\tKrona\tISK\tkr\t6b, 72\n" +
		"India\tRupee\tINR\t₹\t20B9\n" +
		"Indonesia\tRupiah\tIDR\tRp\t52, 70\n" +
		"Iran\tRial\tIRR\t﷼\tfdfc\n" +
		"Isle of Man\tPound\tIMP\t£\ta3\n" +
		"Israel\tShekel\tILS\t₪\t20aa\n" +
		"Jamaica\tDollar\tJMD\tJ$\t4a, 24\n" +
		"Japan\tYen\tJPY\t¥\ta5\n" +
		"Jersey\tPound\tJEP\t£\ta3\n" +
		"Kazakhstan\tTenge\tKZT\tлв\t43b, 432\n" +
		"Korea (North)\tWon\tKPW\t₩\t20a9\n" +
		"Korea (South)\tWon\tKRW\t₩\t20a9\n" +
		"Kyrgyzstan\tSom\tKGS\tлв\t43b, 432\n" +
		"Laos\tKip\tLAK\t₭\t20ad\n" +
		"Latvia\tLat\tLVL\tLs\t4c, 73\n" +
		"Lebanon\tPound\tLBP\t£\ta3\n" +
		"Liberia\tDollar\tLRD\t$\t24\n" +
		"Lithuania\tLitas\tLTL\tLt\t4c, 74\n" +
		"Macedonia\tDenar\tMKD\tден\t434, 435, 43d\n" +
		"Malaysia\tRinggit\tMYR\tRM\t52, 4d\n" +
		"Mauritius\tRupee\tMUR\t₨\t20a8\n" +
		"Mexico\tPeso\tMXN\t$\t24\n" +
		"Mongolia\tTughrik\tMNT\t₮\t20ae\n" +
		"Mozambique\tMetical\tMZN\tMT\t4d, 54\n" +
		"Namibia\tDollar\tNAD\t$\t24\n" +
		"Nepal\tRupee\tNPR\t₨\t20a8\n" +
		"Netherlands\tAntilles Guilder\tANG\tƒ\t192\n" +
		"New Zealand\tDollar\tNZD\t$\t24\n" +
		"Nicaragua\tCordoba\tNIO\tC$\t43, 24\n" +
		"Nigeria\tNaira\tNGN\t₦\t20a6\n" +
		"Norway\tKrone\tNOK\tkr\t6b, 72\n" +
		"Oman\tRial\tOMR\t﷼\tfdfc\n" +
		"Pakistan\tRupee\tPKR\t₨\t20a8\n" +
		"Panama\tBalboa\tPAB\tB/.\t42, 2f, 2e\n" +
		"Paraguay\tGuarani\tPYG\tGs\t47, 73\n" +
		"Peru\tNuevo Sol\tPEN\tS/.\t53, 2f, 2e\n" +
		"Philippines\tPeso\tPHP\t₱\t20b1\n" +
		"Poland\tZloty\tPLN\tzł\t7a, 142\n" +
		"Qatar\tRiyal\tQAR\t﷼\tfdfc\n" +
		"Romania\tNew Leu\tRON\tlei\t6c, 65, 69\n" +
		"Russia\tRuble\tRUB\t₽\t20bd\n" +
		"Saint Helena\tPound\tSHP\t£\ta3\n" +
		"Saudi Arabia\tRiyal\tSAR\t﷼\tfdfc\n" +
		"Serbia\tDinar\tRSD\tДин.\t414, 438, 43d, 2e\n" +
		"Seychelles\tRupee\tSCR\t₨\t20a8\n" +
		"Singapore\tDollar\tSGD\t$\t24\n" +
		"Solomon Islands\tDollar\tSBD\t$\t24\n" +
		"Somalia\tShilling\tSOS\tS\t53\n" +
		"South Africa\tRand\tZAR\tS\t52\n" +
		"Sri Lanka\tRupee\tLKR\t₨\t20a8\n" +
		"Sweden\tKrona\tSEK\tkr\t6b, 72\n" +
		"Switzerland\tFranc\tCHF\tCHF\t43, 48, 46\n" +
		"Suriname\tDollar\tSRD\t$\t24\n" +
		"Syria\tPound\tSYP\t£\ta3\n" +
		"Taiwan\tNew Dollar\tTWD\tNT$\t4e, 54, 24\n" +
		"Thailand\tBaht\tTHB\t฿\te3f\n" +
		"Trinidad and Tobago\tDollar\tTTD\tTT$\t54, 54, 24\n" +
		"Turkey\tLira\tTRL\t₺\t20ba\n" +
		"Tuvalu\tDollar\tTVD\t$\t24\n" +
		"Ukraine\tHryvna\tUAH\t₴\t20b4\n" +
		"United Kingdom\tPound\tGBP\t£\ta3\n" +
		"United States\tDollar\tUSD\t$\t24\n" +
		"Uruguay\tPeso\tUYU\t$U\t24, 55\n" +
		"Uzbekistan\tSom\tUZS\tлв\t43b, 432\n" +
		"Venezuela\tBolivar Fuerte\tVEF\tBs\t42, 73\n" +
		"Viet Nam\tDong\tVND\t₫\t20ab\n" +
		"Yemen\tRial\tYER\t﷼\tfdfc\n" +
		"Zimbabwe\tDollar\tZWD\tZ$\t5a, 24";
		/// <summary>
		/// OnPostAwake reads this list, not importCurrencies, so edits to the text only count after
		/// SetupCurrencyInfo runs again.
		/// </summary>
		public List<CurrencyInfo> currencyList = new List<CurrencyInfo>();
		Dictionary<string, CurrencyInfo> mCurrencyDict = new Dictionary<string, CurrencyInfo>();
		/// <summary>
		/// Holds every recorded purchase attempt; nothing in this class removes entries, and
		/// OnDrawAdmin lists them oldest first.
		/// </summary>
		List<IAPHistory> mHistoryList = new List<IAPHistory>();

		/// <summary>
		/// Shared buffer returned by GetProductIds; each call clears and refills the same list, so
		/// an earlier result held by a caller changes too.
		/// </summary>
		static List<string> mProductIdList = new List<string>();
		static List<string> mCategoryList = new List<string>();

		#region Manager
		/// <summary>
		/// Rebuilds moduleList from every IAPModule under this object, inactive children included
		/// because of the true argument.
		/// </summary>
		public void SetupModules()
		{
			moduleList.Clear();
			GetComponentsInChildren<IAPModule>(true, moduleList);
		}

		public static List<IAPModule> GetModules()
		{
			// Returns null when no instance exists; IAPModuleAttribute draws its choices from
			// here.
			return (IAPManager.instance) ? IAPManager.instance.moduleList : null;
		}

		/// <summary>
		/// Returns ids in productList order with empty ids skipped; with no instance it returns the
		/// empty shared list, not null.
		/// </summary>
		public static List<string> GetProductIds()
		{
			mProductIdList.Clear();
			if (!IAPManager.instance)
				return mProductIdList;
			for (int i = 0; i < instance.productList.Count; i++)
			{
				if (!String.IsNullOrEmpty(instance.productList[i].productId))
				{
					mProductIdList.Add(instance.productList[i].productId);
				}
			}
			return mProductIdList;
		}

		public static List<string> GetCategories()
		{
			return (IAPManager.instance) ? IAPManager.instance.categoryList : null;
		}

		public override void OnPostAwake()
		{
			base.OnPostAwake();
			// List order decides: the first enabled module wins and any later enabled ones are
			// ignored.
			foreach (var module in moduleList)
			{
				if (module.isEnabled)
				{
					activeModule = module;
					break;
				}
			}

			for (int i = 0; i < productList.Count; i++)
			{
				if (String.IsNullOrEmpty(productList[i].productId))
					continue;
				// Dictionary.Add throws ArgumentException if two products share a productId.
				mProductDict.Add(productList[i].productId, productList[i]);
			}
			SetupCurrencyDict();
		}

		protected virtual void Start()
		{
			// With no enabled module, or when InitializeModule returns false, Start returns before
			// registering OnLoggedIn, so logins then never trigger a restore.
			if (activeModule && activeModule.isEnabled)
			{
				activeModule.gameObject.SetActive(true);
				activeModule.enabled = true;
				if (!activeModule.InitializeModule())
				{
					LogMon.LogError("IAPManager.Start() error : Module (" + activeModule.moduleName + ") InitializeModule() failed !!!");
					return;
				}
				// Without login-driven restore, transactions are restored once here, only after a
				// successful initialization.
				if (!restorePurchaseAfterLogin)
					activeModule.RestoreTransactions();
			}
			else
			{
				return;
			}
			LoginManager.instance.AddLoginDelegate(OnLoggedIn);
		}

		protected virtual void OnDestroy()
		{
			// Runs even when Start returned early and OnLoggedIn was never added.
			LoginManager.instance.RemoveLoginDelegate(OnLoggedIn);
		}

		public virtual void OnErrorMessage(string errorMessage)
		{
			// With showErrorMessage off the message only goes to the error log.
			if (!showErrorMessage)
			{
				LogMon.LogError(errorMessage);
				return;
			}
			var commonDlg = DialogManager.instance.OpenCommonDialog();
			if (commonDlg)
			{
				if (String.IsNullOrEmpty(errorDialogTitle))
				{
					commonDlg.showTitle = false;
				}
				else
				{
					commonDlg.showTitle = true;
					commonDlg.title = errorDialogTitle;
				}

				commonDlg.text = errorMessage;
				commonDlg.AddLabelButton(errorDialogButtonClose);
			}
			else
			{
				// Used when OpenCommonDialog yields no dialog; the title and close button settings
				// do not apply to this popup.
				UIManager.instance.AddPopupMessage(errorMessage);
			}
		}

		public void OnInitializeFailed(string error)
		{
			if (!String.IsNullOrEmpty(initializeFailureMessage))
			{
				// The module's error text is passed as the single format argument of the localized
				// message.
				OnErrorMessage(LocalizationManager.instance.Format(initializeFailureMessage, new object[] { error }));
			}
		}

		public void OnPurchaseFailed(string error)
		{
			if (DialogManager.instance)
			{
				// Closes the waiting dialog opened by PlayPurchase before the error is shown.
				DialogManager.instance.EndWaiting("IAP");
			}
			if (!String.IsNullOrEmpty(purchaseFailureMessage))
			{
				OnErrorMessage(LocalizationManager.instance.Format(purchaseFailureMessage, new object[] { error }));
			}
		}

		public void RestoreIAP()
		{
			// A call on any other copy is forwarded to the singleton, so only the instance holding
			// the initialized module restores.
			if (ManagerBase<IAPManager>.instance != this)
			{
				ManagerBase<IAPManager>.instance.RestoreIAP();
				return;
			}

			if (activeModule && activeModule.isEnabled)
			{
				activeModule.RestoreTransactions();
			}
			else
			{
                // Unlike the initialize and purchase paths, restoreFailureMessage goes straight to
                // OnErrorMessage, without Format and without an empty check.
                OnErrorMessage(restoreFailureMessage);
			}
		}
		#endregion //Manager

		#region Login
		protected virtual void OnLoggedIn(LoginUser loginUser)
		{
			// All three conditions must hold; with restorePurchaseAfterLogin off, Start has
			// already restored once.
			if (activeModule && activeModule.isEnabled && restorePurchaseAfterLogin)
			{
				activeModule.RestoreTransactions();
			}
		}
		#endregion //Login

		#region Product
		//Called in a IAPModule's CompletePurchase()
		public bool CompletePurchase(IAPHistory history, IAPProduct product)
		{
			//Observer가 등록된 API를 Invoke 하고, return true면 true를 return 한다
			if (DialogManager.instance)
			{
				// The waiting dialog ends before observers run, whatever the outcome.
				DialogManager.instance.EndWaiting("IAP");
			}
			IIAPProductObserver listener = null;
			// Only the first non-null observer is called; listener stays null only when the list
			// is empty or every entry is null.
			for (int i = 0; i < product.productObserverList.Count; i++)
			{
				listener = product.productObserverList[i];
				if (listener != null)
					break;
			}
			if (listener == null)
			{
				LogMon.LogError("IAPManager.ProcessPurchase() error : can't find IAPProductObserver(" + product.productId + ") !!!");
				// No status is added to the history when no observer is found.
				return false;
			}
			// The observer's result decides whether ObserverFailure or Sucess is appended to the
			// history, and the same bool goes back to the calling module.
			if (!listener.OnPurchaseProduct(product, history.transaction))
			{
				history.statusList.Add(IAPHistoryStatus.ObserverFailure);
				LogMon.LogWarning("IAPManager.ProcessPurchase() warning : IAPProductObserver.OnPurchaseProduct() failed (" + product.productId + ") !!!");
				return false;
			}
			history.statusList.Add(IAPHistoryStatus.Sucess);
			return true;
		}

		public IAPProduct GetProduct(string productId)
		{
			IAPProduct product;
			// Case-sensitive lookup; unknown ids give null.
			if (!mProductDict.TryGetValue(productId, out product))
				return null;
			return product;
		}

		public void RegisterObserver(string productId, IIAPProductObserver observer)
		{
			var product = GetProduct(productId);
			if (product == null)
			{
				LogMon.LogError("IAPManager.RegisterObserver() error : can't find product(" + productId + ") !!!");
				return;
			}
			// Duplicates are not checked, so the same observer can be added twice.
			product.productObserverList.Add(observer);
		}

		public void UnregisterObserver(string productId, IIAPProductObserver observer)
		{
			var product = GetProduct(productId);
			if (product == null)
			{
				LogMon.LogError("IAPManager.UnregisterObserver() error : can't find product(" + productId + ") !!!");
				return;
			}
			// List.Remove drops only the first matching entry.
			product.productObserverList.Remove(observer);
		}

		public void PlayPurchase(string productId)
		{
			// The waiting dialog opens before any check, so each early return below has to end it
			// again.
			if (showWaitingDialog && DialogManager.instance)
			{
				DialogManager.instance.StartWaiting("IAP", maxWaitingTime);
			}
			LogMon.Log("<b>IAPManager.PlayPurchase() : " + productId + "</b>");
			// The history is recorded before the product lookup, so attempts on unknown ids still
			// appear in the admin list.
			var history = new IAPHistory(productId, IAPHistoryStatus.WaitingIAP);
			mHistoryList.Add(history);
			// Logs the attempt through SystemLogRequest with the new history id and the product
			// id.
			SystemLogRequest.Send2(LoginManager.instance.selfUserId, NetworkSystemLogLevel.Information, "IAP.Try", string.Empty, new string[] { "HistoryId", history.historyId, "ProductId", productId });

			//상품을 찾습니다
			IAPProduct product = GetProduct(productId);
			if (product == null)
			{
				if (DialogManager.instance)
				{
					DialogManager.instance.EndWaiting("IAP");
				}
				LogMon.LogError("IAPManager.PlayPurchase() error : can't find product(" + productId + ") !!!");
				return;
			}

			//유일한 상품의 각 채널에서 구매
			if (!activeModule)
			{
				if (DialogManager.instance)
				{
					DialogManager.instance.EndWaiting("IAP");
				}
				LogMon.LogError("IAPManager.PlayPurchase() error : no active module !!!");
				return;
			}
			if (activeModule.isEnabled)
			{
				// The module gets the IAPProduct itself; completion comes back later through
				// CompletePurchase.
				activeModule.PlayPurchase(product);
			}
		}
		#endregion //Product

		#region Admin
		public override bool hasAdminContent
		{
			get { return true; }
		}

		public override void OnDrawAdmin()
		{
			base.OnDrawAdmin();

			if (activeModule)
			{
				UnityGUI.Label("======== " + activeModule.moduleName + " ========");
				activeModule.OnDrawAdmin();
			}
			UnityGUI.Label("======== History ========");
			// Each entry is rendered by IAPHistory.ToString, oldest first.
			for (int i = 0; i < mHistoryList.Count; i++)
			{
				UnityGUI.Label(mHistoryList[i].ToString());
			}
			UnityGUI.Label("======== Products ========");
			for (int i = 0; i < productList.Count; i++)
			{
				UnityGUI.Label(productList[i].ToString());
			}
			UnityGUI.Label("--------------------------");
			// Lists the products a second time, each line prefixed with an asterisk.
			for (int i = 0; i < productList.Count; i++)
			{
				UnityGUI.Label("* " + productList[i].ToString());
			}
		}
        #endregion //Admin

        #region Currency
        public void SetupCurrencyInfo()
		{
			// Each row becomes one CurrencyInfo with the code moved first; the Canada row gives
			// code CAD, country Canada, currency Dollar, symbol $.
			var manys = importCurrencies.Split('\n');
			// Cleared first, so rerunning the parse replaces the list rather than appending to it.
			currencyList.Clear();
			for (int i = 0; i < manys.Length; i++)
			{
				var any = manys[i].Split('\t');
				// A row with fewer than four tab-separated fields makes any[3] throw
				// IndexOutOfRangeException.
				currencyList.Add(new CurrencyInfo(any[2], any[0], any[1], any[3]));
			}
		}

		void SetupCurrencyDict()
		{
			for (int i = 0; i < currencyList.Count; i++)
			{
				var curInfo = currencyList[i];
				// A later entry with the same code replaces an earlier one instead of throwing.
				if (mCurrencyDict.ContainsKey(curInfo.currencyCode))
				{
					mCurrencyDict[curInfo.currencyCode] = curInfo;
				}
				else
				{
					mCurrencyDict.Add(curInfo.currencyCode, curInfo);
				}
			}
		}

		public CurrencyInfo GetCurrencyInfo(string currencyCode)
		{
			CurrencyInfo curInfo;
			// A null code makes TryGetValue throw ArgumentNullException; an unknown code yields
			// null.
			if (mCurrencyDict.TryGetValue(currencyCode, out curInfo))
			{
				return curInfo;
			}
			return null;
		}

		public string GetCurrencySymbol(string currencyCode)
		{
			var curInfo = GetCurrencyInfo(currencyCode);
			// Unknown codes give an empty string rather than null.
			return curInfo == null ? String.Empty : curInfo.symbol;
		}

		/// <summary>
		/// Serializable so Unity stores currencyList entries with the component.
		/// </summary>
		[Serializable]
		public class CurrencyInfo
		{
			public string currencyCode;
			public string country;
			public string currency;
			public string symbol;
			public CurrencyInfo(string currencyCode, string country, string currency, string symbol)
			{
				this.currencyCode = currencyCode;
				this.country = country;
				this.currency = currency;
				this.symbol = symbol;
			}
		}
		#endregion //Currency

		#region History
		/// <summary>
		/// Searches newest to oldest for a history of this product, matched ignoring case, whose
		/// last status equals currentStatus, then appends nextStatus to it and returns it. If none
		/// matches, add true records and returns a new history, while add false returns null.
		/// Example: with h1 [WaitingIAP] and a newer h2 [WaitingIAP, Sucess], GetHistory("GEM",
		/// WaitingIAP, Sucess) skips h2 and extends h1.
		/// </summary>
		public IAPHistory GetHistory(string productId, IAPHistoryStatus currentStatus, IAPHistoryStatus nextStatus, bool add = true)	//Same productId, Same status, newer than nextStatus
		{
			IAPHistory history = null;
			for (int i = mHistoryList.Count - 1; i >= 0; i--)
			{
				history = mHistoryList[i];
				if (!history.productId.Equals(productId, StringComparison.OrdinalIgnoreCase))
					continue;
				if (history.currentStatus == currentStatus)
				{
					history.statusList.Add(nextStatus);
					return history;
				}
			}
			if (!add)
				return null;
			// The new record starts at nextStatus, since no earlier step for it was found.
			history = new IAPHistory(productId, nextStatus);
			mHistoryList.Add(history);
			return history;
		}
		#endregion //History
	}
}
