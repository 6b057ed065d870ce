/*
 * Holds one empire's advertisement for a marketplace item: who placed it, which item it is, how
 * many turns are left, and whether it is anonymous or sends a notification. SerializeAttributes
 * reads or writes all five values as attributes. It assigns each property from the serializer's
 * return value, so the same method serves both saving and loading. No child elements are written.
 */
using Cyrotor;
using Cyrotor.Serialization;

public class MarketplaceAdvertisement : ISerializable
{
    public MarketplaceAdvertisement(int empireIndex, StaticString itemName, int lifetime, bool anonymous, bool hasNotification)
    {
        this.EmpireIndex = empireIndex;
        this.ItemName = itemName;
        this.RemainingLifetime = lifetime;
        this.IsAnonymous = anonymous;
        this.HasNotification = hasNotification;
    }

    /// <summary>
    /// Leaves every property at its default until SerializeAttributes assigns it.
    /// </summary>
    private MarketplaceAdvertisement()
    {
    }

    public int EmpireIndex { get; private set; }

    public StaticString ItemName { get; private set; }

    /// <summary>
    /// Unlike the other properties, this one has a public setter, so code outside the class can
    /// change it after construction.
    /// </summary>
    public int RemainingLifetime { get; set; }

    public bool IsAnonymous { get; private set; }

    public bool HasNotification { get; private set; }

    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.EmpireIndex = serializer.SerializeAttribute<int>("EmpireIndex", this.EmpireIndex);
        this.ItemName = serializer.SerializeAttribute<StaticString>("ItemName", this.ItemName);
        this.RemainingLifetime = serializer.SerializeAttribute<int>("RemainingLifetime", this.RemainingLifetime);
        this.IsAnonymous = serializer.SerializeAttribute<bool>("IsAnonymous", this.IsAnonymous);
        this.HasNotification = serializer.SerializeAttribute<bool>("HasNotification", this.HasNotification);
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
    }
}
