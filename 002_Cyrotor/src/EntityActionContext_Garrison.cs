/*
 * Entity context for a garrison. It finds the garrison's game node, rejects unusable fleets on
 * load, and orders garrisons for battle.
 */
using System;
using Cyrotor.Unity.Framework;

public class EntityActionContext_Garrison : EntityActionContext_IGameEntity, ILocalEntityActionContext
{
	public EntityActionContext_Garrison()
	{
	}

	public EntityActionContext_Garrison(Garrison garrison) : base(garrison)
	{
	}

	public Garrison Garrison
	{
		get
		{
			return base.IGameEntity as Garrison;
		}
	}

	public GameNode GetGameNode()
	{
		// An invalid position means the garrison is on no node, so null is returned without asking
		// the positioning service.
		if (this.Garrison.NodePosition == NodePosition.Invalid)
		{
			return null;
		}
		IPositioningService positioningService = Services.GetService<IPositioningService>();
		return positioningService.GetGameNode(this.Garrison.NodePosition);
	}

	public override bool Load()
	{
		if (!base.Load())
		{
			return false;
		}
		Fleet fleet = this.Garrison as Fleet;
		if (fleet != null)
		{
			// A destroyed fleet, or a fleet with no empire, fails to load; garrisons that are not
			// fleets always pass this check.
			if (fleet.Destroyed || fleet.Empire == null)
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Ascending sort order: fleets before non-fleets, then non-automated before automated, then
	/// fleets not attached to a system before attached ones, then higher military power first. For
	/// example, with power 50 here and 80 on the other fleet, 80.CompareTo(50) returns 1, so this
	/// fleet sorts after.
	/// </summary>
	public int CompareForBattleTo(EntityActionContext_Garrison other)
	{
		Fleet fleet = this.Garrison as Fleet;
		if (fleet == null)
		{
			return (other.Garrison is Fleet) ? 1 : 0;
		}
		Fleet otherFleet = other.Garrison as Fleet;
		if (otherFleet == null)
		{
			return -1;
		}
		bool isAutomated = fleet.IsAutomated;
		bool otherIsAutomated = otherFleet.IsAutomated;
		if (isAutomated != otherIsAutomated)
		{
			if (isAutomated)
			{
				return 1;
			}
			return -1;
		}
		else
		{
			bool isAttachedToSystem = fleet.IsAttachedToSystem;
			bool otherIsAttachedToSystem = otherFleet.IsAttachedToSystem;
			if (isAttachedToSystem != otherIsAttachedToSystem)
			{
				if (isAttachedToSystem)
				{
					return 1;
				}
				return -1;
			}
			else
			{
				float otherMilitaryPower = otherFleet.MilitaryPower(SimulationProperties.Ship.MilitaryPower);
				float militaryPower = fleet.MilitaryPower(SimulationProperties.Ship.MilitaryPower);
				return otherMilitaryPower.CompareTo(militaryPower);
			}
		}
	}
}
