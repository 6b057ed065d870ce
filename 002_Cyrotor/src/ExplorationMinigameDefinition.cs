/// <summary>
/// Datatable entry whose StartMinigame builds an ExplorationMinigame over the given node positions,
/// passing itself as the definition.
/// </summary>
[DatatableName("SpaceMinigameExploration"), HasInGameEditorDiagnostic]
public class ExplorationMinigameDefinition : MinigameDefinition
{
	public ExplorationMinigameDefinition()
	{
	}

	public override Minigame StartMinigame(GameEntityGUID guid, NodePosition[] nodePositions)
	{
		return new ExplorationMinigame(guid, this, nodePositions);
	}
}
