/*
 * Describes one purchasable product. Its serialized fields identify it and hold its observers,
 * while the properties carry store details such as price, currency and availability. IAPManager
 * indexes products by productId and calls the first non-null observer on purchase.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace NorneFen.IAP //@
{
	[Serializable]
	public class IAPProduct : IDataContainer
	{
		#region product
		public bool available { get; set; }
		public string localizedTitle { get; set; }
		public string localizedDescription { get; set; }
		public string currencyCode { get; set; }
		public decimal localizedPrice { get; set; }
		public string localizedPriceString { get; set; }
		public bool isPurchased { get; set; }
		#endregion //product
		 
		public string productId;
		public string moduleProductId;
		[Localization]public string productName;
		[IAPCategory]public string productCategory;
		public IAPProductType productType;
		/// <summary>
		/// observer는 IIAPProductObserver를 invoke 대상 MonoBehaviour이어도 괜찮습니다
		/// </summary>
		public List<IIAPProductObserver> productObserverList = new List<IIAPProductObserver>();
		/// <summary>
		/// Static, so every product shares one buffer, cleared at the start of each ToString.
		/// </summary>
		static StringBuilder sb = new StringBuilder();

		public override string ToString()
		{
			sb.Length = 0;
			// Output looks like "gem(O,(type) / title / desc / USD / price", with " (Purchased)"
			// appended when isPurchased is set.
			sb.Append(productId).Append("(").Append(available ? "O" : "X").Append(",").Append("(").Append(productType).Append(")").Append(" / ")
				.Append(localizedTitle).Append(" / ")
				.Append(localizedDescription).Append(" / ")
				.Append(currencyCode).Append(" / ")
				.Append(localizedPriceString);
			if (isPurchased)
			{
				sb.Append(" (Purchased)");
			}
			return sb.ToString();
		}
	}
}
