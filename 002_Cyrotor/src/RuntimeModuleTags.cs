/// <summary>
/// Tags numbered in sequential groups rather than bit flags: 0 to 6, 4096 up to Units at 4113,
/// 16384 with Vanilla at 16385, then 32768.
/// </summary>
public enum RuntimeModuleTags : int
{
	Publishable,
	Standalone,
	Conversion,
	Extension,
	Community,
	UGC,
	Workshop,
	PublishableContent = 4096,
	AI,
	Art,
	Balance,
	Buildings,
	Gameplay,
	Heroes,
	Improvements,
	MajorFactions,
	Maps,
	MinorFactions,
	Multiplayer,
	Other,
	Quests,
	Resources,
	Technologies,
	Terrain,
	Units,
	PublishableVersion = 16384,
	Vanilla,
	NonPublishable = 32768
}
