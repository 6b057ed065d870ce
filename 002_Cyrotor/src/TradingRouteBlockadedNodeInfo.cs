using Cyrotor.Serialization;

/// <summary>
/// Represents the trading blockade state for a <see cref="TradingRoute"/>'s node.
/// </summary>
public class TradingRouteBlockadedNodeInfo : ISerializable
{
    /// <summary>
    /// An index of -1 means "not blockaded". Both Is... properties are derived from it, so there
    /// are no separate flags to keep in sync.
    /// </summary>
    public TradingRouteBlockadedNodeInfo()
    {
        this.IsBeingHardBlockadedByEmpireIndex = -1;
        this.IsBeingSoftBlockadedByEmpireIndex = -1;
        this.IsHeadquarter = false;
        this.IsSubsidiary = false;
        // LostIncome is allocated here because TradingRoute.SetLeechedIncome writes into this
        // object rather than replacing it.
        this.LostIncome = new ResourceIncome();
    }

    #region Properties

    /// <summary>
    /// Gets a value indicating whether this trading route node is being hard blockaded.
    /// </summary>
    public bool IsBeingHardBlockaded
    {
        // True exactly when an empire index other than -1 was recorded.
        get { return this.IsBeingHardBlockadedByEmpireIndex != -1; }
    }

    /// <summary>
    /// Gets a value indicating whether this trading route node is being soft blockaded.
    /// </summary>
    public bool IsBeingSoftBlockaded
    {
        get { return this.IsBeingSoftBlockadedByEmpireIndex != -1; }
    }

    /// <summary>
    /// Gets or sets the index of the <see cref="Empire"/> that is hard blockading this trading route node.
    /// </summary>
    /// <value>
    /// If <see cref="IsBeingHardBlockaded"/> is <b>true</b>, this value is the <see cref="Empire.Index"/> of the
    /// <see cref="Empire"/> that is responsible for the <see cref="TradingRoute.Blockade"/>.
    /// </value>
    /// <remarks>
    /// Caching the index instead of a <see cref="Empire"/> reference is necessary because this object must be
    /// serializable.
    /// </remarks>
    public int IsBeingHardBlockadedByEmpireIndex { get; set; }

    /// <summary>
    /// Gets or sets the index of the <see cref="Empire"/> that is soft blockading this trading route node.
    /// </summary>
    /// <value>
    /// If <see cref="IsBeingSoftBlockaded"/> is <b>true</b>, this value is the <see cref="Empire.Index"/> of the
    /// <see cref="Empire"/> that is responsible for the <see cref="TradingRoute.Blockade"/>.
    /// </value>
    /// <remarks>
    /// Caching the index instead of a <see cref="Empire"/> reference is necessary because this object must be
    /// serializable.
    /// </remarks>
    public int IsBeingSoftBlockadedByEmpireIndex { get; set; }

    /// <summary>
    /// Gets or sets the ratio of <see cref="ResourceIncome"/> that the soft blockade will potentially confiscate.
    /// </summary>
    public float PotentialSoftBlockadeLeechRatio { get; set; }

    /// <summary>
    /// Gets or sets the actual ratio of the <see cref="ResourceIncome"/> that the soft blockade is confiscating.
    /// </summary>
    public float EffectiveSoftBlockadeLeechRatio { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this trading route node is the head quarter structure.
    /// </summary>
    public bool IsHeadquarter { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this trading route node is the subsidiary structure.
    /// </summary>
    public bool IsSubsidiary { get; set; }

    /// <summary>
    /// Gets or sets the income lost at this trading route node.
    /// </summary>
    public ResourceIncome LostIncome { get; set; }

    #endregion

    #region ISerializable Members

    /// <summary>Serializes attributes.</summary>
    /// <param name="serializer">The attributes serializer.</param>
    /// <param name="versionProvider">The version provider.</param>
    public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        // The -1 sentinels survive saving and loading, so blockade state reads the same after
        // loading.
        this.IsBeingHardBlockadedByEmpireIndex = serializer.SerializeAttribute("IsBeingHardBlockadedByEmpireIndex", this.IsBeingHardBlockadedByEmpireIndex);
        this.IsBeingSoftBlockadedByEmpireIndex = serializer.SerializeAttribute("IsBeingSoftBlockadedByEmpireIndex", this.IsBeingSoftBlockadedByEmpireIndex);
        this.PotentialSoftBlockadeLeechRatio = serializer.SerializeAttribute("PotentialSoftBlockadeLeechRatio", this.PotentialSoftBlockadeLeechRatio);
        // The effective ratio is saved, but ComputeIncome rewrites it for every node it leeches
        // from.
        this.EffectiveSoftBlockadeLeechRatio = serializer.SerializeAttribute("EffectiveSoftBlockadeLeechRatio", this.EffectiveSoftBlockadeLeechRatio);
        this.IsHeadquarter = serializer.SerializeAttribute("IsHeadquarter", this.IsHeadquarter);
        this.IsSubsidiary = serializer.SerializeAttribute("IsSubsidiary", this.IsSubsidiary);
    }

    /// <summary>Serializes elements.</summary>
    /// <param name="serializer">The elements serializer.</param>
    /// <param name="versionProvider">The version provider.</param>
    public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        this.LostIncome = serializer.SerializeElement("LostIncome", this.LostIncome);
    }

    #endregion
}
