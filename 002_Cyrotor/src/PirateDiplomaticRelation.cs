/*
 * Relation toward pirates that stores relation points and a lock flag on top of the base relation.
 * It is versioned so that data written before version 1 still loads.
 */
using Cyrotor;
using Cyrotor.Serialization;

[SerializationVersion(1u)]
public class PirateDiplomaticRelation : DiplomaticRelation
{
    public PirateDiplomaticRelation(int ownerEmpireIndex, int otherEmpireIndex, float turnDurationFactor, float relationPoints) : base(ownerEmpireIndex, otherEmpireIndex, turnDurationFactor)
    {
        this.RelationPoints = relationPoints;
    }

    /// <summary>
    /// Rebuilds a relation from an existing one, keeping its owner and other indices but resetting
    /// the turn duration factor to 1.
    /// </summary>
    public PirateDiplomaticRelation(DiplomaticRelation obsoleteRelation, float relationPoints) : this(obsoleteRelation.OwnerEmpireIndex, obsoleteRelation.OtherEmpireIndex, 1f, relationPoints)
    {
    }

    protected PirateDiplomaticRelation()
    {
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        uint versionNumber = versionProvider.GetVersionNumber();
        // Version 0 data has no RelationPoints attribute, so it falls back to
        // PiratesManager.AverageRelationPoints.
        if (versionNumber >= 1u)
        {
            this.RelationPoints = serializer.SerializeAttribute<float>("RelationPoints", this.RelationPoints);
        }
        else
        {
            this.RelationPoints = PiratesManager.AverageRelationPoints;
        }
        // IsLocked is read and written regardless of version.
        this.IsStateLocked = serializer.SerializeAttribute<bool>("IsLocked", this.IsStateLocked);
    }

    public bool IsStateLocked { get; set; }

    public float RelationPoints { get; set; }

}
