/*
 * Objective that is secured the moment a fleet of one of the minigame's teams docks at its node.
 * Load registers it with the node and subscribes to docking changes, and Release undoes both. The
 * handler credits the team once, raises an objective-secured event, and then hands control to
 * ExplorationMinigame.NotifyObjectiveSecured.
 */
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

public class ExplorationMinigameObjective : MinigameObjective
{
	public ExplorationMinigame ExplorationMinigame
	{
		get
		{
			// Null if the owning minigame is not an ExplorationMinigame.
			return this.Minigame as ExplorationMinigame;
		}
	}

	public ExplorationMinigameObjective(NodePosition nodePosition, MinigameDefinition.Team[] teams) : base(nodePosition, teams)
	{
	}

	public ExplorationMinigameObjective()
	{
	}

	public override void Load(Minigame minigame)
	{
		base.Load(minigame);
		Game.AssertNotNull(this.GameNode);
		this.GameNode.AddRelatedMinigameObjective(this);
		this.GameNode.OnDockedEntitiesCollectionChanged += new CollectionChangeEventHandler(this.GameNode_OnDockedEntitiesCollectionChanged);
	}

	public override void Release()
	{
		if (this.GameNode != null)
		{
			this.GameNode.OnDockedEntitiesCollectionChanged -= new CollectionChangeEventHandler(this.GameNode_OnDockedEntitiesCollectionChanged);
			this.GameNode.RemoveRelatedMinigameObjective(this);
		}
		base.Release();
	}

	private void GameNode_OnDockedEntitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		// Once a winner is set, later docking changes are ignored, so a team scores at most once
		// per objective.
		if (!StaticString.IsNullOrEmpty(this.Winner))
		{
			return;
		}
		MinigameTeam minigameTeam = null;
		Empire empire = null;
		// The first non-destroyed docked fleet that belongs to a team of this minigame wins; other
		// docked fleets, even from other teams, are not looked at.
		for (int i = 0; i < this.GameNode.DockedEntities.Count; i++)
		{
			Fleet fleet = this.GameNode.DockedEntities[i];
			if (!fleet.Destroyed)
			{
				minigameTeam = fleet.GetMinigameTeam(this.Minigame.GUID);
				if (minigameTeam != null)
				{
					empire = fleet.Empire;
					break;
				}
			}
		}
		// No docked fleet belongs to a team, so nothing changes.
		if (minigameTeam == null)
		{
			return;
		}
		minigameTeam.Score++;
		this.Winner = minigameTeam.Name;
		IEventService eventService = Services.GetService<IEventService>();
		Game.AssertNotNull(eventService);
		eventService.Notify(new EventMinigameObjectiveSecured(empire, this));
		this.ExplorationMinigame.NotifyObjectiveSecured();
	}
}
