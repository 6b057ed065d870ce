/*
 * Runs an exploration round with one objective per node position; each objective calls
 * NotifyObjectiveSecured when taken, and the round is reported finished as soon as any team has
 * secured at least half of them.
 */
using Cyrotor.Unity.Framework;

public class ExplorationMinigame : Minigame
{
	public ExplorationMinigame(GameEntityGUID guid, ExplorationMinigameDefinition definition, NodePosition[] nodePositions) : base(guid, definition, nodePositions.Length)
	{
		for (int i = 0; i < nodePositions.Length; i++)
		{
			this.Objectives[i] = new ExplorationMinigameObjective(nodePositions[i], this.MinigameDefinition.Teams);
		}
	}

	protected ExplorationMinigame()
	{
	}

	public void NotifyObjectiveSecured()
	{
		bool hasWinningTeam = false;
		for (int i = 0; i < this.Teams.Length; i++)
		{
			// Half is compared as a float, so with 5 objectives a team needs 3 (3 >= 2.5), and
			// with 4 objectives it needs 2.
			if (this.Teams[i].Score >= this.Objectives.Length / 2f)
			{
				hasWinningTeam = true;
				break;
			}
		}
		if (hasWinningTeam)
		{
			IMinigamesManagementService minigamesManagementService = Services.GetService<IMinigamesManagementService>();
			Game.AssertNotNull(minigamesManagementService);
			minigamesManagementService.OnMinigameFinished(this);
		}
	}
}
