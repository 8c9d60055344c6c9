// Stand-in for Unity IAP's UnityEngine.Purchasing.ProductDefinition: a product as the game
// declared it to ConfigurationBuilder: its id, its id in the store, and its type.
namespace UnityEngine.Purchasing
{
	public class ProductDefinition
	{
		public ProductDefinition(string id, string storeSpecificId, ProductType type)
		{
			this.id = id;
			this.storeSpecificId = storeSpecificId;
			this.type = type;
		}

		public string id { get; private set; }

		public string storeSpecificId { get; private set; }

		public ProductType type { get; private set; }
	}
}
