using System.Collections.Generic;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

/// <summary>
/// A truce that one side of a war proposes to the other, paid by the losing side through the
/// diplomatic tributes the server computed. It goes None, then Proposed, then Accepted or Refused,
/// and ends Finished once its effects are applied; a finished truce lets a new one be proposed.
/// </summary>
public class ForceTruce : ISerializable
{
	public enum State
	{
		None,
		Proposed,
		Accepted,
		Refused,
		Finished
	}

	private int initiatorEmpireIndex = -1;

	private int targetEmpireIndex = -1;

	public ForceTruce(WarInstance warInstance, WarEmpire initiator, WarEmpire target)
	{
		this.WarInstance = warInstance;
		this.Initiator = initiator;
		this.Target = target;
		this.CurrentState = State.None;
	}

	private ForceTruce()
	{
	}

	public WarInstance WarInstance { get; private set; }

	public WarEmpire Initiator { get; private set; }

	public WarEmpire Target { get; private set; }

	public State CurrentState { get; private set; }

	public DiplomaticTribute[] DiplomaticTributes { get; set; }

	public bool IsTransitionValid(State destinationState)
	{
		switch (this.CurrentState)
		{
			case State.None:
				return destinationState == State.Proposed;
			case State.Proposed:
				return destinationState == State.Accepted || destinationState == State.Refused;
			case State.Accepted:
			case State.Refused:
				return destinationState == State.Finished;
			default:
				return false;
		}
	}

	/// <summary>
	/// Without force, only the transitions IsTransitionValid allows are taken. The war repository
	/// is told of every change.
	/// </summary>
	public bool TryChangeState(State destinationState, bool force)
	{
		if (!force && !this.IsTransitionValid(destinationState))
		{
			return false;
		}
		this.CurrentState = destinationState;
		IDiplomaticWarRepositoryControl warRepositoryControl = Services.GetService<IDiplomaticWarRepositoryService>() as IDiplomaticWarRepositoryControl;
		if (warRepositoryControl != null)
		{
			warRepositoryControl.NotifyForceTruceStateChanged(this);
		}
		return true;
	}

	/// <summary>
	/// Applies what the current state means on every client. A proposal puts the initiator's side
	/// on cooldown. An accepted truce starts the tributes, moves every pair of opposing empires to
	/// truce and ends the war. An accepted or refused truce is then finished.
	/// </summary>
	public bool TryApplyClientEffect()
	{
		switch (this.CurrentState)
		{
			case State.Proposed:
				this.Initiator.WarGroup.SetForceTruceCooldown(this.Initiator);
				return true;
			case State.Accepted:
			{
				IDiplomaticTributeService tributeService = Services.GetService<IDiplomaticTributeService>();
				if (tributeService == null)
				{
					return false;
				}
				if (this.DiplomaticTributes != null)
				{
					for (int i = 0; i < this.DiplomaticTributes.Length; i++)
					{
						tributeService.StartNewDiplomaticTribute(this.DiplomaticTributes[i]);
					}
				}
				List<Empire> attackers = new List<Empire>();
				foreach (WarEmpire warEmpire in this.WarInstance.AttackerGroup)
				{
					attackers.Add(warEmpire.Empire);
				}
				List<Empire> defenders = new List<Empire>();
				foreach (WarEmpire warEmpire in this.WarInstance.DefenderGroup)
				{
					defenders.Add(warEmpire.Empire);
				}
				for (int i = 0; i < attackers.Count; i++)
				{
					for (int j = 0; j < defenders.Count; j++)
					{
						attackers[i].GetAgency<DepartmentOfForeignAffairs>().SetDiplomaticRelationState(defenders[j], DiplomaticRelationState.Names.Major.Truce, true, this.Initiator.Empire);
						defenders[j].GetAgency<DepartmentOfForeignAffairs>().SetDiplomaticRelationState(attackers[i], DiplomaticRelationState.Names.Major.Truce, true, this.Initiator.Empire);
					}
				}
				this.TryChangeState(State.Finished, false);
				IDiplomaticWarRepositoryControl warRepositoryControl = Services.GetService<IDiplomaticWarRepositoryService>() as IDiplomaticWarRepositoryControl;
				if (warRepositoryControl != null)
				{
					warRepositoryControl.DestroyWarInstance(this.WarInstance, true);
				}
				return true;
			}
			case State.Refused:
				return this.TryChangeState(State.Finished, false);
			default:
				return false;
		}
	}

	public void LoadGame(Game game, WarInstance warInstance)
	{
		this.WarInstance = warInstance;
		this.Initiator = warInstance.GetWarEmpire(this.initiatorEmpireIndex);
		this.Target = warInstance.GetWarEmpire(this.targetEmpireIndex);
		if (this.DiplomaticTributes != null)
		{
			for (int i = 0; i < this.DiplomaticTributes.Length; i++)
			{
				this.DiplomaticTributes[i].LoadGame(game);
			}
		}
	}

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.CurrentState = serializer.SerializeAttribute<State>("State", this.CurrentState);
		this.initiatorEmpireIndex = serializer.SerializeAttribute<int>("Initiator", (this.Initiator != null) ? this.Initiator.Empire.Index : this.initiatorEmpireIndex);
		this.targetEmpireIndex = serializer.SerializeAttribute<int>("Target", (this.Target != null) ? this.Target.Empire.Index : this.targetEmpireIndex);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.DiplomaticTributes = serializer.SerializeElement<DiplomaticTribute>("DiplomaticTributes", this.DiplomaticTributes, "DiplomaticTribute");
	}
}
