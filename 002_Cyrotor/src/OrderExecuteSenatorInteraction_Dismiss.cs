/*
 * Carries the dismissal of one senator. The poster supplies only the empire and the targeted
 * senator; every other field is left for the server to set. Pack and Unpack keep one fixed order:
 * target, success, new GUID, the three names, support, then seed. GUIDs are cast to and from
 * UInt64 on the way.
 */
using System.IO;
using Cyrotor;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;

/// <summary>
/// Dismisses a senator. The preprocessor rolls Success and, on success, fixes the replacement
/// senator (GUID, politics, support, seed) so every processor seats the same one.
/// </summary>
public class OrderExecuteSenatorInteraction_Dismiss : Order
{
    public static StaticString AuthenticationPath = new StaticString("DepartmentOfDomesticAffairs/OrderExecuteSenatorInteraction_Dismiss");

    public static StaticString SenatorInteractionName = new StaticString("SenatorInteractionDismiss");

    public OrderExecuteSenatorInteraction_Dismiss(int empireIndex, GameEntityGUID targetedSenator)
        : base(empireIndex)
    {
        this.TargetedSenator = targetedSenator;
        // The three name fields start as StaticString.Empty rather than null. Pack therefore
        // writes empty names when they are never assigned, as when the dismissal fails.
        this.NewSenatorPolitics = StaticString.Empty;
        this.NewSenatorPersonality = StaticString.Empty;
        this.NewSenatorAffinity = StaticString.Empty;
    }

    public override StaticString Path
    {
        get { return AuthenticationPath; }
    }

    /// <summary>
    /// Every field is flagged Control.Server, but only TargetedSenator has a private setter and is
    /// fixed by the constructor.
    /// </summary>
    [Flow(Order.Control.Server)]
    public GameEntityGUID TargetedSenator { get; private set; }

    [Flow(Order.Control.Server)]
    public bool Success { get; set; }

    [Flow(Order.Control.Server)]
    public GameEntityGUID NewSenatorGUID { get; set; }

    [Flow(Order.Control.Server)]
    public StaticString NewSenatorPolitics { get; set; }

    [Flow(Order.Control.Server)]
    public StaticString NewSenatorPersonality { get; set; }

    [Flow(Order.Control.Server)]
    public StaticString NewSenatorAffinity { get; set; }

    [Flow(Order.Control.Server)]
    public float NewSenatorSupport { get; set; }

    [Flow(Order.Control.Server)]
    public int NewSenatorGenerationSeed { get; set; }

    public override void Pack(BinaryWriter writer)
    {
        base.Pack(writer);
        writer.Write((ulong)this.TargetedSenator);
        writer.Write(this.Success);
        writer.Write((ulong)this.NewSenatorGUID);
        writer.Write(this.NewSenatorPolitics);
        writer.Write(this.NewSenatorPersonality);
        writer.Write(this.NewSenatorAffinity);
        writer.Write(this.NewSenatorSupport);
        // The seed is written last as an Int32, matching the final ReadInt32 in Unpack.
        writer.Write(this.NewSenatorGenerationSeed);
    }

    public override void Unpack(BinaryReader reader)
    {
        base.Unpack(reader);
        this.TargetedSenator = (GameEntityGUID)reader.ReadUInt64();
        this.Success = reader.ReadBoolean();
        this.NewSenatorGUID = (GameEntityGUID)reader.ReadUInt64();
        this.NewSenatorPolitics = reader.ReadString();
        this.NewSenatorPersonality = reader.ReadString();
        this.NewSenatorAffinity = reader.ReadString();
        this.NewSenatorSupport = reader.ReadSingle();
        this.NewSenatorGenerationSeed = reader.ReadInt32();
    }
}
