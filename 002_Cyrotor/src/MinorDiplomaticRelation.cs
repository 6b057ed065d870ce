/*
 * Holds a minor empire's relation with another empire, adding stored relation points and a bribe
 * list to the base relation. It raises EventMinorFactionRelationChanged on real state changes and
 * gets the trend from the owner's DepartmentOfForeignAffairs. It also compares politics by looking
 * both empires up in the game's empire list. The owner is expected to be a MinorEmpire and the
 * other side a MajorEmpire.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using System.Collections.Generic;

public class MinorDiplomaticRelation : DiplomaticRelation
{
    private List<int> recentBribes = new List<int>();

    public MinorDiplomaticRelation(int ownerEmpireIndex, int otherEmpireIndex, float turnDurationFactor) : base(ownerEmpireIndex, otherEmpireIndex, turnDurationFactor)
    {
    }

    protected MinorDiplomaticRelation()
    {
    }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        // The base attributes are handled first, then RelationPoints; the bribe list goes through
        // SerializeElements under the Bribes element.
        this.RelationPoints = serializer.SerializeAttribute<float>("RelationPoints", this.RelationPoints);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.recentBribes = serializer.SerializeElement<int>("Bribes", this.recentBribes);
    }

    public float RelationPoints { get; set; }

    public float RelationTrend
    {
        get
        {
            DepartmentOfForeignAffairs departmentOfForeignAffairs = base.GetOwnerEmpire().GetAgency<DepartmentOfForeignAffairs>();
            // Returns whatever the owner's foreign affairs department reports for the other
            // empire; an other empire that is not major is passed as null.
            return departmentOfForeignAffairs.GetMinorRelationTrend(this.GetOtherEmpire() as MajorEmpire);
        }
    }


    public override void SetDiplomaticRelationState(DiplomaticRelationState diplomaticRelationState, bool notify = false)
    {
        // The previous state is captured before the base call so that a change can be detected
        // after it.
        DiplomaticRelationState state = this.State;
        base.SetDiplomaticRelationState(diplomaticRelationState, notify);
        // Moving into or out of the Unknown state raises no event, and setting the same state
        // again does nothing.
        if (this.State != state && this.State.Name != DiplomaticRelationState.Names.Minor.Unknown && state.Name != DiplomaticRelationState.Names.Minor.Unknown)
        {
            this.NotifyEvent();
        }
    }

    public bool AreEmpiresOfSamePolitics()
    {
        IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
        Game game = gameService.Game as Game;
        Empire empire = game.Empires[this.OtherEmpireIndex];
        MinorEmpire minorEmpire = game.Empires[this.OwnerEmpireIndex] as MinorEmpire;
        DepartmentOfDomesticAffairs departmentOfDomesticAffairs = empire.GetAgency<DepartmentOfDomesticAffairs>();
        // True only when the other empire's senate main politics name equals the owner minor
        // faction's main politics reference; an owner that is not a MinorEmpire makes the cast
        // null and the access throws.
        return departmentOfDomesticAffairs.Senate.MainPoliticsName == minorEmpire.MinorFaction.MainPoliticsReference;
    }

    private void NotifyEvent()
    {
        MajorEmpire majorEmpire = this.GetOtherEmpire() as MajorEmpire;
        // Relations with empires that are not major produce no notification.
        if (majorEmpire == null)
        {
            return;
        }
        MinorEmpire minorEmpire = this.GetOwnerEmpire() as MinorEmpire;
        Game.AssertNotNull(minorEmpire);
        IEventService eventService = Cyrotor.Unity.Framework.Services.GetService<IEventService>();
        eventService.Notify(new EventMinorFactionRelationChanged(majorEmpire, minorEmpire));
    }
}
