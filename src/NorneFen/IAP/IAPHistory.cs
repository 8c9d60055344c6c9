/*
 * Records one purchase attempt for IAPManager: the product id, when it started, and each status it
 * passed through in order. It can also hold a transaction, a receipt, confirm error codes and a
 * free-text reason. IAPManager appends statuses as the purchase moves on, currentStatus reads the
 * last one, and ToString renders the whole record for the admin view.
 */
using System;
using System.Collections.Generic;
using NorneFen.Network;
using System.Text;

namespace NorneFen.IAP //@
{
	public class IAPHistory
	{
		/// <summary>
		/// A fresh GUID per record, independent of any store transaction id.
		/// </summary>
		public string historyId = Guid.NewGuid().ToString();
		public DateTime dateTime;
		public string productId;
		public string receipt;
		public List<IAPHistoryStatus> statusList = new List<IAPHistoryStatus>();
		public List<NetworkErrorCode> confirmErrorCodeList = new List<NetworkErrorCode>();
		public string reason;	//History 표시시 자세한 상황을 추가해 주세요
		public IAPTransaction transaction;

		public IAPHistory(string productId, IAPHistoryStatus status)
		{
			dateTime = Clock.Now;
			this.productId = productId;
			statusList.Add(status);
		}

		public IAPHistoryStatus currentStatus
		{
			// Falls back to WaitingIAP when the list is empty, although the constructor always adds
			// one status.
			get { return (statusList.Count == 0) ? IAPHistoryStatus.WaitingIAP : statusList[statusList.Count - 1]; }
		}

		/// <summary>
		/// Static, so every record shares one buffer; ToString resets its length before writing.
		/// </summary>
		static StringBuilder sb = new StringBuilder();
		public override string ToString()
		{
			sb.Length = 0;
			// Example output: "<time> : gem(tx1)\nR(data)\nWaitingIAP->Sucess\nerrA,errB\nreason".
			// The transaction id, receipt, status, error and reason parts are each left out when
			// they are absent or empty.
			sb.Append(dateTime).Append(" : ").Append(String.IsNullOrEmpty(productId) ? "<null>" : productId);
			if (transaction != null && transaction.transactionId != null)
			{
				sb.Append("(").Append(transaction.transactionId).Append(")");
			}
			if (!String.IsNullOrEmpty(receipt))
			{
				sb.Append("\nR(").Append(receipt).Append(")");
			}
			for (int i = 0; i < statusList.Count; i++)
			{
				if (i == 0)
				{
					sb.Append("\n");
				}
				else
				{
					sb.Append("->");
				}
				sb.Append(statusList[i]);
			}
			for (int i = 0; i < confirmErrorCodeList.Count; i++)
			{
				if (i == 0)
				{
					sb.Append("\n");
				}
				else
				{
					sb.Append(",");
				}
				sb.Append(confirmErrorCodeList[i]);
			}
			if (!String.IsNullOrEmpty(reason))
			{
				sb.Append("\n").Append(reason);
			}
			return sb.ToString_GC();
		}
	}
}
