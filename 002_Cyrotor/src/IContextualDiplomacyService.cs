/*
 * Contract for contextual diplomacy between two empires. Exchanges are started from a
 * ContextualDiplomaticTermDefinition with an optional context entity, answered by choice name,
 * looked up by GUID or empire, and cancelled per empire. It also tracks term cooldowns and active
 * contexts per empire pair and context, counts turns since the last neighbour colonization and
 * fleet attack, and marks terms as newly available. Client begin and end turn calls, plus
 * notifications about diplomatic abilities, colonized systems and finished entity actions, give it
 * the game events it works from.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Xna.Simulation;
public interface IContextualDiplomacyService : IService
{
	event EventHandler<CollectionChangeEventArgs> DiplomaticExchangeCollectionChange;

	event EventHandler<EventArgs> OnTermNoLongerNewlyAvailable;

	void ClientBeginTurn();

	void ClientEndTurn();

	/// <summary>
	/// The caller supplies the exchange GUID, and the mood message override and the dynamic effect
	/// contexts keyed by StaticString are passed in when the exchange starts.
	/// </summary>
	void StartExchange(GameEntityGUID guid, Empire firstEmpire, Empire secondEmpire, ContextualDiplomaticTermDefinition definition, IGameEntity context, string moodMessageOverride, Dictionary<StaticString, ContextualDiplomaticTermDynamicEffectContext> dynamicEffectContexts);

	/// <summary>
	/// An exchange is identified by its GUID and answered with the StaticString name of a choice.
	/// </summary>
	void RespondToExchange(GameEntityGUID guid, StaticString choiceName);

	/// <summary>
	/// Takes an int empire index, unlike most members here, which take an Empire.
	/// </summary>
	void CancelExchangesInvolvingEmpire(int empireIndex);

	ContextualDiplomaticExchange GetExchangeByGUID(GameEntityGUID guid);

	IEnumerable<ContextualDiplomaticExchange> GetExchanges(Empire empire);

	/// <summary>
	/// Cooldowns are keyed by term, both empires and a context GUID; this check takes the term
	/// name, while GetTermCooldown takes the full definition and returns an int.
	/// </summary>
	bool IsTermCoolingDown(StaticString termName, Empire firstEmpire, Empire secondEmpire, GameEntityGUID context);

	int GetTermCooldown(ContextualDiplomaticTermDefinition termDefition, Empire firstEmpire, Empire secondEmpire, GameEntityGUID context);

	bool IsContextActive(ContextualDiplomaticTermDefinition term, Empire firstEmpire, Empire secondEmpire, GameEntityGUID context);

	/// <summary>
	/// Returns nothing; the result is in the contexts list passed in.
	/// </summary>
	void FilterActiveContexts(ContextualDiplomaticTermDefinition term, Empire firstEmpire, Empire secondEmpire, List<GameEntityGUID> contexts);

	/// <summary>
	/// Uses the standard CollectionChangeAction, whose values are Add, Remove and Refresh, to
	/// describe the ability change between the initiator and the other empire.
	/// </summary>
	void NotifyDiplomaticAbilityChange(StaticString abilityName, CollectionChangeAction action, Empire initiator, Empire otherEmpire);

	void NotifySystemColonized(ColonizedStarSystem colonizedStarSystem);

	void NotifyEntityActionFinished(EntityAction entityAction);

	/// <summary>
	/// The two turn counters each have a reset call and a getter, both taking the two empires.
	/// </summary>
	void ResetTurnOfLastNeighbourColonization(Empire empire, Empire otherEmpire);

	void ResetTurnOfLastFleetAttack(Empire empire, Empire otherEmpire);

	int GetTurnsSinceLastNeighbourColonization(Empire firstEmpire, Empire secondEmpire);

	int GetTurnsSinceLastFleetAttack(Empire firstEmpire, Empire secondEmpire);

	/// <summary>
	/// Newly-available marks are kept per term, empire pair and context GUID; the counts are taken
	/// for a watching empire, either in total or with one other empire.
	/// </summary>
	bool IsTermNewlyAvailable(StaticString termName, Empire firstEmpire, Empire secondEmpire, GameEntityGUID contextGUID);

	int GetNewlyAvailableTermCount(Empire watchingEmpire);

	int GetNewlyAvailableTermCountWithEmpire(Empire watchingEmpire, Empire otherEmpire);

	/// <summary>
	/// Clears the newly-available mark for one term, empire pair and context.
	/// </summary>
	void NotifyTermNoLongerNewlyAvailable(StaticString termName, Empire firstEmpire, Empire secondEmpire, GameEntityGUID contextGUID);
}
