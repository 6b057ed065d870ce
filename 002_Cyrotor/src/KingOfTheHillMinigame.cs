/*
 * King-of-the-hill round that builds one KingOfTheHillMinigameObjective per node position.
 */
using Cyrotor;

public class KingOfTheHillMinigame : Minigame
{
	public KingOfTheHillMinigame(GameEntityGUID guid, KingOfTheHillMinigameDefinition definition, NodePosition[] nodePositions) : base(guid, definition, nodePositions.Length)
	{
		for (int i = 0; i < nodePositions.Length; i++)
		{
			this.Objectives[i] = new KingOfTheHillMinigameObjective(nodePositions[i], this.MinigameDefinition.Teams);
		}
	}

	protected KingOfTheHillMinigame()
	{
	}

	public override void BuildTeam(StaticString teamName, int[] empires)
	{
		// After the team's empires change, every objective node is told to refresh; this needs
		// each objective's GameNode, which is set in Load.
		base.BuildTeam(teamName, empires);
		for (int i = 0; i < this.Objectives.Length; i++)
		{
			this.Objectives[i].GameNode.NotifyRelatedMinigameUpdated();
		}
	}
}
