// Stand-in for Google Analytics' ItemHitBuilder: one purchased-item hit (transaction, name, SKU,
// category, price, quantity, currency) for GoogleAnalyticsV4.LogItem, built by chained setters.
public class ItemHitBuilder
{
	/// <summary>
	/// The plugin's ItemHitBuilder has a getter for each value; this stub exposes them only through
	/// ToString.
	/// </summary>
	private string mTransactionID = string.Empty;
	private string mName = string.Empty;
	private string mSKU = string.Empty;
	private string mCategory = string.Empty;
	private double mPrice;
	private long mQuantity;
	private string mCurrencyCode = string.Empty;

	public ItemHitBuilder SetTransactionID(string transactionID)
	{
		mTransactionID = transactionID;
		return this;
	}

	public ItemHitBuilder SetName(string name)
	{
		mName = name;
		return this;
	}

	public ItemHitBuilder SetSKU(string sku)
	{
		mSKU = sku;
		return this;
	}

	public ItemHitBuilder SetCategory(string category)
	{
		mCategory = category;
		return this;
	}

	public ItemHitBuilder SetPrice(double price)
	{
		mPrice = price;
		return this;
	}

	public ItemHitBuilder SetQuantity(long quantity)
	{
		mQuantity = quantity;
		return this;
	}

	public ItemHitBuilder SetCurrencyCode(string currencyCode)
	{
		mCurrencyCode = currencyCode;
		return this;
	}

	public override string ToString()
	{
		return string.Format("Item ({0} / {1} / {2} / {3} / {4} x {5} {6})", mTransactionID, mName, mSKU, mCategory, mPrice, mQuantity, mCurrencyCode);
	}
}
