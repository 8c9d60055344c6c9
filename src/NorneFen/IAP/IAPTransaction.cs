/*
 * Holds one store transaction: each instance gets a fresh purchaseId GUID, its strings start empty
 * rather than null, and moduleData is untyped.
 */
using System;

namespace NorneFen.IAP //@
{
	public class IAPTransaction
	{
		public string purchaseId = Guid.NewGuid().ToString();
		public string transactionId = String.Empty;
		public string productId = String.Empty;
		public string priceString = String.Empty;
		public string receipt = String.Empty;
		public string currency = String.Empty;
		public string storeId = String.Empty;
		public object moduleData;
	}
}
