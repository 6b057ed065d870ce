/*
 * Records a tradable's quantity, value and demand at a given turn, copying the values at
 * construction so later market changes don't alter the record. All four values are serialized as
 * attributes, and the snapshot writes no elements.
 */
using Cyrotor.Serialization;

public class TradableSnapshot : ISerializable
{
	public TradableSnapshot(Tradable tradable, int turn)
	{
		this.Turn = turn;
		this.Quantity = tradable.Quantity;
		this.Value = tradable.Value;
		this.Demand = tradable.Demand;
	}

	private TradableSnapshot()
	{
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.Turn = serializer.SerializeAttribute<int>("Turn", this.Turn);
		this.Quantity = serializer.SerializeAttribute<int>("Quantity", this.Quantity);
		this.Value = serializer.SerializeAttribute<float>("Value", this.Value);
		this.Demand = serializer.SerializeAttribute<float>("Demand", this.Demand);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public int Turn { get; private set; }

	public int Quantity { get; private set; }

	public float Value { get; private set; }

	public float Demand { get; private set; }
}
