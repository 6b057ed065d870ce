/*
 * Objective captured over several turns. At each client end of turn, if only one team has fleets
 * docked at the node, that team's best hero-led fleet score is added to its running total, and
 * reaching 100 secures the objective. Totals per team live in scoreByTeam, are saved with the
 * objective, and are read back for display through GetNetScore and ToString.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

public class KingOfTheHillMinigameObjective : MinigameObjective, ISerializable
{
	/// <summary>
	/// Maps each team name to its accumulated progress, from 0 up to 100. The main constructor
	/// fills it with every team at 0; otherwise SerializeElements restores it.
	/// </summary>
	private Dictionary<StaticString, float> scoreByTeam;

	public KingOfTheHillMinigameDefinition KingOfTheHillMinigameDefinition
	{
		get
		{
			return base.Definition as KingOfTheHillMinigameDefinition;
		}
	}

	public Dictionary<StaticString, float> ScoreByTeam
	{
		get
		{
			return this.scoreByTeam;
		}
	}

	public KingOfTheHillMinigameObjective(NodePosition nodePosition, MinigameDefinition.Team[] teams) : base(nodePosition, teams)
	{
		this.scoreByTeam = new Dictionary<StaticString, float>(teams.Length);
		for (int i = 0; i < teams.Length; i++)
		{
			this.scoreByTeam.Add(teams[i].Name, 0f);
		}
	}

	public KingOfTheHillMinigameObjective()
	{
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.scoreByTeam = serializer.SerializeElement<StaticString, float>("ScoreByTeam", this.scoreByTeam);
	}

	public override void Load(Minigame minigame)
	{
		base.Load(minigame);
		Game.AssertNotNull(this.GameNode);
		this.GameNode.AddRelatedMinigameObjective(this);
	}

	public override void Release()
	{
		if (this.GameNode != null)
		{
			this.GameNode.RemoveRelatedMinigameObjective(this);
		}
		base.Release();
	}

	public override void ClientEndTurn()
	{
		base.ClientEndTurn();
		Game.AssertNotNull(this.GameNode);
		MinigameTeam minigameTeam = null;
		Empire empire = null;
		float bestScore = 0f;
		// A docked fleet from a second team makes the node contested: the team is reset to null
		// and no progress is made this turn.
		for (int i = 0; i < this.GameNode.DockedEntities.Count; i++)
		{
			Fleet fleet = this.GameNode.DockedEntities[i];
			if (!fleet.Destroyed)
			{
				MinigameTeam fleetTeam = fleet.GetMinigameTeam(this.Minigame.GUID);
				if (fleetTeam != null)
				{
					if (minigameTeam != null && minigameTeam != fleetTeam)
					{
						minigameTeam = null;
						break;
					}
					minigameTeam = fleetTeam;
					empire = fleet.Empire;
					// Only fleets with an assigned hero add score, and only the highest single
					// fleet score counts, not the sum.
					if (fleet.AssignedHero != null)
					{
						float fleetScore = this.KingOfTheHillMinigameDefinition.GetScore(fleet);
						bestScore = Math.Max(bestScore, fleetScore);
					}
				}
			}
		}
		// No progress is made if every fleet scored 0 or less, or if the node is already won.
		if (minigameTeam != null && bestScore > 0f && StaticString.IsNullOrEmpty(this.Winner))
		{
			Game.Assert(this.scoreByTeam.ContainsKey(minigameTeam.Name));
			float teamScore = this.scoreByTeam[minigameTeam.Name];
			teamScore += bestScore;
			// With a best score of 40 each turn, the total goes 40, then 80, then 120, which is
			// clamped to 100 and secures the objective.
			if (teamScore < 100f)
			{
				this.scoreByTeam[minigameTeam.Name] = teamScore;
			}
			else
			{
				this.scoreByTeam[minigameTeam.Name] = 100f;
				this.Winner = minigameTeam.Name;
				minigameTeam.Score++;
				IEventService eventService = Services.GetService<IEventService>();
				Game.AssertNotNull(eventService);
				eventService.Notify(new EventMinigameObjectiveSecured(empire, this));
			}
			this.GameNode.NotifyRelatedMinigameUpdated();
		}
	}

	/// <summary>
	/// Reports the progress this team would gain per turn at the node: the best hero-fleet score of
	/// that team. isFrozen is set when the objective is already won or another team's fleet is
	/// docked there; in the latter case the score is still computed.
	/// </summary>
	public void GetNetScore(StaticString teamName, out float netScore, out bool isFrozen)
	{
		isFrozen = false;
		netScore = 0f;
		if (!StaticString.IsNullOrEmpty(this.Winner))
		{
			isFrozen = true;
			return;
		}
		for (int i = 0; i < this.GameNode.DockedEntities.Count; i++)
		{
			Fleet fleet = this.GameNode.DockedEntities[i];
			if (!fleet.Destroyed)
			{
				MinigameTeam minigameTeam = fleet.GetMinigameTeam(this.Minigame.GUID);
				if (minigameTeam != null)
				{
					if (minigameTeam.Name != teamName)
					{
						isFrozen = true;
					}
					else if (fleet.AssignedHero != null)
					{
						float fleetScore = this.KingOfTheHillMinigameDefinition.GetScore(fleet);
						netScore = Math.Max(netScore, fleetScore);
					}
				}
			}
		}
	}

	public override string ToString()
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append(base.ToString());
		string str = string.Empty;
		foreach (KeyValuePair<StaticString, float> teamScore in this.scoreByTeam)
		{
			if (!string.IsNullOrEmpty(str))
			{
				str += "/";
			}
			// Each score is rounded to one decimal with Math.Round's default half-to-even rule, so
			// 12.34 shows as 12.3; scores are joined with "/".
			str += (Math.Round((double)(teamScore.Value * 10f)) / 10.0).ToString();
		}
		stringBuilder.Append(str);
		return stringBuilder.ToString();
	}
}
