// Stand-in for Unity IAP's UnityEngine.Purchasing.Product: a product of the store, with what the
// store says of it and, once bought, the receipt and transaction of the purchase.
namespace UnityEngine.Purchasing
{
	public class Product
	{
		internal Product(ProductDefinition definition, ProductMetadata metadata, bool availableToPurchase)
		{
			this.definition = definition;
			this.metadata = metadata;
			this.availableToPurchase = availableToPurchase;
		}

		public ProductDefinition definition { get; private set; }

		public ProductMetadata metadata { get; private set; }

		public bool availableToPurchase { get; private set; }

		/// <summary>The id of the last purchase of this product; null before one.</summary>
		public string transactionID { get; internal set; }

		/// <summary>The receipt of the purchase; null when the product is not owned.</summary>
		public string receipt { get; internal set; }

		public bool hasReceipt
		{
			get { return !string.IsNullOrEmpty(receipt); }
		}
	}
}
