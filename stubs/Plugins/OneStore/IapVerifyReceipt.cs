// Stand-in for the ONE store IAP plugin's IapVerifyReceipt: the answer the plugin sends as JSON
// to the game's ReceiptVerificationResponse, in the shape JsonUtility reads it into: the products
// a verified receipt holds. The plugin is Android-only and never runs in this player, so nothing
// sends it.
using System;
using System.Collections.Generic;

public class IapVerifyReceipt
{
	[Serializable]
	public class VerifyReceipt
	{
		public List<Product> product = new List<Product>();

		public override string ToString()
		{
			return "Products (" + string.Join(", ", product.ConvertAll(x => x.ToString()).ToArray()) + ")";
		}
	}

	[Serializable]
	public class Product
	{
		/// <summary>The transaction id of the purchase.</summary>
		public string tid;
		public string product_id;

		public override string ToString()
		{
			return tid + " / " + product_id;
		}
	}
}
