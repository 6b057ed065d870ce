/// <summary>
/// Holds one resolved cost: a resource name and the amount fixed for it. The two-argument
/// constructor sets both, while the parameterless one leaves them at their defaults for the
/// serializer. The serializer reads and writes them as the ResourceName and Value elements and
/// stores no attributes.
/// </summary>
public class EntityActionComputedCost : Cyrotor.Serialization.ISerializable {
	public EntityActionComputedCost(Cyrotor.StaticString resourceName, float stockValue)
	{
		this.ResourceName = resourceName;
		this.Value = stockValue;
	}

	public EntityActionComputedCost()
	{
	}

	public virtual void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
	}

	public virtual void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		ResourceName = serializer.SerializeElement<Cyrotor.StaticString>("ResourceName", ResourceName);
		Value = serializer.SerializeElement<float>("Value", Value);
	}

	public Cyrotor.StaticString ResourceName { get; private set; }

	public float Value { get; private set; }
}
