/*
 * Records a single trade: its type, the empire index, the turn, a reference name, the quantity,
 * the price and the currency name. Every value except Price has a private setter and is fixed by
 * the constructor or by deserialization. Price can still be changed afterwards.
 */
using Cyrotor.Serialization;

public class TradableTransaction : ISerializable
{
	public int EmpireIndex { get; private set; }

	public float Price { get; set; }

	public string ReferenceName { get; private set; }

	public float Quantity { get; private set; }

	public int Turn { get; private set; }

	public TradableTransactionType TradableTransactionType { get; private set; }

	public string CurrencyName { get; private set; }

	public TradableTransaction()
	{
	}

	public TradableTransaction(TradableTransactionType tradableTransactionType, int empireIndex, int turn, string referenceName, float quantity, float price, string currencyName)
	{
		this.TradableTransactionType = tradableTransactionType;
		this.EmpireIndex = empireIndex;
		this.Turn = turn;
		this.ReferenceName = referenceName;
		this.Quantity = quantity;
		this.Price = price;
		this.CurrencyName = currencyName;
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		// All seven values are stored as attributes, and none as elements. Each value is assigned
		// back from the serializer's result, so the same method both writes and reads them.
		this.EmpireIndex = serializer.SerializeAttribute<int>("EmpireIndex", this.EmpireIndex);
		this.Price = serializer.SerializeAttribute<float>("Price", this.Price);
		this.Quantity = serializer.SerializeAttribute<float>("Quantity", this.Quantity);
		this.ReferenceName = serializer.SerializeAttribute<string>("ReferenceName", this.ReferenceName);
		this.Turn = serializer.SerializeAttribute<int>("Turn", this.Turn);
		this.TradableTransactionType = serializer.SerializeAttribute<TradableTransactionType>("TradableTransactionType", this.TradableTransactionType);
		this.CurrencyName = serializer.SerializeAttribute<string>("CurrencyName", this.CurrencyName);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}
}
