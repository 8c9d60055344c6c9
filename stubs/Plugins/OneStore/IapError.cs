// Stand-in for the ONE store IAP plugin's IapError: the failures the plugin sends as JSON to the
// game's CommandError, PaymentError and ReceiptVerificationError, in the shape JsonUtility reads
// them into. The plugin is Android-only and never runs in this player, so nothing sends them.
using System;

public class IapError
{
	[Serializable]
	public class Error
	{
		/// <summary>The id the request was made with (the product's id in the store, for a payment).</summary>
		public string requestId;
		public string errorMessage;

		public override string ToString()
		{
			return string.Format("RequestId ({0}), Error ({1})", requestId, errorMessage);
		}
	}
}
