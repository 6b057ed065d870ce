/*
 * Tracks contextual diplomatic exchanges between empires, along with the per-pair state that
 * decides which terms can be offered. StartExchange creates an exchange and RespondToExchange
 * advances it one choice at a time. An exchange is released at end of turn once it has no current
 * term, or sooner through CancelExchange when an outside event (an influence update, a removed
 * time bubble or colonized system, a finished fleet action, a new war) makes it invalid. The
 * manager also counts down term cooldowns in ClientEndTurn, records which terms an empire has
 * already seen, and keeps a per-pair history of the last fleet attack and the last neighbouring
 * colonization. BindServices fills the service fields and hooks every event handler, so it must
 * run first; LoadGame then re-registers exchanges and builds the history table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Steam;
using UnityEngine;
using Cyrotor.Xna.Simulation;
/// <summary>
/// Version 3 matches the highest gate in SerializeElements; a save written at a lower version skips
/// the elements added after it, and those fields keep their initial values.
/// </summary>
[SerializationVersion(3U)]
public class ContextualDiplomacyManager : GameAncillary, IContextualDiplomacyService, ISerializable, IService
{
	/// <summary>
	/// Indexed as [first empire index][second empire index], one entry for each ordered pair of
	/// distinct major empires (built in LoadGame). Because the pairs are ordered, [a][b] and [b][a]
	/// are separate records: fleet attacks are stored under [attacked][attacker] and colonizations
	/// under [neighbour owner][colonizer].
	/// </summary>
	private Dictionary<int, Dictionary<int, ContextualDiplomacyManager.EmpireInteractionHistory>> empireInteractionHistory;
	/// <summary>
	/// Scratch buffers that the newly-available counting methods clear and refill for every term
	/// and empire pair, so only one count can be in progress at a time.
	/// </summary>
	private List<GameEntityGUID> contextCache = new List<GameEntityGUID>();
	private List<FailureInfo> failureInfosCache = new List<FailureInfo>();
	/// <summary>
	/// Exchanges still in progress; they are also registered with the entity repository while they
	/// stay in this list.
	/// </summary>
	private List<ContextualDiplomaticExchange> activeExchanges = new List<ContextualDiplomaticExchange>();
	/// <summary>
	/// Each cooldown is keyed by term name, ordered empire pair and context GUID, with
	/// GameEntityGUID.Zero standing for a term that has no context.
	/// </summary>
	private List<ContextualDiplomaticTermCooldown> activeCooldowns = new List<ContextualDiplomaticTermCooldown>();
	/// <summary>
	/// Records of terms an empire pair has already been shown in a given context; a term counts as
	/// newly available only while no matching record exists.
	/// </summary>
	private List<ContextualDiplomaticTermAvailability> termsAvailability = new List<ContextualDiplomaticTermAvailability>();
	private IDatabase<ContextualDiplomaticTermDefinition> contextualTermsDatabase;
	private IGameEntityRepositoryService gameEntityRepositoryService;
	private IEventService eventService;
	private IColonizedStarSystemRepositoryService systemRepositoryService;
	private IInfluenceService influenceService;
	private ITimeBubbleRepositoryService timeBubblesService;
	private IDiplomaticWarRepositoryService warService;
	public ContextualDiplomacyManager()
	{
	}
	public event EventHandler<CollectionChangeEventArgs> DiplomaticExchangeCollectionChange;
	public event EventHandler<EventArgs> OnTermNoLongerNewlyAvailable;
	void IContextualDiplomacyService.ClientBeginTurn()
	{
	}
	/// <summary>
	/// Runs three passes, each walking its list backwards so that RemoveAt and ReleaseExchange do
	/// not shift entries that are still to be visited.
	/// </summary>
	void IContextualDiplomacyService.ClientEndTurn()
	{
		for (int i = this.activeExchanges.Count - 1; i >= 0; i--)
		{
			ContextualDiplomaticExchange contextualDiplomaticExchange = this.activeExchanges[i];
			// An exchange whose last choice led to no further term has finished, and it is
			// released here rather than inside RespondToExchange.
			if (contextualDiplomaticExchange.CurrentTermDefinition == null)
			{
				this.ReleaseExchange(contextualDiplomaticExchange);
			}
		}
		for (int j = this.activeCooldowns.Count - 1; j >= 0; j--)
		{
			// Cooldowns tick down once per end of turn. For example, a term with Cooldown 3 is
			// decremented to 2, 1 and 0 and is dropped at its third end of turn, after which
			// IsTermCoolingDown returns false.
			this.activeCooldowns[j].RemainingTurns--;
			if (this.activeCooldowns[j].RemainingTurns <= 0)
			{
				this.activeCooldowns.RemoveAt(j);
			}
		}
		IDatabase<ContextualDiplomaticTermDefinition> database = Databases.GetDatabase<ContextualDiplomaticTermDefinition>(false);
		global::Game.AssertNotNull(database);
		// A seen-term record is dropped when its definition no longer exists, when its context
		// entity has left the repository, or when the term's context check fails. Once dropped,
		// the term counts as newly available again if it later becomes offerable.
		for (int k = this.termsAvailability.Count - 1; k >= 0; k--)
		{
			ContextualDiplomaticTermAvailability contextualDiplomaticTermAvailability = this.termsAvailability[k];
			ContextualDiplomaticTermDefinition contextualDiplomaticTermDefinition;
			if (!database.TryGetValue(contextualDiplomaticTermAvailability.TermName, out contextualDiplomaticTermDefinition))
			{
				this.termsAvailability.RemoveAt(k);
			}
			else
			{
				Empire firstEmpire = this.Game.Empires[contextualDiplomaticTermAvailability.FirstEmpireIndex];
				Empire secondEmpire = this.Game.Empires[contextualDiplomaticTermAvailability.SecondEmpireIndex];
				IGameEntity contextEntity = null;
				// A record without a valid context GUID skips the lookup and is checked with a
				// null context entity.
				if (contextualDiplomaticTermAvailability.ContextGUID.IsValid && !this.gameEntityRepositoryService.TryGetValue(contextualDiplomaticTermAvailability.ContextGUID, out contextEntity))
				{
					this.termsAvailability.RemoveAt(k);
				}
				else
				{
					if (!contextualDiplomaticTermDefinition.CheckContext(firstEmpire, secondEmpire, false, contextEntity, null))
					{
						this.termsAvailability.RemoveAt(k);
					}
				}
			}
		}
	}
	/// <summary>
	/// Creates and registers the exchange, starts its cooldown at once, and then notifies listeners
	/// and the receiving second empire.
	/// </summary>
	void IContextualDiplomacyService.StartExchange(GameEntityGUID guid, Empire firstEmpire, Empire secondEmpire, ContextualDiplomaticTermDefinition definition, IGameEntity context, string moodMessageOverride, Dictionary<StaticString, ContextualDiplomaticTermDynamicEffectContext> dynamicEffectContexts)
	{
		ContextualDiplomaticExchange @object = new ContextualDiplomaticExchange(guid, firstEmpire, secondEmpire, context, definition, moodMessageOverride, dynamicEffectContexts);
		this.activeExchanges.Add(@object);
        this.gameEntityRepositoryService.Register(@object);
		// The cooldown starts when the exchange starts, not when it ends; CancelExchange removes
		// it again if the exchange is cancelled.
		if (definition.Cooldown > 0)
		{
			GameEntityGUID contextGUID;
			if (context != null)
			{
				contextGUID = context.GUID;
			}
			else
			{
				contextGUID = GameEntityGUID.Zero;
			}
			ContextualDiplomaticTermCooldown cooldown = new ContextualDiplomaticTermCooldown(definition.Name, firstEmpire.Index, secondEmpire.Index, contextGUID, definition.Cooldown);
			this.activeCooldowns.Add(cooldown);
		}
		this.NotifyExchangeCollectionChanged(CollectionChangeAction.Add, @object);
		IEventService service = Services.GetService<IEventService>();
		global::Game.AssertNotNull(service);
		// The started event is addressed to the second empire, the side that must answer first.
		service.Notify(new EventContextualDiplomaticExchangeStarted(secondEmpire, @object));
	}
	/// <summary>
	/// Applies the chosen response for whichever side is active, then hands the turn to the other
	/// side and moves the exchange on to the term that the choice leads to.
	/// </summary>
	void IContextualDiplomacyService.RespondToExchange(GameEntityGUID guid, StaticString choiceName)
	{
		IEventService service = Services.GetService<IEventService>();
		global::Game.AssertNotNull(service);
		ContextualDiplomaticExchange exchangeByGUID = ((IContextualDiplomacyService)this).GetExchangeByGUID(guid);
		global::Game.AssertNotNull(exchangeByGUID);
		global::Game.AssertNotNull(exchangeByGUID.CurrentTermDefinition);
		ContextualDiplomaticTermChoice choice = exchangeByGUID.CurrentTermDefinition.GetChoice(choiceName);
		global::Game.AssertNotNull(choice);
		if (choice.PopulationEventDefinitions != null)
		{
			// The population event targets the empire that is making this choice, meaning the side
			// that is active before the flip below.
			Empire empire = (!exchangeByGUID.FirstEmpireIsActive) ? exchangeByGUID.SecondEmpire : exchangeByGUID.FirstEmpire;
			service.Notify(new EventTriggerPopulationEvent(empire, empire, choice.PopulationEventDefinitions));
		}
		// While this flag is set, ClientCancelInvalidExchanges skips the exchange, so events
		// raised by the effects (such as an influence update) cannot cancel it mid-application.
		exchangeByGUID.IsApplyingEffects = true;
		choice.ApplyEffects(exchangeByGUID);
		exchangeByGUID.IsApplyingEffects = false;
		// The flip must come before the update event, so the notification below reaches the empire
		// that now has to respond.
		exchangeByGUID.FirstEmpireIsActive = !exchangeByGUID.FirstEmpireIsActive;
		// A choice with no ResultingTermDefinition leaves the exchange without a current term; it
		// stays listed until ClientEndTurn releases it.
		exchangeByGUID.SetCurrentTermDefinition(choice.ResultingTermDefinition, choice.IsPositive);
		this.NotifyExchangeCollectionChanged(CollectionChangeAction.Refresh, exchangeByGUID);
		service.Notify(new EventContextualDiplomaticExchangeUpdated((!exchangeByGUID.FirstEmpireIsActive) ? exchangeByGUID.SecondEmpire : exchangeByGUID.FirstEmpire, exchangeByGUID));
	}
	void IContextualDiplomacyService.CancelExchangesInvolvingEmpire(int empireIndex)
	{
		// Iterates backwards because CancelExchange removes entries from activeExchanges.
		for (int i = this.activeExchanges.Count - 1; i >= 0; i--)
		{
			ContextualDiplomaticExchange contextualDiplomaticExchange = this.activeExchanges[i];
			if (contextualDiplomaticExchange.FirstEmpireIndex == empireIndex || contextualDiplomaticExchange.SecondEmpireIndex == empireIndex)
			{
				this.CancelExchange(contextualDiplomaticExchange);
			}
		}
	}
	ContextualDiplomaticExchange IContextualDiplomacyService.GetExchangeByGUID(GameEntityGUID guid)
	{
		for (int i = 0; i < this.activeExchanges.Count; i++)
		{
			if (this.activeExchanges[i].GUID == guid)
			{
				return this.activeExchanges[i];
			}
		}
		return null;
	}
	/// <summary>
	/// Lazily yields only the exchanges waiting on this empire: the first empire while
	/// FirstEmpireIsActive is true, the second empire otherwise.
	/// </summary>
	IEnumerable<ContextualDiplomaticExchange> IContextualDiplomacyService.GetExchanges(Empire empire)
	{
		int exchangeIndex = 0;
		while (exchangeIndex < this.activeExchanges.Count)
		{
			ContextualDiplomaticExchange contextualDiplomaticExchange = this.activeExchanges[exchangeIndex];
			if (contextualDiplomaticExchange.FirstEmpire == empire && contextualDiplomaticExchange.FirstEmpireIsActive)
			{
				yield return contextualDiplomaticExchange;
			}
			else if (contextualDiplomaticExchange.SecondEmpire == empire && !contextualDiplomaticExchange.FirstEmpireIsActive)
			{
				yield return contextualDiplomaticExchange;
			}
			exchangeIndex++;
		}
		yield break;
	}
	/// <summary>
	/// The match is on the ordered pair, so a cooldown for (A, B) does not block the same term for
	/// (B, A).
	/// </summary>
	bool IContextualDiplomacyService.IsTermCoolingDown(StaticString termName, Empire firstEmpire, Empire secondEmpire, GameEntityGUID context)
	{
		for (int i = 0; i < this.activeCooldowns.Count; i++)
		{
			ContextualDiplomaticTermCooldown contextualDiplomaticTermCooldown = this.activeCooldowns[i];
			if (contextualDiplomaticTermCooldown.TermName == termName && contextualDiplomaticTermCooldown.FirstEmpireIndex == firstEmpire.Index && contextualDiplomaticTermCooldown.SecondEmpireIndex == secondEmpire.Index && contextualDiplomaticTermCooldown.ContextGUID == context)
			{
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Returns the remaining turns of the first matching cooldown, or -1 when the term is not
	/// cooling down for this pair and context.
	/// </summary>
	int IContextualDiplomacyService.GetTermCooldown(ContextualDiplomaticTermDefinition termDefition, Empire firstEmpire, Empire secondEmpire, GameEntityGUID context)
	{
		for (int i = 0; i < this.activeCooldowns.Count; i++)
		{
			ContextualDiplomaticTermCooldown contextualDiplomaticTermCooldown = this.activeCooldowns[i];
			if (contextualDiplomaticTermCooldown.TermName == termDefition.Name && contextualDiplomaticTermCooldown.FirstEmpireIndex == firstEmpire.Index && contextualDiplomaticTermCooldown.SecondEmpireIndex == secondEmpire.Index && contextualDiplomaticTermCooldown.ContextGUID == context)
			{
				return contextualDiplomaticTermCooldown.RemainingTurns;
			}
		}
		return -1;
	}
	/// <summary>
	/// Matches on the exchange's first term name rather than its current term, so a context stays
	/// busy for as long as any exchange opened with that term is alive.
	/// </summary>
	bool IContextualDiplomacyService.IsContextActive(ContextualDiplomaticTermDefinition term, Empire firstEmpire, Empire secondEmpire, GameEntityGUID context)
	{
		for (int i = 0; i < this.activeExchanges.Count; i++)
		{
			ContextualDiplomaticExchange contextualDiplomaticExchange = this.activeExchanges[i];
			if (!(contextualDiplomaticExchange.FirstTermName != term.Name) && contextualDiplomaticExchange.FirstEmpire == firstEmpire && contextualDiplomaticExchange.SecondEmpire == secondEmpire && context == contextualDiplomaticExchange.ContextGUID)
			{
				return true;
			}
		}
		return false;
	}
	/// <summary>
	/// Removes from the caller's list every context that already has a live exchange opened with
	/// this term between the same ordered pair; contexts are compared against the exchange's
	/// ContextGUID.
	/// </summary>
	public void FilterActiveContexts(ContextualDiplomaticTermDefinition term, Empire firstEmpire, Empire secondEmpire, List<GameEntityGUID> contexts)
	{
		for (int i = 0; i < this.activeExchanges.Count; i++)
		{
			ContextualDiplomaticExchange contextualDiplomaticExchange = this.activeExchanges[i];
			if (!(contextualDiplomaticExchange.FirstTermName != term.Name) && contextualDiplomaticExchange.FirstEmpire == firstEmpire && contextualDiplomaticExchange.SecondEmpire == secondEmpire)
			{
				for (int j = contexts.Count - 1; j >= 0; j--)
				{
					if (contexts[j] == contextualDiplomaticExchange.ContextGUID)
					{
						contexts.RemoveAt(j);
					}
				}
			}
		}
	}
	void IContextualDiplomacyService.NotifyDiplomaticAbilityChange(StaticString abilityName, CollectionChangeAction action, Empire initiator, Empire otherEmpire)
	{
	}
	/// <summary>
	/// When a major empire colonizes a system, each neighbouring or nearby system held by a
	/// different major empire stamps the current turn under [neighbour owner][colonizer].
	/// </summary>
	void IContextualDiplomacyService.NotifySystemColonized(ColonizedStarSystem colonizedStarSystem)
	{
		if (!(colonizedStarSystem.Empire is MajorEmpire))
		{
			return;
		}
		foreach (ColonizedStarSystem neighbourSystem in this.systemRepositoryService.GetNeighboursAndCloseSystems(colonizedStarSystem.Node))
		{
			if (neighbourSystem.Empire != colonizedStarSystem.Empire)
			{
				if (neighbourSystem.Empire is MajorEmpire)
				{
					// Uses the indexer without a lookup, so it relies on LoadGame having created
					// an entry for every pair of major empire indexes.
					ContextualDiplomacyManager.EmpireInteractionHistory empireInteractionHistory = this.empireInteractionHistory[neighbourSystem.Empire.Index][colonizedStarSystem.Empire.Index];
					empireInteractionHistory.TurnOfLastNeighbourColonization = this.Game.Turn;
				}
			}
		}
	}
	/// <summary>
	/// Writing -1 returns the pair to the never-happened state, so
	/// GetTurnsSinceLastNeighbourColonization reports int.MaxValue again.
	/// </summary>
	void IContextualDiplomacyService.ResetTurnOfLastNeighbourColonization(Empire firstEmpire, Empire secondEmpire)
	{
		Dictionary<int, ContextualDiplomacyManager.EmpireInteractionHistory> dictionary;
		if (!this.empireInteractionHistory.TryGetValue(firstEmpire.Index, out dictionary))
		{
			global::Game.LogError("{0} is not a valid empire for empire history reset.", new object[]
			{
				firstEmpire
			});
			return;
		}
		ContextualDiplomacyManager.EmpireInteractionHistory empireInteractionHistory;
		if (!dictionary.TryGetValue(secondEmpire.Index, out empireInteractionHistory))
		{
			global::Game.LogError("{0} is not a valid empire for empire history reset.", new object[]
			{
				secondEmpire
			});
			return;
		}
		empireInteractionHistory.TurnOfLastNeighbourColonization = -1;
	}
	/// <summary>
	/// Same as the colonization reset, but clears TurnOfLastFleetAttack instead.
	/// </summary>
	void IContextualDiplomacyService.ResetTurnOfLastFleetAttack(Empire firstEmpire, Empire secondEmpire)
	{
		Dictionary<int, ContextualDiplomacyManager.EmpireInteractionHistory> dictionary;
		if (!this.empireInteractionHistory.TryGetValue(firstEmpire.Index, out dictionary))
		{
			global::Game.LogError("{0} is not a valid empire for empire history reset.", new object[]
			{
				firstEmpire
			});
			return;
		}
		ContextualDiplomacyManager.EmpireInteractionHistory empireInteractionHistory;
		if (!dictionary.TryGetValue(secondEmpire.Index, out empireInteractionHistory))
		{
			global::Game.LogError("{0} is not a valid empire for empire history reset.", new object[]
			{
				secondEmpire
			});
			return;
		}
		empireInteractionHistory.TurnOfLastFleetAttack = -1;
	}
	/// <summary>
	/// Only root-node, resource-transfer and move fleet actions trigger a recheck, and the recheck
	/// is limited to exchanges that involve the initiating empire.
	/// </summary>
	void IContextualDiplomacyService.NotifyEntityActionFinished(EntityAction entityAction)
	{
		if (!(entityAction is RootNodeFleetAction) && !(entityAction is TransferResourcesFleetAction) && !(entityAction is MoveToFleetAction))
		{
			return;
		}
		this.ClientCancelInvalidExchanges(entityAction.Initiator.EmpireIndex);
	}
	/// <summary>
	/// Returns int.MaxValue when the pair is unknown or has never seen a neighbouring colonization.
	/// Otherwise it returns the current turn minus the recorded turn: a colonization on turn 9,
	/// read on turn 12, gives 3.
	/// </summary>
	int IContextualDiplomacyService.GetTurnsSinceLastNeighbourColonization(Empire firstEmpire, Empire secondEmpire)
	{
		Dictionary<int, ContextualDiplomacyManager.EmpireInteractionHistory> dictionary;
		if (!this.empireInteractionHistory.TryGetValue(firstEmpire.Index, out dictionary))
		{
			return int.MaxValue;
		}
		ContextualDiplomacyManager.EmpireInteractionHistory empireInteractionHistory;
		if (!dictionary.TryGetValue(secondEmpire.Index, out empireInteractionHistory))
		{
			return int.MaxValue;
		}
		int turnOfLastNeighbourColonization = empireInteractionHistory.TurnOfLastNeighbourColonization;
		if (turnOfLastNeighbourColonization < 0)
		{
			return int.MaxValue;
		}
		return this.Game.Turn - turnOfLastNeighbourColonization;
	}
	/// <summary>
	/// Same rules as the colonization query, applied to the recorded turn of the last fleet attack.
	/// </summary>
	int IContextualDiplomacyService.GetTurnsSinceLastFleetAttack(Empire firstEmpire, Empire secondEmpire)
	{
		Dictionary<int, ContextualDiplomacyManager.EmpireInteractionHistory> dictionary;
		if (!this.empireInteractionHistory.TryGetValue(firstEmpire.Index, out dictionary))
		{
			return int.MaxValue;
		}
		ContextualDiplomacyManager.EmpireInteractionHistory empireInteractionHistory;
		if (!dictionary.TryGetValue(secondEmpire.Index, out empireInteractionHistory))
		{
			return int.MaxValue;
		}
		int turnOfLastFleetAttack = empireInteractionHistory.TurnOfLastFleetAttack;
		if (turnOfLastFleetAttack < 0)
		{
			return int.MaxValue;
		}
		return this.Game.Turn - turnOfLastFleetAttack;
	}
	/// <summary>
	/// Returns true when no seen-term record matches the term, the ordered pair and the context
	/// GUID; a single match makes it false.
	/// </summary>
	public bool IsTermNewlyAvailable(StaticString termName, Empire firstEmpire, Empire secondEmpire, GameEntityGUID contextGUID)
	{
		for (int i = 0; i < this.termsAvailability.Count; i++)
		{
			ContextualDiplomaticTermAvailability contextualDiplomaticTermAvailability = this.termsAvailability[i];
			if (contextualDiplomaticTermAvailability.TermName == termName && contextualDiplomaticTermAvailability.FirstEmpireIndex == firstEmpire.Index && contextualDiplomaticTermAvailability.SecondEmpireIndex == secondEmpire.Index && contextualDiplomaticTermAvailability.ContextGUID == contextGUID)
			{
				return false;
			}
		}
		return true;
	}
	/// <summary>
	/// Counts, across every top-level (non-subterm) definition and every other major empire, the
	/// available contexts that have not been seen yet. With two terms that each have one unseen
	/// context against each of three rivals, the result is 6.
	/// </summary>
	int IContextualDiplomacyService.GetNewlyAvailableTermCount(Empire watchingEmpire)
	{
		PrerequisiteContext prerequisiteContext = new PrerequisiteContext(watchingEmpire.SimulationObject);
		// The watching empire is registered as the interpreter's main context; the other empire's
		// slot is overwritten for each rival inside the loop.
		prerequisiteContext.InterpreterContext.Register(InterpreterContext.ContextName, watchingEmpire.SimulationObject);
		int newlyAvailableCount = 0;
		using (IEnumerator<ContextualDiplomaticTermDefinition> termDefinitionEnumerator = this.contextualTermsDatabase.GetEnumerator())
		{
			while (termDefinitionEnumerator.MoveNext())
			{
				ContextualDiplomaticTermDefinition contextualDiplomaticTermDefinition = termDefinitionEnumerator.Current;
				if (!contextualDiplomaticTermDefinition.IsSubterm)
				{
					using (IEnumerator<MajorEmpire> majorEmpireEnumerator = this.Game.EnumerableMajorEmpires.GetEnumerator())
					{
						while (majorEmpireEnumerator.MoveNext())
						{
							Empire empire = majorEmpireEnumerator.Current;
							if (empire != watchingEmpire)
							{
								// Both buffers are cleared before each FillAvailableContexts call,
								// so contexts from the previous term or empire are not counted
								// again.
								this.contextCache.Clear();
								this.failureInfosCache.Clear();
								prerequisiteContext.InterpreterContext.Register(ContextualDiplomaticTermDefinition.OtherEmpireContextName, empire.SimulationObject);
								contextualDiplomaticTermDefinition.FillAvailableContexts(watchingEmpire, empire, prerequisiteContext, this.contextCache, this.failureInfosCache);
								for (int i = 0; i < this.contextCache.Count; i++)
								{
									if (this.IsTermNewlyAvailable(contextualDiplomaticTermDefinition.Name, watchingEmpire, empire, this.contextCache[i]))
									{
										newlyAvailableCount++;
									}
								}
							}
						}
					}
				}
			}
		}
		return newlyAvailableCount;
	}
	/// <summary>
	/// Same count as GetNewlyAvailableTermCount, restricted to one rival; the rival is registered
	/// once, before the loop, because it never changes.
	/// </summary>
	int IContextualDiplomacyService.GetNewlyAvailableTermCountWithEmpire(Empire watchingEmpire, Empire otherEmpire)
	{
		Gui.Assert(watchingEmpire != otherEmpire);
		PrerequisiteContext prerequisiteContext = new PrerequisiteContext(watchingEmpire.SimulationObject);
		prerequisiteContext.InterpreterContext.Register(InterpreterContext.ContextName, watchingEmpire.SimulationObject);
		prerequisiteContext.InterpreterContext.Register(ContextualDiplomaticTermDefinition.OtherEmpireContextName, otherEmpire.SimulationObject);
		int newlyAvailableCount = 0;
		using (IEnumerator<ContextualDiplomaticTermDefinition> termDefinitionEnumerator = this.contextualTermsDatabase.GetEnumerator())
		{
			while (termDefinitionEnumerator.MoveNext())
			{
				ContextualDiplomaticTermDefinition contextualDiplomaticTermDefinition = termDefinitionEnumerator.Current;
				if (!contextualDiplomaticTermDefinition.IsSubterm)
				{
					this.contextCache.Clear();
					this.failureInfosCache.Clear();
					contextualDiplomaticTermDefinition.FillAvailableContexts(watchingEmpire, otherEmpire, prerequisiteContext, this.contextCache, this.failureInfosCache);
					for (int i = 0; i < this.contextCache.Count; i++)
					{
						if (this.IsTermNewlyAvailable(contextualDiplomaticTermDefinition.Name, watchingEmpire, otherEmpire, this.contextCache[i]))
						{
							newlyAvailableCount++;
						}
					}
				}
			}
		}
		return newlyAvailableCount;
	}
	/// <summary>
	/// Marks a term and context as seen for the ordered pair. A duplicate call returns early, so it
	/// neither adds a second record nor raises the event.
	/// </summary>
	void IContextualDiplomacyService.NotifyTermNoLongerNewlyAvailable(StaticString termName, Empire firstEmpire, Empire secondEmpire, GameEntityGUID contextGUID)
	{
		for (int i = 0; i < this.termsAvailability.Count; i++)
		{
			ContextualDiplomaticTermAvailability contextualDiplomaticTermAvailability = this.termsAvailability[i];
			if (contextualDiplomaticTermAvailability.TermName == termName && contextualDiplomaticTermAvailability.FirstEmpireIndex == firstEmpire.Index && contextualDiplomaticTermAvailability.SecondEmpireIndex == secondEmpire.Index && contextualDiplomaticTermAvailability.ContextGUID == contextGUID)
			{
				return;
			}
		}
		this.termsAvailability.Add(new ContextualDiplomaticTermAvailability(termName, firstEmpire.Index, secondEmpire.Index, contextGUID));
		if (this.OnTermNoLongerNewlyAvailable != null)
		{
			this.OnTermNoLongerNewlyAvailable(this, new EventArgs());
		}
	}
	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// Exchanges have been saved since the first version; each later element is read only when
		// the save is recent enough to hold it.
		this.activeExchanges = serializer.SerializeElement<ContextualDiplomaticExchange>("ActiveExchanges", this.activeExchanges);
		uint versionNumber = versionProvider.GetVersionNumber();
		if (versionNumber >= 1U)
		{
			// In saves older than version 1 this element is skipped, leaving
			// empireInteractionHistory null; LoadGame then builds it fresh.
			this.empireInteractionHistory = serializer.SerializeElement<int, Dictionary<int, ContextualDiplomacyManager.EmpireInteractionHistory>>("EmpireInteractionHistory", this.empireInteractionHistory);
		}
		if (versionNumber >= 2U)
		{
			this.activeCooldowns = serializer.SerializeElement<ContextualDiplomaticTermCooldown>("ActiveCooldowns", this.activeCooldowns);
		}
		if (versionNumber >= 3U)
		{
			this.termsAvailability = serializer.SerializeElement<ContextualDiplomaticTermAvailability>("TermsAvailability", this.termsAvailability);
		}
	}
	/// <summary>
	/// Runs after deserialization, so activeExchanges and the versioned fields are already filled
	/// when this method reaches them.
	/// </summary>
	public override IEnumerator LoadGame(Game game)
	{
		yield return base.LoadGame(game);
		for (int index = 0; index < this.activeExchanges.Count; index++)
		{
            // Loaded exchanges are registered again, as StartExchange does for new ones, so that
            // the Unregister call in ReleaseExchange has a matching registration.
            this.gameEntityRepositoryService.Register(this.activeExchanges[index]);
			this.activeExchanges[index].LoadGame(game);
		}
		// A null table means a new game or a save without this element. It is filled with a
		// default history (both turns -1) for every ordered pair of distinct indexes from 0 to
		// MajorEmpiresCount - 1; for 3 empires that gives 6 entries.
		if (this.empireInteractionHistory == null)
		{
			this.empireInteractionHistory = new Dictionary<int, Dictionary<int, ContextualDiplomacyManager.EmpireInteractionHistory>>(game.MajorEmpiresCount);
			for (int i = 0; i < game.MajorEmpiresCount; i++)
			{
				Dictionary<int, ContextualDiplomacyManager.EmpireInteractionHistory> dictionary = new Dictionary<int, ContextualDiplomacyManager.EmpireInteractionHistory>(game.MajorEmpiresCount);
				this.empireInteractionHistory.Add(i, dictionary);
				for (int j = 0; j < game.MajorEmpiresCount; j++)
				{
					if (i != j)
					{
						dictionary.Add(j, new ContextualDiplomacyManager.EmpireInteractionHistory());
					}
				}
			}
		}
		// The term database is fetched here, so the newly-available counts can only be used after
		// LoadGame.
		this.contextualTermsDatabase = Databases.GetDatabase<ContextualDiplomaticTermDefinition>(false);
		yield break;
	}
	/// <summary>
	/// Each handler is attached immediately after its service binding has been yielded, because the
	/// delegate must first store the service in its field. This manager is published as
	/// IContextualDiplomacyService only after every binding has finished.
	/// </summary>
	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices();
		yield return base.BindService<IGameEntityRepositoryService>(delegate(IGameEntityRepositoryService service)
		{
			this.gameEntityRepositoryService = service;
		});
		yield return base.BindService<IEventService>(delegate(IEventService service)
		{
			this.eventService = service;
		});
		this.eventService.EventRaised += new EventHandler<EventRaisedEventArgs>(this.EventService_EventRaised);
		yield return base.BindService<IInfluenceService>(delegate(IInfluenceService service)
		{
			this.influenceService = service;
		});
		this.influenceService.InfluenceUpdated += new EventHandler(this.InfluenceService_InfluenceUpdated);
		yield return base.BindService<ITimeBubbleRepositoryService>(delegate(ITimeBubbleRepositoryService service)
		{
			this.timeBubblesService = service;
		});
		this.timeBubblesService.TimeBubblesCollectionChange += new EventHandler<CollectionChangeEventArgs>(this.TimeBubblesService_TimeBubblesCollectionChange);
		yield return base.BindService<IColonizedStarSystemRepositoryService>(delegate(IColonizedStarSystemRepositoryService service)
		{
			this.systemRepositoryService = service;
		});
		this.systemRepositoryService.OnColonizedStarSystemCollectionChanged += new CollectionChangeEventHandler(this.SystemRepositoryService_OnColonizedStarSystemCollectionChanged);
		yield return base.BindService<IDiplomaticWarRepositoryService>(delegate(IDiplomaticWarRepositoryService service)
		{
			this.warService = service;
		});
		this.warService.OnWarCollectionChange += new CollectionChangeEventHandler(this.WarService_OnWarCollectionChange);
		serviceContainer.AddService<IContextualDiplomacyService>(this);
		yield break;
	}
	/// <summary>
	/// Detaches each handler attached in BindServices and clears the fields, skipping any service
	/// that was never bound, before removing itself from the container.
	/// </summary>
	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		if (this.eventService != null)
		{
			this.eventService.EventRaised -= new EventHandler<EventRaisedEventArgs>(this.EventService_EventRaised);
			this.eventService = null;
		}
		if (this.influenceService != null)
		{
			this.influenceService.InfluenceUpdated -= new EventHandler(this.InfluenceService_InfluenceUpdated);
			this.influenceService = null;
		}
		if (this.timeBubblesService != null)
		{
			this.timeBubblesService.TimeBubblesCollectionChange -= new EventHandler<CollectionChangeEventArgs>(this.TimeBubblesService_TimeBubblesCollectionChange);
			this.timeBubblesService = null;
		}
		if (this.systemRepositoryService != null)
		{
			this.systemRepositoryService.OnColonizedStarSystemCollectionChanged -= new CollectionChangeEventHandler(this.SystemRepositoryService_OnColonizedStarSystemCollectionChanged);
			this.systemRepositoryService = null;
		}
		if (this.warService != null)
		{
			this.warService.OnWarCollectionChange -= new CollectionChangeEventHandler(this.WarService_OnWarCollectionChange);
			this.warService = null;
		}
		this.gameEntityRepositoryService = null;
		serviceContainer.RemoveService<IContextualDiplomacyService>();
		base.UnbindServices(serviceContainer);
	}
	/// <summary>
	/// Releases every remaining exchange directly, without the removal event or repository
	/// unregistration that ReleaseExchange performs.
	/// </summary>
	protected override void Releasing()
	{
		base.Releasing();
		for (int i = 0; i < this.activeExchanges.Count; i++)
		{
			this.activeExchanges[i].Release();
		}
		this.activeExchanges.Clear();
		this.contextualTermsDatabase = null;
	}
	/// <summary>
	/// An index of -1 rechecks every exchange; any other value limits the check to exchanges in
	/// which that empire takes part. Exchanges that are still applying effects are never cancelled
	/// here.
	/// </summary>
	private void ClientCancelInvalidExchanges(int empireInvolvedIndex = -1)
	{
		for (int i = this.activeExchanges.Count - 1; i >= 0; i--)
		{
			ContextualDiplomaticExchange contextualDiplomaticExchange = this.activeExchanges[i];
			if ((empireInvolvedIndex == -1 || (contextualDiplomaticExchange.FirstEmpireIndex == empireInvolvedIndex || contextualDiplomaticExchange.SecondEmpireIndex == empireInvolvedIndex)) && !contextualDiplomaticExchange.IsApplyingEffects && contextualDiplomaticExchange.MustBeCancelled())
			{
				this.CancelExchange(contextualDiplomaticExchange);
			}
		}
	}
	/// <summary>
	/// CancelOnWarDeclaration chooses which declarer ends the exchange. Disabled never cancels.
	/// When the attacker is the first empire (the sender), the exchange is cancelled only for Both
	/// or SenderOnly; when the attacker is the second empire (the receiver), only for Both or
	/// ReceiverOnly.
	/// </summary>
	private void ClientCancelExchangesFollowingWarDeclaration(Empire attacker)
	{
		// Walks backwards because CancelExchange removes the exchange from the list.
		for (int i = this.activeExchanges.Count - 1; i >= 0; i--)
		{
			ContextualDiplomaticExchange contextualDiplomaticExchange = this.activeExchanges[i];
			if (contextualDiplomaticExchange.CurrentTermDefinition != null)
			{
				if (contextualDiplomaticExchange.CurrentTermDefinition.CancelOnWarDeclaration != ContextualDiplomaticTermDefinition.WarDeclarationType.Disabled)
				{
					if (contextualDiplomaticExchange.FirstEmpire == attacker)
					{
						if (contextualDiplomaticExchange.CurrentTermDefinition.CancelOnWarDeclaration != ContextualDiplomaticTermDefinition.WarDeclarationType.Both && contextualDiplomaticExchange.CurrentTermDefinition.CancelOnWarDeclaration != ContextualDiplomaticTermDefinition.WarDeclarationType.SenderOnly)
						{
							continue;
						}
					}
					else if (contextualDiplomaticExchange.SecondEmpire == attacker && contextualDiplomaticExchange.CurrentTermDefinition.CancelOnWarDeclaration != ContextualDiplomaticTermDefinition.WarDeclarationType.Both && contextualDiplomaticExchange.CurrentTermDefinition.CancelOnWarDeclaration != ContextualDiplomaticTermDefinition.WarDeclarationType.ReceiverOnly)
					{
						continue;
					}
					this.CancelExchange(contextualDiplomaticExchange);
				}
			}
		}
	}
	/// <summary>
	/// Tells both empires about the cancellation and drops the cooldown started by this exchange's
	/// opening term, so a cancelled exchange does not lock the term out.
	/// </summary>
	private void CancelExchange(ContextualDiplomaticExchange exchange)
	{
		this.eventService.Notify(new EventContextualDiplomaticExchangeCancelled(exchange.FirstEmpire, exchange));
		this.eventService.Notify(new EventContextualDiplomaticExchangeCancelled(exchange.SecondEmpire, exchange));
		for (int i = this.activeCooldowns.Count - 1; i >= 0; i--)
		{
			ContextualDiplomaticTermCooldown contextualDiplomaticTermCooldown = this.activeCooldowns[i];
			if (contextualDiplomaticTermCooldown.TermName == exchange.FirstTermName && contextualDiplomaticTermCooldown.FirstEmpireIndex == exchange.FirstEmpireIndex && contextualDiplomaticTermCooldown.SecondEmpireIndex == exchange.SecondEmpireIndex && contextualDiplomaticTermCooldown.ContextGUID == exchange.ContextGUID)
			{
				this.activeCooldowns.RemoveAt(i);
			}
		}
		this.ReleaseExchange(exchange);
	}
	/// <summary>
	/// Raises the removal event before the exchange leaves the list and is released, so listeners
	/// can still read it.
	/// </summary>
	private void ReleaseExchange(ContextualDiplomaticExchange exchange)
	{
		this.NotifyExchangeCollectionChanged(CollectionChangeAction.Remove, exchange);
        this.gameEntityRepositoryService.Unregister(exchange);
		this.activeExchanges.Remove(exchange);
		exchange.Release();
	}
	/// <summary>
	/// Ignores fleet-attack events that involve privateers, and those whose empires have no history
	/// entry, such as minor empires. Otherwise it stamps the current turn under
	/// [attacked][attacker].
	/// </summary>
	private void EventService_EventRaised(object sender, EventRaisedEventArgs e)
	{
		EventFleetHasAttackedAnEnemy eventFleetHasAttackedAnEnemy = e.RaisedEvent as EventFleetHasAttackedAnEnemy;
		if (eventFleetHasAttackedAnEnemy == null)
		{
			return;
		}
		if (eventFleetHasAttackedAnEnemy.InvolvesPrivateers)
		{
			return;
		}
		if (!this.empireInteractionHistory.ContainsKey(eventFleetHasAttackedAnEnemy.AttackedEmpire.Index) || !this.empireInteractionHistory[eventFleetHasAttackedAnEnemy.AttackedEmpire.Index].ContainsKey(eventFleetHasAttackedAnEnemy.Empire.Index))
		{
			return;
		}
		Empire empire = eventFleetHasAttackedAnEnemy.Empire as Empire;
		Empire attackedEmpire = eventFleetHasAttackedAnEnemy.AttackedEmpire;
		ContextualDiplomacyManager.EmpireInteractionHistory empireInteractionHistory = this.empireInteractionHistory[attackedEmpire.Index][empire.Index];
		empireInteractionHistory.TurnOfLastFleetAttack = this.Game.Turn;
	}
	private void InfluenceService_InfluenceUpdated(object sender, EventArgs e)
	{
		this.ClientCancelInvalidExchanges(-1);
	}
	/// <summary>
	/// Only removals can invalidate exchanges, so additions and refreshes are ignored; the
	/// colonized-system handler below follows the same rule.
	/// </summary>
	private void TimeBubblesService_TimeBubblesCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		if (e.Action != CollectionChangeAction.Remove)
		{
			return;
		}
		this.ClientCancelInvalidExchanges(-1);
	}
	private void SystemRepositoryService_OnColonizedStarSystemCollectionChanged(object sender, CollectionChangeEventArgs e)
	{
		if (e.Action != CollectionChangeAction.Remove)
		{
			return;
		}
		this.ClientCancelInvalidExchanges(-1);
	}
	/// <summary>
	/// Only new wars matter: each empire in the attacker group is run through the war-declaration
	/// cancellation rules in turn.
	/// </summary>
	private void WarService_OnWarCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		if (e.Action != CollectionChangeAction.Add)
		{
			return;
		}
		WarInstance war = e.Element as WarInstance;
		global::Game.AssertNotNull(war);
		foreach (WarEmpire warEmpire in war.AttackerGroup)
		{
			this.ClientCancelExchangesFollowingWarDeclaration(warEmpire.Empire);
		}
	}
	private void NotifyExchangeCollectionChanged(CollectionChangeAction action, ContextualDiplomaticExchange exchange)
	{
		if (this.DiplomaticExchangeCollectionChange != null)
		{
			this.DiplomaticExchangeCollectionChange(this, new CollectionChangeEventArgs(action, exchange));
		}
	}
	/// <summary>
	/// Per ordered empire pair, holds the turn of the last fleet attack and of the last
	/// neighbouring colonization, with -1 meaning that it has not happened.
	/// </summary>
	private class EmpireInteractionHistory : ISerializable
	{
		public EmpireInteractionHistory()
		{
			this.TurnOfLastFleetAttack = -1;
			this.TurnOfLastNeighbourColonization = -1;
		}
		public int TurnOfLastFleetAttack { get; set; }
		public int TurnOfLastNeighbourColonization { get; set; }
		/// <summary>
		/// Both turns are saved as attributes, so the class has nothing to write as elements.
		/// </summary>
		public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
		{
			this.TurnOfLastFleetAttack = serializer.SerializeAttribute<int>("TurnOfLastFleetAttack", this.TurnOfLastFleetAttack);
			this.TurnOfLastNeighbourColonization = serializer.SerializeAttribute<int>("TurnOfLastNeighbourColonization", this.TurnOfLastNeighbourColonization);
		}
		public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
		{
		}
	}
}
