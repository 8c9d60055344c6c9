// Stand-in for Unity IAP's UnityEngine.Purchasing.ConfigurationBuilder: the products the game
// declares, with the module of the store that will sell them, for UnityPurchasing.Initialize.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public class ConfigurationBuilder
	{
		private readonly StandardPurchasingModule mModule;
		private readonly List<ProductDefinition> mProducts = new List<ProductDefinition>();

		private ConfigurationBuilder(StandardPurchasingModule module)
		{
			mModule = module;
		}

		public static ConfigurationBuilder Instance(StandardPurchasingModule module)
		{
			return new ConfigurationBuilder(module);
		}

		internal StandardPurchasingModule module
		{
			get { return mModule; }
		}

		internal List<ProductDefinition> products
		{
			get { return mProducts; }
		}

		/// <summary>Declares a product; its id in the store is the same id. A repeated id is ignored.</summary>
		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			if (!mProducts.Exists(x => x.id == id))
				mProducts.Add(new ProductDefinition(id, id, type));
			return this;
		}
	}
}
