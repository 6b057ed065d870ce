/*
 * Tracks the stocked amount of one named resource and saves it as two attributes through the
 * framework serializer.
 */
using Cyrotor;
using Cyrotor.Serialization;

public class ResourceStock : ISerializable, IStock
{
	public StaticString ResourceName { get; private set; }

	public float Stock { get; set; }

	public ResourceStock(StaticString resourceName, float stock = 0f)
	{
		// A null or empty resource name fails the assertion; the stock defaults to 0.
		Game.Assert(!StaticString.IsNullOrEmpty(resourceName));
		this.ResourceName = resourceName;
		this.Stock = stock;
	}

	protected ResourceStock()
	{
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		// Each value is passed in and the result is assigned back, so the properties take whatever
		// values the serializer returns.
		this.ResourceName = serializer.SerializeAttribute<StaticString>("ResourceName", this.ResourceName);
		this.Stock = serializer.SerializeAttribute<float>("Stock", this.Stock);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}
}
