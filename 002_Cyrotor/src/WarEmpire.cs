using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using UnityEngine;

/// <summary>
/// One empire's place in a war group: the war points it earned, kept per source. Only the empire
/// index is saved; LoadGame links the empire, the war and the group again.
/// </summary>
public class WarEmpire : ISerializable
{
    /// <summary>
    /// Names of the ways war points are earned, as the events and debug tools pass them.
    /// </summary>
    public static class Sources
    {
        public static readonly StaticString SpaceBattle = "WarPointsSourceSpaceBattle";

        public static readonly StaticString GroundBattle = "WarPointsSourceGroundBattle";

        public static readonly StaticString Blockade = "WarPointsSourceBlockade";

        public static readonly StaticString BlockadedTradingRoutes = "WarPointsSourceBlockadedTradingRoutes";

        public static readonly StaticString InfluenceConversion = "WarPointsSourceInfluenceConversion";

        public static readonly StaticString Debug = "WarPointsSourceDebug";
    }

    private Dictionary<StaticString, float> warPointsSources = new Dictionary<StaticString, float>();

    public WarEmpire(Empire empire, WarGroup warGroup)
    {
        this.Empire = empire;
        this.EmpireIndex = empire.Index;
        this.WarGroup = warGroup;
    }

    private WarEmpire()
    {
    }

    public Empire Empire { get; private set; }

    public int EmpireIndex { get; private set; }

    public WarGroup WarGroup { get; private set; }

    public WarInstance WarInstance
    {
        get
        {
            return (this.WarGroup != null) ? this.WarGroup.WarInstance : null;
        }
    }

    public Color Color
    {
        get
        {
            return this.Empire.Color;
        }
    }

    public float WarPoints { get; private set; }

    public IEnumerable<KeyValuePair<StaticString, float>> WarPointsSources
    {
        get
        {
            return this.warPointsSources;
        }
    }

    /// <summary>
    /// Adds the amount, which may be negative, to the total and to the source it came from.
    /// </summary>
    public void TransferWarPoints(float amount, StaticString source)
    {
        this.WarPoints += amount;
        float value;
        this.warPointsSources.TryGetValue(source, out value);
        this.warPointsSources[source] = value + amount;
    }

    /// <summary>
    /// Takes over the war points that a descriptor carries from an earlier war, source by source.
    /// </summary>
    public void TransferWarPoints(WarEmpireDescriptor descriptor)
    {
        foreach (KeyValuePair<StaticString, float> source in descriptor.WarPointsSources)
        {
            this.TransferWarPoints(source.Value, source.Key);
        }
    }

    /// <summary>
    /// The war is reached through the group, which WarGroup.LoadGame has already linked to it.
    /// </summary>
    public void LoadGame(Game game, WarInstance warInstance, WarGroup warGroup)
    {
        this.Empire = game.Empires[this.EmpireIndex];
        this.WarGroup = warGroup;
    }

    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.EmpireIndex = serializer.SerializeAttribute<int>("EmpireIndex", this.EmpireIndex);
        this.WarPoints = serializer.SerializeAttribute<float>("WarPoints", this.WarPoints);
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        this.warPointsSources = serializer.SerializeElement<StaticString, float>("WarPointsSources", this.warPointsSources);
    }

    public override string ToString()
    {
        return string.Format("Empire#{0} {1} WP", this.EmpireIndex, this.WarPoints);
    }
}
