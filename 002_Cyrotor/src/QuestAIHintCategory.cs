/// <summary>
/// Categories of AI hints for quests, from Minimal at zero through ReturnToBase at eleven.
/// </summary>
public enum QuestAIHintCategory : int
{
	Minimal,
	Exploration,
	Metaplot,
	Colonization,
	DestroyFleet,
	MaximizeResource,
	MaximizeExploration,
	MaximizeResourceOnSystem,
	MaximizeTradeCompagny,
	Curiosity,
	Invade,
	ReturnToBase
}
