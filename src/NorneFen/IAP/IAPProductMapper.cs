/*
 * Translates product ids between IAPManager's productList and a module's own ids through a list of
 * pairs, matched ignoring case. When useMapper is false, both directions return the id unchanged.
 * An id with no pair gives an empty string. SetupFromManager keeps the pairs in step with the
 * manager: it adds a pair for each new product, orders pairs like the manager's list, and removes
 * pairs whose product is gone or moves them to the end.
 */
using System;
using System.Collections.Generic;
using NorneFen.IAP;
using UnityEngine;

namespace NorneFen.IAP
{
	[Serializable]
	public class IAPProductMapper
	{
		public bool useMapper;

		[HideInInspector] public List<Product> productList = new List<Product>();	//모든 모듈 IAP의 productId를 각각 다른 모듈 productId에 매핑

		public IAPProductMapper() {
		}

		#region Convert
		/// <summary>
		/// IAP -> 모듈
		/// </summary>
		public string IAPToModule(string productId)
		{
			if (!useMapper)
			{
				return productId;
			}

			for (int i = 0; i < productList.Count; i++)
			{
				// The first matching pair wins; later pairs with the same id are never reached.
				if (productList[i].iapProductId.Equals(productId, StringComparison.OrdinalIgnoreCase))
				{
					return productList[i].moduleProductId;
				}
			}
			return string.Empty;
		}

		/// <summary>
		/// 모듈 -> IAP
		/// </summary>
		public string ModuleToIAP(string productId) {
			if (!useMapper) {
				return productId;
			}

			for (int i = 0; i < productList.Count; i++)
			{
				if (productList[i].moduleProductId.Equals(productId, StringComparison.OrdinalIgnoreCase))
				{
					return productList[i].iapProductId;
				}
			}
			return string.Empty;
		}
		#endregion //Convert

		#region Product
		public void SetupFromManager(bool removeUnreferrenced = false) {
			if (!IAPManager.instance)
				return;
			List<IAPProduct> rawProductList = IAPManager.instance.productList;

			//Manager에 있는 productId를 모듈 productId 리스트에 넣는다
			for (int i = 0; i < rawProductList.Count; i++) {
				IAPProduct product = rawProductList[i];
				Product mapperProduct = productList.Find(x => x.iapProductId.Equals(product.productId, StringComparison.OrdinalIgnoreCase));

				if (mapperProduct == null) {
					mapperProduct = new Product(product.productId, string.Empty);	//모듈 productId는 가능한 수정하지 않는다, 처음에 빈 String으로 설정
					productList.Add(mapperProduct);
				}

				// Example: manager [A, B] and pairs [C, B] give B order 1 and a new pair A order
				// 0; the second loop gives C order 2, so Sort yields A, B, C.
				mapperProduct.order = i;
			}

			//Manager에서 없는 productId의 경우 모듈 productId를 지웁니다
			for (int i = 0; i < productList.Count; i++) {
				Product mapperProduct = productList[i];
				IAPProduct product = rawProductList.Find(x => x.productId.Equals(mapperProduct.iapProductId, StringComparison.OrdinalIgnoreCase));

				if (product == null) {
					if (removeUnreferrenced) {
						// The i-- keeps the loop from skipping the entry that shifts into this
						// slot.
						productList.RemoveAt(i--);
					} else {
						// Setting order to the manager's count sorts unreferenced pairs after
						// every live product.
						mapperProduct.order = rawProductList.Count;
					}
				}
			}

			productList.Sort();
		}
		#endregion //Product

		#region Mapper Class
		[Serializable]
		public class Product : IComparable
		{
			public string iapProductId;
			public string moduleProductId;
			public int order;	//프로덕션 IAP 순서

			public Product(string iapProductId, string moduleProductId)
			{
				this.iapProductId = iapProductId;
				this.moduleProductId = moduleProductId;
			}

			public int CompareTo(object obj)
			{
				// Sorts ascending by order.
				return this.order - (obj as Product).order;
			}
		}
		#endregion //Mapper Class
	}
}
