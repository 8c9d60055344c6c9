// Stand-in for Unity IAP's UnityEngine.Purchasing.ProductCollection: the products the store knows,
// as IStoreController.products gives them.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public class ProductCollection
	{
		private readonly Product[] mAll;

		internal ProductCollection(List<Product> products)
		{
			mAll = products.ToArray();
		}

		public Product[] all
		{
			get { return mAll; }
		}
	}
}
