// Stand-in for the ONE store IAP plugin's IapResponse: the answers the plugin sends as JSON to
// the game's CommandResponse and PaymentResponse, in the shape JsonUtility reads them into. The
// plugin is Android-only and never runs in this player, so nothing sends them.
using System;
using System.Collections.Generic;

public class IapResponse
{
	[Serializable]
	public class Response
	{
		public Result result;

		public override string ToString()
		{
			return "Result (" + result + ")";
		}
	}

	[Serializable]
	public class Result
	{
		/// <summary>"0000" when the request succeeded.</summary>
		public string code;
		public string txid;
		public string receipt;
		public List<Product> product = new List<Product>();

		public override string ToString()
		{
			return string.Format("Code ({0}), TxId ({1}), Receipt ({2}), Products ({3})", code, txid, receipt, string.Join(", ", product.ConvertAll(x => x.ToString()).ToArray()));
		}
	}

	[Serializable]
	public class Product
	{
		public string id;
		public string name;
		public double price;
		public bool purchasability;

		public override string ToString()
		{
			return string.Format("{0} / {1} / {2} / {3}", id, name, price, purchasability);
		}
	}
}
