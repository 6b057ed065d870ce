using System;

/// <summary>
/// What happened in a battle simulation: the battle and its phases, an attack from its preparation
/// to its hit or miss, healing, squadron matches, and an entity's spawn, medal, deactivation or
/// destruction. Entities register for the types they listen to; reports store the type as an Int32.
/// </summary>
public enum EncounterEventType
{
	BattleStart,
	BattleEnd,
	BattleFinalization,
	ComputeEndBattleStatus,
	PhaseStart,
	PhaseEnd,
	LastPhaseStart,
	Spawned,
	MedalGained,
	EnterArea,
	ExitArea,
	Attack_Preparation,
	Attack_PrepareSalvoLaunched,
	Attack_Start,
	Attack_SalvoLaunched,
	Attack_PostSalvoLaunched,
	Attack_TargetLost,
	Attack_Miss,
	Attack_PrepareHitTarget,
	Attack_HitTarget,
	Attack_PostHitTarget,
	Attack_HitShield,
	Attack_End,
	Healing_Prepare,
	Healing,
	Squadron_MatchImminent_Duel,
	Squadron_MatchImminent_Assault,
	Squadron_MatchImminent_Chase,
	Squadron_MatchCreated_Duel,
	Squadron_MatchCreated_Assault,
	Squadron_MatchCreated_Chase,
	Squadron_MatchAction_PrepareAttack,
	Squadron_MatchAction_Attack,
	Squadron_MatchAction_Hit,
	Squadron_MatchAction_PostAttack,
	Deactivation,
	Destruction,
	DestructionComplete
}
