/*
 * Keeps an empire's political state and moves it on, turn by turn, through the ISenatePasses
 * coroutines. Static rule checks (CanActivateLaw, CanCancelLaw and the rest) only add failure
 * flags and change nothing; the instance methods then pass or cancel laws, seat senators and
 * switch governments, and each one refreshes the simulation and raises its own event. Support is
 * computed at turn end and then feeds both the choice of prime senator and the senators' support
 * statuses. The private lists sit behind read-only views made once in Initialize, so loading
 * refills them in place, and OnLoad has to run after a read to link the loaded senators and laws
 * back to this senate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Text;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;
using UnityEngine;

using Diagnostics = Cyrotor.Diagnostics;

/// <summary>
/// An empire's senate: its government, its senators (one per elected politics), the politics its
/// people may vote for, the laws it has unlocked and passed, and the schedule of its elections and
/// surveys. It is a child of the empire's simulation object (class "ClassSenate"); senators and
/// active laws are its children. The election processes read it as representatives owner, result
/// interpreter, candidate limit and seed provider; costs of laws and election actions resolve
/// against it.
/// </summary>
public partial class Senate : SimulationObjectWrapper, ISenatePasses, IRepresentativesOwner, IElectionResultInterpreter, IMaxElectionCandidateProvider, IRandomSeedProvider, ICostResolutionContext, ISerializable, IDumpable
{
	/// <summary>
	/// Name of the simulation descriptor the constructor looks up and puts on a new senate, if the
	/// database holds it.
	/// </summary>
	public static readonly StaticString ReadOnlyDescriptorName = "ClassSenate";

	/// <summary>
	/// Descriptor that dictatorships put on the senate; such a senate cannot redirect votes.
	/// </summary>
	public static readonly StaticString ReadOnlyGovernmentDictatorshipCommon = "GovernmentDictatorshipCommon";

	/// <summary>
	/// Registry path of the formula that ComputePoliticsUnlockThreshold tokenizes; the code
	/// supplies a default formula when the registry has no value.
	/// </summary>
	private static readonly StaticString PoliticsUnlockThresholdFormulaRegistryKey = "Gameplay/Empire/Agencies/DepartmentOfDomesticAffairs/PoliticsUnlockThresholdFormula";

	/// <summary>
	/// Builds the name of a politics' unlock score property: a politics named Green reads and
	/// writes the property "GreenUnlockScore" on the senate.
	/// </summary>
	private static readonly string PoliticsUnlockScoreFormat = "{0}UnlockScore";

	/// <summary>
	/// Conversion name passed to DepartmentOfTheTreasury.ConvertCostsTo when a law's costs are
	/// turned into its cancellation cost.
	/// </summary>
	private static readonly StaticString CancelLawConversion = "CancelLaw";

	/// <summary>
	/// One context shared by every senate and every thread; ComputePoliticsUnlockThreshold locks
	/// it, clears it and registers its variable before each run.
	/// </summary>
	private static readonly InterpreterContext interpreterContext = new InterpreterContext();

	/// <summary>
	/// Tokenized form of the unlock threshold formula, built on the first call and reused from then
	/// on, so later registry changes are not seen.
	/// </summary>
	private static object[] politicsUnlockThresholdFormulaTokens;

	private List<Senator> senators = new List<Senator>();

	private List<ActiveLaw> activeLaws = new List<ActiveLaw>();

	private List<PoliticsDefinition> availablePolitics = new List<PoliticsDefinition>();

	private List<LawDefinition> unlockedLaws = new List<LawDefinition>();

	private List<LawDefinition> recentlyUnlockedLaws = new List<LawDefinition>();

	private Dictionary<StaticString, float> populationPoliticsSupport = new Dictionary<StaticString, float>();

	/// <summary>
	/// Keyed by politics name; ParseElectionResult increments the entry of the prime senator's
	/// politics after each overwriting election.
	/// </summary>
	private Dictionary<StaticString, int> politicsHistory = new Dictionary<StaticString, int>();

	/// <summary>
	/// Slots gained and not yet acknowledged, raised by the UpdateUnlockedLaws pass and saved with
	/// the game.
	/// </summary>
	private int numberOfNewlyActiveLawSlots;

	/// <summary>
	/// -1 means no slot count recorded yet, so the first UpdateUnlockedLaws pass only records a
	/// baseline and counts no new slots.
	/// </summary>
	private int lastNumberOfActiveLawSlots = -1;

	/// <summary>
	/// Turn of the last overwriting election; the next scheduled election and the survey are both
	/// counted from it.
	/// </summary>
	private int lastElectionTurn;

	/// <summary>
	/// Set when SerializeElements reads a save, so the next OnLoad links the loaded senators and
	/// laws to this senate once and then clears it.
	/// </summary>
	private bool readFromSave;

	/// <summary>
	/// Kept only so the hero collection handler can be removed in Dispose; OnLoad subscribes once,
	/// while this field is still null.
	/// </summary>
	private DepartmentOfEducation departmentOfEducation;

	/// <summary>
	/// Initialize runs before anything else so the read-only views exist; the senate is then added
	/// as a child of the empire's simulation object.
	/// </summary>
	public Senate(Empire empire) : base("Senate")
	{
		this.Empire = empire;
		this.Initialize();
		IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
		SimulationDescriptor descriptor;
		if (database != null && database.TryGetValue(Senate.ReadOnlyDescriptorName, out descriptor))
		{
			base.AddDescriptor(descriptor, false);
		}
		empire.AddChild(this);
	}

	/// <summary>
	/// Used when loading; the empire comes with OnLoad.
	/// </summary>
	protected Senate()
	{
		// The empire and the government are set later by deserialization and OnLoad; until then
		// Empire is null.
		this.Initialize();
	}

	public event EventHandler<GovernmentChangeEventArgs> OnGovernmentChanged;

	public event CollectionChangeEventHandler OnActiveLawCollectionChanged;

	public event EventHandler OnNumberOfNewlyActiveLawSlotsChanged;

	public event EventHandler<ElectionResultEventArgs> OnElectionResultApplied;

	public event EventHandler<ElectionResultEventArgs> OnElectionResultUpdated;

	public Empire Empire { get; private set; }

	/// <summary>
	/// The senate has no GUID of its own and answers with its empire's.
	/// </summary>
	public GameEntityGUID GUID
	{
		get
		{
			return this.Empire.GUID;
		}
	}

	public ActiveGovernment Government { get; private set; }

	/// <summary>
	/// The read-only views wrap the private lists made in Initialize, so they follow every change
	/// to those lists.
	/// </summary>
	public ReadOnlyCollection<Senator> Senators { get; private set; }

	public ReadOnlyCollection<ActiveLaw> ActiveLaws { get; private set; }

	public ReadOnlyCollection<PoliticsDefinition> AvailablePolitics { get; private set; }

	public ReadOnlyCollection<LawDefinition> UnlockedLaws { get; private set; }

	/// <summary>
	/// Every politics of the database, unlocked or not.
	/// </summary>
	public PoliticsDefinition[] PoliticsDefinitions
	{
		get
		{
			// Passes false, so no exception is asked for; a missing database would then make this
			// getter fail.
			return Databases.GetDatabase<PoliticsDefinition>(false).GetValues();
		}
	}

	/// <summary>
	/// Share of the empire's people (0 to 1) leaning to each politics, by politics name, as the last
	/// end of turn computed it.
	/// </summary>
	public Dictionary<StaticString, float> PopulationPoliticsSupport
	{
		get
		{
			return this.populationPoliticsSupport;
		}
	}

	/// <summary>
	/// How many elections each politics has won (held the prime senator after them).
	/// </summary>
	public Dictionary<StaticString, int> PoliticsHistory
	{
		get
		{
			return this.politicsHistory;
		}
	}

	public PoliticalSupportHistory PoliticalSupportHistory { get; private set; }

	public ElectionSnapshot LastElectionSnapshot { get; private set; }

	public ElectionSnapshot LastSurveySnapshot { get; private set; }

	/// <summary>
	/// The senator with the most support, who carries the prime senator descriptor.
	/// </summary>
	public Senator PrimeSenator
	{
		// Linear scan for the flag set by UpdatePrimeSenator; null when no senator is seated or
		// none has been flagged yet.
		get
		{
			for (int i = 0; i < this.senators.Count; i++)
			{
				if (this.senators[i].IsPrimeSenator)
				{
					return this.senators[i];
				}
			}
			return null;
		}
	}

	/// <summary>
	/// The available politics most supported by the people; before any support is known, the prime
	/// senator's politics, else the first available one.
	/// </summary>
	public PoliticsDefinition MainPolitics
	{
		get
		{
			// Only available politics that have a support entry compete. For example, with
			// supports 0.2 and 0.5 the second politics wins; float.MinValue lets even a support of
			// 0 win when it is the only entry.
			PoliticsDefinition mainPolitics = null;
			float bestSupport = float.MinValue;
			for (int i = 0; i < this.availablePolitics.Count; i++)
			{
				float support;
				if (this.populationPoliticsSupport.TryGetValue(this.availablePolitics[i].Name, out support) && support > bestSupport)
				{
					bestSupport = support;
					mainPolitics = this.availablePolitics[i];
				}
			}
			if (mainPolitics != null)
			{
				return mainPolitics;
			}
			// Reached when no available politics has a support entry yet, for example before the
			// first RefreshEmpirePoliticsSupport pass.
			Senator primeSenator = this.PrimeSenator;
			if (primeSenator != null)
			{
				return primeSenator.Politics;
			}
			return this.availablePolitics.Count > 0 ? this.availablePolitics[0] : null;
		}
	}

	public StaticString MainPoliticsName
	{
		get
		{
			PoliticsDefinition mainPolitics = this.MainPolitics;
			return mainPolitics != null ? mainPolitics.Name : StaticString.Empty;
		}
	}

	public int SenatorSlotsCount
	{
		get
		{
			// The slot property is a float in the simulation and is rounded to the nearest int, so
			// 2.6 gives 3 seats.
			return Mathf.RoundToInt(base.GetPropertyValue(SimulationProperties.Senate.NumberOfSenatorSlots));
		}
	}

	/// <summary>
	/// Law slots gained since the player last looked at the laws; the laws screens reset it.
	/// </summary>
	public int NumberOfNewlyActiveLawSlots
	{
		get
		{
			return this.numberOfNewlyActiveLawSlots;
		}
		set
		{
			// The event is raised only on a real change, so assigning the same value twice
			// notifies nobody.
			if (this.numberOfNewlyActiveLawSlots != value)
			{
				this.numberOfNewlyActiveLawSlots = value;
				if (this.OnNumberOfNewlyActiveLawSlotsChanged != null)
				{
					this.OnNumberOfNewlyActiveLawSlotsChanged(this, EventArgs.Empty);
				}
			}
		}
	}

	public bool ForceAnticipatedElectionsAsap { get; set; }

	public bool ProcessSurveyAsap { get; set; }

	public bool CancelNextForcedElection { get; set; }

	public bool HasChangedGovernment { get; set; }

	public bool HasChangedMainPolitics { get; set; }

	public bool ProcessElectionThisTurn { get; private set; }

	public bool ProcessSurveyThisTurn { get; private set; }

	/// <summary>
	/// Turns left before the government may be changed again.
	/// </summary>
	public int GovernmentChangeCooldown { get; private set; }

	/// <summary>
	/// Every representative of the empire's councils, read lazily.
	/// </summary>
	public IEnumerable<Representative> Representatives
	{
		get
		{
			// Runs lazily: the agency and its councils are read when the caller enumerates, not
			// when the property is read.
			DepartmentOfDomesticAffairs departmentOfDomesticAffairs = this.Empire.GetAgency<DepartmentOfDomesticAffairs>();
			foreach (Council council in departmentOfDomesticAffairs.Councils)
			{
				foreach (Representative representative in council.Representatives)
				{
					yield return representative;
				}
			}
		}
	}

	public int MaxCandidates
	{
		get
		{
			// Elections offer exactly as many candidates as there are seats.
			return this.SenatorSlotsCount;
		}
	}

	public int RandomSeed
	{
		get
		{
			// Derived from the empire's GUID, so a given empire hands the same seed to every
			// election process.
			return this.Empire.GUID.ToInt32(null);
		}
	}

	/// <summary>
	/// Costs resolved against the senate take their stock from the empire, which is why laws and
	/// election actions can be paid from it.
	/// </summary>
	IGameEntity ICostResolutionContext.StockLocation
	{
		get
		{
			return this.Empire;
		}
	}

	SimulationObject ICostResolutionContext.StockLocationSimulationObject
	{
		get
		{
			return this.Empire.SimulationObject;
		}
	}

	private static int CurrentTurn
	{
		get
		{
			// Falls back to turn 0 when no game service or no game is running, which is also the
			// turn the cancellation and election checks then use.
			IGameService gameService = Services.GetService<IGameService>();
			global::Game game = gameService != null ? gameService.Game as global::Game : null;
			return game != null ? game.Turn : 0;
		}
	}

	#region Rules

	public static bool CanActivateLaw(Senate senate, LawDefinition lawDefinition)
	{
		List<StaticString> failureFlags = new List<StaticString>();
		// A fresh list is used only to satisfy the ref overload; the flags are thrown away and
		// only the yes or no is returned.
		return Senate.CanActivateLaw(senate, lawDefinition, ref failureFlags);
	}

	/// <summary>
	/// Adds a flag for each reason the law cannot be voted: already active, no free slot (forced
	/// laws need none), a forced law whose politics is not the prime senator's, a politics with no
	/// senator, the flags of every failing prerequisite, or costs the empire cannot pay.
	/// </summary>
	public static bool CanActivateLaw(Senate senate, LawDefinition lawDefinition, ref List<StaticString> failureFlags)
	{
		if (senate == null || lawDefinition == null)
		{
			return false;
		}
		// Only flags added by this call count, so a caller can gather flags from several checks
		// into one list; failureFlags must not be null here.
		int count = failureFlags.Count;
		int forcedCount = 0;
		for (int i = 0; i < senate.activeLaws.Count; i++)
		{
			if (senate.activeLaws[i].LawDefinition.Name == lawDefinition.Name)
			{
				failureFlags.AddOnce(LawDefinition.Tags.FailureAlreadyActive);
			}
			if (senate.activeLaws[i].IsForced)
			{
				// Forced laws are counted so the slot check below can leave them out.
				forcedCount++;
			}
		}
		PoliticsDefinition politics = lawDefinition.Politics;
		if (lawDefinition.IsForced)
		{
			Senator primeSenator = senate.PrimeSenator;
			// A forced law needs a prime senator of its own politics; a law with no politics
			// always fails this check.
			if (primeSenator == null || politics == null || primeSenator.Politics.Name != politics.Name)
			{
				failureFlags.AddOnce(LawDefinition.Tags.FailurePrimeSenator);
			}
		}
		else
		{
			int numberOfActiveLawSlots = Mathf.RoundToInt(senate.GetPropertyValue(SimulationProperties.Senate.NumberOfActiveLawSlots));
			// Example: 3 active laws, 1 of them forced, and 2 slots give 3 - 1 = 2 >= 2, so no
			// slot is free.
			if (senate.activeLaws.Count - forcedCount >= numberOfActiveLawSlots)
			{
				failureFlags.AddOnce(LawDefinition.Tags.FailureNoAvailableSlot);
			}
		}
		// Neutral politics and laws with no politics skip this check; every other law needs at
		// least one seated senator of its politics.
		if (politics != null && !politics.IsNeutral && !senate.senators.Exists(senator => senator.Politics.Name == politics.Name))
		{
			failureFlags.AddOnce(LawDefinition.Tags.FailureSupport);
		}
		Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(senate.SimulationObject, lawDefinition, ref failureFlags, LawDefinition.Tags.Prerequisite);
		if (lawDefinition.Costs != null)
		{
			for (int i = 0; i < lawDefinition.Costs.Length; i++)
			{
				// The first unaffordable cost is enough; the loop stops so FailureCost is added
				// once.
				if (!DepartmentOfTheTreasury.CanAffordCost(senate, lawDefinition, lawDefinition.Costs[i]))
				{
					failureFlags.AddOnce(LawDefinition.Tags.FailureCost);
					break;
				}
			}
		}
		return failureFlags.Count == count;
	}

	/// <summary>
	/// A law may be cancelled unless it is volatile, not cancellable, forced (without
	/// canStopForced), voted this very turn, or its cancellation cost cannot be paid.
	/// </summary>
	public static bool CanCancelLaw(Senate senate, ActiveLaw activeLaw, bool canStopForced, ref List<StaticString> failureFlags)
	{
		if (senate == null || activeLaw == null || !senate.activeLaws.Contains(activeLaw))
		{
			return false;
		}
		int count = failureFlags.Count;
		if (activeLaw.LawDefinition.IsVolatile)
		{
			failureFlags.AddOnce(ActiveLaw.Tags.FailureVolatile);
		}
		if (activeLaw.NoCancel)
		{
			failureFlags.AddOnce(ActiveLaw.Tags.FailureNoCancel);
		}
		if (activeLaw.IsForced && !canStopForced)
		{
			failureFlags.AddOnce(ActiveLaw.Tags.FailureForced);
		}
		// A law cannot be cancelled on the turn it began.
		if (activeLaw.BeginTurn == Senate.CurrentTurn)
		{
			failureFlags.AddOnce(ActiveLaw.Tags.FailureSameTurn);
		}
		// The cost is negated because a payment is a negative transfer; a zero cost skips the
		// affordability check entirely. CanTransferResources takes the amount by reference.
		float cost = -Senate.ComputeLawCancellationCost(senate, activeLaw);
		if (cost < 0f && !DepartmentOfTheTreasury.CanTransferResources(senate.Empire, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, ref cost))
		{
			failureFlags.AddOnce(ActiveLaw.Tags.FailureCost);
		}
		return failureFlags.Count == count;
	}

	/// <summary>
	/// The law's costs, with bonus, converted to what cancelling costs (in empire points).
	/// </summary>
	public static float ComputeLawCancellationCost(Senate senate, ActiveLaw activeLaw)
	{
		// Each cost is taken with bonuses and converted through the CancelLaw conversion; a law
		// with no costs can be cancelled for free.
		float cost = 0f;
		LawDefinition lawDefinition = activeLaw.LawDefinition;
		if (lawDefinition.Costs == null)
		{
			return cost;
		}
		for (int i = 0; i < lawDefinition.Costs.Length; i++)
		{
			ICost lawCost = lawDefinition.Costs[i];
			float productionCost = DepartmentOfTheTreasury.GetProductionCostWithBonus(senate, lawDefinition, lawCost, null);
			cost += DepartmentOfTheTreasury.ConvertCostsTo(Senate.CancelLawConversion, lawCost.ResourceName, productionCost, senate);
		}
		return cost;
	}

	/// <summary>
	/// The action's prerequisites must hold for the senate and its costs be affordable.
	/// </summary>
	public static bool CanApplyElectionAction(Senate senate, ElectionActionDefinition electionActionDefinition, List<StaticString> failureFlags)
	{
		if (senate == null || electionActionDefinition == null)
		{
			return false;
		}
		// Unlike the law checks, a null list is accepted here and replaced by a local one, which
		// the caller never sees.
		if (failureFlags == null)
		{
			failureFlags = new List<StaticString>();
		}
		int count = failureFlags.Count;
		Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(senate.SimulationObject, electionActionDefinition, ref failureFlags, ElectionActionDefinition.Tags.Prerequisite);
		if (electionActionDefinition.Costs != null)
		{
			for (int i = 0; i < electionActionDefinition.Costs.Length; i++)
			{
				if (!DepartmentOfTheTreasury.CanAffordCost(senate, electionActionDefinition, electionActionDefinition.Costs[i]))
				{
					failureFlags.AddOnce(ElectionActionDefinition.Tags.FailureCost);
					break;
				}
			}
		}
		return failureFlags.Count == count;
	}

	/// <summary>
	/// The target must sit in this senate, a prime senator must exist, and the interaction's
	/// prerequisites must hold for the target. Costs are paid, or refused, when processing.
	/// </summary>
	public static bool CanExecuteSenatorInteraction(Senate senate, Senator targetedSenator, SenatorInteractionDefinition interaction, ref List<StaticString> failureFlags)
	{
		// These early failures add no flag, so a false result can come with an unchanged list.
		if (senate == null || targetedSenator == null || interaction == null || !senate.senators.Contains(targetedSenator) || senate.PrimeSenator == null)
		{
			return false;
		}
		int count = failureFlags.Count;
		// The prerequisites are checked against the targeted senator, not the senate.
		Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(targetedSenator.SimulationObject, interaction, ref failureFlags);
		return failureFlags.Count == count;
	}

	/// <summary>
	/// Refused when the next government is the current one, the current one is fixed, the empire is
	/// not happy enough for the next one, or cannot pay for it.
	/// </summary>
	public static bool CanChangeGovernment(Senate senate, GovernmentDefinition currentGovernmentDefinition, GovernmentDefinition nextGovernmentDefinition, ref List<StaticString> failureFlags)
	{
		if (senate == null || nextGovernmentDefinition == null)
		{
			return false;
		}
		if (failureFlags == null)
		{
			failureFlags = new List<StaticString>();
		}
		// Unlike the other checks, this one clears the list first, so the result is judged on this
		// check's flags alone.
		failureFlags.Clear();
		if (currentGovernmentDefinition != null && currentGovernmentDefinition.Name == nextGovernmentDefinition.Name)
		{
			failureFlags.AddOnce(GovernmentDefinition.Tag.FailureAlreadyActive);
		}
		if (currentGovernmentDefinition != null && currentGovernmentDefinition.Fixed)
		{
			failureFlags.AddOnce(GovernmentDefinition.Tag.FailureFixed);
		}
		// Happiness is read from the empire and compared with what the next government asks for;
		// costs below are checked against the empire as well.
		if (senate.Empire.GetPropertyValue(SimulationProperties.Empire.Happiness) < nextGovernmentDefinition.GetRequiredHappiness(senate.Empire))
		{
			failureFlags.AddOnce(GovernmentDefinition.Tag.FailureHappiness);
		}
		if (nextGovernmentDefinition.Costs != null)
		{
			for (int i = 0; i < nextGovernmentDefinition.Costs.Length; i++)
			{
				if (!DepartmentOfTheTreasury.CanAffordCost(senate.Empire, nextGovernmentDefinition, nextGovernmentDefinition.Costs[i]))
				{
					failureFlags.AddOnce(GovernmentDefinition.Tag.FailureCost);
					break;
				}
			}
		}
		return failureFlags.Count == 0;
	}

	/// <summary>
	/// Unlock score a locked politics needs, from the registry formula over the number of politics
	/// already available.
	/// </summary>
	public static float ComputePoliticsUnlockThreshold(int availablePoliticsCount)
	{
		if (Senate.politicsUnlockThresholdFormulaTokens == null)
		{
			string formula = Runtime.Registry.GetValue<string>(Senate.PoliticsUnlockThresholdFormulaRegistryKey, "100 * $(AvailablePoliticsCount)");
			Senate.politicsUnlockThresholdFormulaTokens = Interpreter.TokenizeToReversePolishNotation(formula);
		}
		// The lock keeps two callers from clearing and filling the shared context at once.
		lock (Senate.interpreterContext)
		{
			Senate.interpreterContext.Clear();
			// With the default formula and 3 politics already available, the threshold is 100 * 3
			// = 300.
			Senate.interpreterContext.Register("AvailablePoliticsCount", (float)availablePoliticsCount);
			try
			{
				return Convert.ToSingle(Interpreter.Execute(Senate.politicsUnlockThresholdFormulaTokens, Senate.interpreterContext));
			}
			catch (Exception ex)
			{
				Game.LogException(ex);
			}
		}
		// Reached only when the formula throws; an infinite threshold means no score can ever
		// unlock a politics.
		return float.PositiveInfinity;
	}

	#endregion

	#region Laws

	/// <summary>
	/// Pays the law's costs from the senate, then passes it.
	/// </summary>
	public ActiveLaw ActivateLaw(LawDefinition lawDefinition, GameEntityGUID lawGUID)
	{
		DepartmentOfTheTreasury departmentOfTheTreasury = this.Empire.GetAgency<DepartmentOfTheTreasury>();
		if (lawDefinition.Costs != null)
		{
			for (int i = 0; i < lawDefinition.Costs.Length; i++)
			{
				ICost cost = lawDefinition.Costs[i];
				float amount = DepartmentOfTheTreasury.GetProductionCostWithBonus(this, lawDefinition, cost);
				// Amounts are taken with bonuses and paid as negative transfers from the senate; a
				// failed payment is only logged, and the law is passed either way.
				if (!departmentOfTheTreasury.TryTransferResources(this, cost.ResourceName, -amount))
				{
					Diagnostics.LogWarning("Could not pay {0} {1} for law '{2}'.", amount, cost.ResourceName, lawDefinition.Name);
				}
			}
		}
		return this.ProcessActivateLaw(lawDefinition, lawGUID);
	}

	/// <summary>
	/// Passes the law without any check or payment.
	/// </summary>
	public ActiveLaw ProcessActivateLaw(LawDefinition lawDefinition, GameEntityGUID lawGUID)
	{
		// The law is registered in the repository and added to the list before Apply, so it is
		// already in ActiveLaws while it applies.
		ActiveLaw activeLaw = new ActiveLaw(lawGUID, this, lawDefinition);
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService != null)
		{
			gameEntityRepositoryService.Register(activeLaw);
		}
		this.activeLaws.Add(activeLaw);
		activeLaw.Apply();
		this.OnActiveLawsChanged(CollectionChangeAction.Add, activeLaw);
		return activeLaw;
	}

	/// <summary>
	/// A player's cancellation pays the cancellation cost in empire points.
	/// </summary>
	public void CancelLaw(ActiveLaw activeLaw, bool fromUserInteraction, bool canStopForced, bool raiseGuiEvent)
	{
		if (activeLaw == null || !this.activeLaws.Contains(activeLaw))
		{
			return;
		}
		if (activeLaw.IsForced && !canStopForced)
		{
			Diagnostics.LogWarning("Law '{0}' is forced and cannot be cancelled.", activeLaw.LawDefinition.Name);
			return;
		}
		if (fromUserInteraction)
		{
			// Only cancellations by the player are charged; expiry and invalidation cancel the law
			// for free.
			float cost = Senate.ComputeLawCancellationCost(this, activeLaw);
			if (cost > 0f)
			{
				this.Empire.GetAgency<DepartmentOfTheTreasury>().TryTransferResources(this.Empire, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, -cost);
			}
		}
		// The definition is kept for the game event because the law is disposed at the end.
		LawDefinition lawDefinition = activeLaw.LawDefinition;
		activeLaw.Cancel(fromUserInteraction);
		this.activeLaws.Remove(activeLaw);
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService != null)
		{
			gameEntityRepositoryService.Unregister(activeLaw);
		}
		this.OnActiveLawsChanged(CollectionChangeAction.Remove, activeLaw);
		if (raiseGuiEvent)
		{
			IEventService eventService = Services.GetService<IEventService>();
			if (eventService != null)
			{
				eventService.Notify(new EventLawCancelled(this.Empire, lawDefinition));
			}
		}
		// Disposal comes last, so the collection event and the game event are given a law that is
		// not yet disposed.
		activeLaw.Dispose();
	}

	public void UnlockLaw(LawDefinition lawDefinition)
	{
		// The Contains check keeps both lists free of duplicates, so a law shows up as recently
		// unlocked only once.
		if (lawDefinition == null || this.unlockedLaws.Contains(lawDefinition))
		{
			return;
		}
		this.unlockedLaws.Add(lawDefinition);
		this.recentlyUnlockedLaws.Add(lawDefinition);
	}

	/// <summary>
	/// Laws unlocked since the list was last cleared.
	/// </summary>
	public List<LawDefinition> GetRecentlyUnlockedLaws(bool clear)
	{
		// The copy is returned so that clearing the internal list does not empty what the caller
		// holds.
		List<LawDefinition> laws = new List<LawDefinition>(this.recentlyUnlockedLaws);
		if (clear)
		{
			this.recentlyUnlockedLaws.Clear();
		}
		return laws;
	}

	private void OnActiveLawsChanged(CollectionChangeAction action, ActiveLaw activeLaw)
	{
		if (this.OnActiveLawCollectionChanged != null)
		{
			this.OnActiveLawCollectionChanged(this, new CollectionChangeEventArgs(action, activeLaw));
		}
	}

	#endregion

	#region Senators

	/// <summary>
	/// Seats a senator of the politics with the given support, registered under the GUID.
	/// </summary>
	public Senator CreateSenator(GameEntityGUID guid, PoliticsDefinition politics, float support, bool refresh)
	{
		Senator senator = new Senator(guid, politics);
		// OnLoad links the new senator to this senate before its descriptors and support are set.
		senator.OnLoad(this);
		if (politics.Descriptors != null)
		{
			for (int i = 0; i < politics.Descriptors.Length; i++)
			{
				senator.AddDescriptor(politics.Descriptors[i], false);
			}
		}
		senator.SetPropertyBaseValue(SimulationProperties.Senator.Support, support);
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService != null)
		{
			gameEntityRepositoryService.Register(senator);
		}
		this.senators.Add(senator);
		// The representative hero is refreshed only once the empire has its education agency.
		if (this.Empire.GetAgency<DepartmentOfEducation>() != null)
		{
			senator.UpdateRepresentativeHero();
		}
		senator.Refresh(false);
		// With refresh false the caller has to update the prime senator and the statuses itself;
		// ParseElectionResult does so after seating every candidate.
		if (refresh)
		{
			this.UpdatePrimeSenator();
			this.RefreshPoliticsSupportStatus();
			base.Refresh(false);
		}
		return senator;
	}

	public void RemoveSenator(Senator senator, bool refresh)
	{
		// Remove returns false for a senator not seated here, and then nothing else happens.
		if (senator == null || !this.senators.Remove(senator))
		{
			return;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService != null)
		{
			gameEntityRepositoryService.Unregister(senator);
		}
		// The senator's hero descriptors are removed before it is detached and disposed.
		senator.RemoveAllHeroDescriptors();
		base.RemoveChild(senator);
		senator.Dispose();
		if (refresh)
		{
			this.UpdatePrimeSenator();
			base.Refresh(false);
		}
	}

	/// <summary>
	/// The senator with the most support becomes prime senator; on a tie the earlier seated one.
	/// </summary>
	public void UpdatePrimeSenator()
	{
		Senator previousPrimeSenator = this.PrimeSenator;
		Senator primeSenator = null;
		for (int i = 0; i < this.senators.Count; i++)
		{
			// Support is compared strictly, so a later senator replaces the current choice only
			// with more support.
			if (primeSenator == null || this.senators[i].GetPropertyValue(SimulationProperties.Senator.Support) > primeSenator.GetPropertyValue(SimulationProperties.Senator.Support))
			{
				primeSenator = this.senators[i];
			}
		}
		for (int i = 0; i < this.senators.Count; i++)
		{
			this.senators[i].SetPrimeSenator(this.senators[i], this.senators[i] == primeSenator);
		}
		// The flag is only set, never cleared here; a change from no prime senator to one does not
		// set it.
		if (previousPrimeSenator != null && primeSenator != null && previousPrimeSenator.Politics.Name != primeSenator.Politics.Name)
		{
			this.HasChangedMainPolitics = true;
		}
	}

	/// <summary>
	/// Gives each senator the support status whose range holds its politics' popular support.
	/// </summary>
	public void RefreshPoliticsSupportStatus()
	{
		IDatabase<PoliticsSupportStatusDefinition> database = Databases.GetDatabase<PoliticsSupportStatusDefinition>(false);
		if (database == null)
		{
			return;
		}
		PoliticsSupportStatusDefinition[] statuses = database.GetValues();
		for (int i = 0; i < this.senators.Count; i++)
		{
			float support;
			// A politics with no support entry is looked up with a support of 0.
			this.populationPoliticsSupport.TryGetValue(this.senators[i].Politics.Name, out support);
			PoliticsSupportStatusDefinition status = null;
			for (int j = 0; j < statuses.Length; j++)
			{
				// Ranges are half-open: with ranges [0, 0.25) and [0.25, 1), a support of 0.25
				// takes the second status. No matching range gives a null status.
				if (support >= statuses[j].MinValue && support < statuses[j].MaxValue)
				{
					status = statuses[j];
					break;
				}
			}
			this.senators[i].SetPoliticsSupportStatus(status);
			this.senators[i].Refresh(false);
		}
	}

	#endregion

	#region Politics

	/// <summary>
	/// Makes the politics available to elections; unless silent, the empire is told. With
	/// unlockMaximumImpact its unlock score is raised to the threshold.
	/// </summary>
	public void UnlockPolitics(PoliticsDefinition politicsDefinition, bool silent, bool unlockMaximumImpact)
	{
		if (politicsDefinition == null || this.availablePolitics.Contains(politicsDefinition))
		{
			return;
		}
		if (unlockMaximumImpact)
		{
			// The threshold is computed before the politics is added, so with 2 politics available
			// and the default formula the score is raised to at least 200; a higher score is kept.
			StaticString unlockScore = string.Format(Senate.PoliticsUnlockScoreFormat, politicsDefinition.Name);
			base.SetPropertyBaseValue(unlockScore, Mathf.Max(base.GetPropertyValue(unlockScore), Senate.ComputePoliticsUnlockThreshold(this.availablePolitics.Count)));
		}
		this.availablePolitics.Add(politicsDefinition);
		// The count is mirrored into a simulation property so that formulas can read it.
		base.SetPropertyBaseValue(SimulationProperties.Senate.UnlockedPoliticsCount, (float)this.availablePolitics.Count);
		base.Refresh(false);
		if (!silent)
		{
			IEventService eventService = Services.GetService<IEventService>();
			if (eventService != null)
			{
				eventService.Notify(new EventPoliticsUnlocked(this.Empire, politicsDefinition));
			}
		}
	}

	public float GetPoliticsExperience(PoliticsDefinition politicsDefinition)
	{
		return base.GetPropertyValue(politicsDefinition.ExperiencePropertyName);
	}

	#endregion

	#region Government

	/// <summary>
	/// Ends the current government and starts the new one; a silent change (game setup, debug)
	/// runs no government action, raises no game event and sets no cooldown.
	/// </summary>
	public void SetGovernment(GovernmentDefinition governmentDefinition, GovernmentDefinition nextGovernmentDefinition, bool silent)
	{
		if (governmentDefinition == null)
		{
			return;
		}
		// A silent change never arms the cancellation of the next forced election.
		if (!silent && governmentDefinition.CancelNextForcedElection)
		{
			this.CancelNextForcedElection = true;
		}
		if (this.Government != null)
		{
			if (!silent)
			{
				// The old government's end actions run only on a real change; its simulation is
				// unbound in every case before the new one is bound.
				this.Government.OnEnd(this);
			}
			this.Government.UnbindSimulation(this);
		}
		this.Government = new ActiveGovernment(governmentDefinition, nextGovernmentDefinition);
		// The duration depends on the government that follows, so it is computed once the new
		// ActiveGovernment exists.
		this.Government.SetDuration(governmentDefinition.ComputeDuration(this, this.Government.NextGovernmentDefinition));
		this.Government.BindSimulation(this, false);
		if (!silent)
		{
			this.GovernmentChangeCooldown = governmentDefinition.ChangeGovernmentCooldown;
			this.Government.OnStart(this);
			IEventService eventService = Services.GetService<IEventService>();
			if (eventService != null)
			{
				eventService.Notify(new EventGovernmentStarted(this.Empire, this.Government));
			}
		}
		// The empire is refreshed before listeners hear of the change, so they read the new
		// government's effects.
		this.Empire.Refresh(false);
		this.RaiseGovernmentChanged();
	}

	/// <summary>
	/// An empire-wide rebellion overthrows the government: the empire falls into its anarchy.
	/// </summary>
	public void TriggerRebellion()
	{
		// A government already tagged as anarchy cannot fall again, so a second rebellion does
		// nothing.
		if (this.Government == null || this.Government.Definition.Tags.Contains(GovernmentDefinition.Tag.Anarchy))
		{
			return;
		}
		GovernmentDefinition anarchy = this.Government.Definition.AnarchyGovernmentDefinition;
		if (anarchy == null)
		{
			Diagnostics.LogWarning("Government '{0}' has no anarchy to fall into.", this.Government.Definition.Name);
			return;
		}
		// Anarchy starts with no next government and as a non-silent change, so it sets its own
		// cooldown and raises the events.
		this.SetGovernment(anarchy, null, false);
	}

	private void RaiseGovernmentChanged()
	{
		if (this.OnGovernmentChanged != null)
		{
			this.OnGovernmentChanged(this, new GovernmentChangeEventArgs(this.Government));
		}
	}

	#endregion

	#region Elections

	/// <summary>
	/// Carries only the turn of the next election.
	/// </summary>
	public struct ElectionInfo
	{
		public ElectionInfo(int turn)
		{
			this.Turn = turn;
		}

		public int Turn;
	}

	/// <summary>
	/// Anticipated elections take place this turn; else the last election turn plus the turns
	/// between elections.
	/// </summary>
	public ElectionInfo GetNextElectionInfo()
	{
		if (this.ForceAnticipatedElectionsAsap)
		{
			return new ElectionInfo(Senate.CurrentTurn);
		}
		// Example: last election on turn 10 with 20 turns between elections gives turn 30.
		return new ElectionInfo(this.lastElectionTurn + Mathf.RoundToInt(base.GetPropertyValue(SimulationProperties.Senate.TurnsBetweenElections)));
	}

	/// <summary>
	/// The first null candidate entry or null politics decides the code.
	/// </summary>
	public ElectionResultCode IsElectionResultValid(ElectionResult electionResult)
	{
		if (electionResult.Candidates == null)
		{
			return ElectionResultCode.NullCandidates;
		}
		// An empty candidate list is still valid, and an overwrite with it leaves the senate with
		// no senators.
		for (int i = 0; i < electionResult.Candidates.Count; i++)
		{
			if (electionResult.Candidates[i] == null)
			{
				return ElectionResultCode.NullCandidateData;
			}
			if (electionResult.Candidates[i].Politics == null)
			{
				return ElectionResultCode.NullPolitics;
			}
		}
		return ElectionResultCode.Valid;
	}

	/// <summary>
	/// With overwrite, the elected candidates replace the senators (each under the GUID the
	/// candidate carries), their politics gain the candidates' experience and the election is
	/// recorded. Without overwrite, the senators whose GUID a candidate carries take its support.
	/// </summary>
	public void ParseElectionResult(ElectionResult electionResult, bool overwrite)
	{
		if (this.IsElectionResultValid(electionResult) != ElectionResultCode.Valid)
		{
			return;
		}
		// Used for results that update support without replacing the senate: the prime senator may
		// change, but no election is counted.
		if (!overwrite)
		{
			for (int i = 0; i < electionResult.Candidates.Count; i++)
			{
				ElectionResult.CandidateData candidate = electionResult.Candidates[i];
				// A candidate whose GUID matches no seated senator is skipped.
				Senator senator = this.senators.Find(s => s.GUID == candidate.GUID);
				if (senator != null)
				{
					senator.SetPropertyBaseValue(SimulationProperties.Senator.Support, candidate.Support);
					senator.Refresh(false);
				}
			}
			this.UpdatePrimeSenator();
			base.Refresh(false);
			if (this.OnElectionResultUpdated != null)
			{
				this.OnElectionResultUpdated(this, new ElectionResultEventArgs(electionResult));
			}
			return;
		}
		// Runs backwards because RemoveSenator takes each senator out of the list being walked.
		for (int i = this.senators.Count - 1; i >= 0; i--)
		{
			this.RemoveSenator(this.senators[i], false);
		}
		for (int i = 0; i < electionResult.Candidates.Count; i++)
		{
			ElectionResult.CandidateData candidate = electionResult.Candidates[i];
			// Refresh is false so the prime senator and the statuses are worked out once, after
			// all candidates are seated.
			this.CreateSenator(candidate.GUID, candidate.Politics, candidate.Support, false);
			if (candidate.ExperienceGain != 0)
			{
				StaticString experience = candidate.Politics.ExperiencePropertyName;
				// The gain is added to the base value, so experience builds up from one election
				// to the next.
				base.SetPropertyBaseValue(experience, base.GetPropertyBaseValue(experience) + candidate.ExperienceGain);
			}
		}
		this.LastElectionSnapshot.ParseElectionResult(electionResult);
		// Recording the turn restarts the election cycle that UpdateGovernment and
		// GetNextElectionInfo count from.
		this.lastElectionTurn = Senate.CurrentTurn;
		base.SetPropertyBaseValue(SimulationProperties.Senate.ElectionCount, base.GetPropertyBaseValue(SimulationProperties.Senate.ElectionCount) + 1f);
		this.UpdatePrimeSenator();
		this.RefreshPoliticsSupportStatus();
		// Read after UpdatePrimeSenator, so the win is credited to the new prime senator's
		// politics.
		Senator primeSenator = this.PrimeSenator;
		if (primeSenator != null)
		{
			int wins;
			this.politicsHistory.TryGetValue(primeSenator.Politics.Name, out wins);
			this.politicsHistory[primeSenator.Politics.Name] = wins + 1;
		}
		base.Refresh(false);
		this.Empire.Refresh(false);
		if (this.OnElectionResultApplied != null)
		{
			this.OnElectionResultApplied(this, new ElectionResultEventArgs(electionResult));
		}
		IEventService eventService = Services.GetService<IEventService>();
		if (eventService != null)
		{
			eventService.Notify(new EventElectionFinished(this.Empire, electionResult));
		}
	}

	/// <summary>
	/// Ok and Valid are the same code: an interpretable result.
	/// </summary>
	public enum ElectionResultCode
	{
		Ok = 0,
		Valid = 0,
		NullCandidates,
		NullCandidateData,
		NullPolitics
	}

	#endregion

	#region Passes

	/// <summary>
	/// Forced laws of the prime senator's politics that can be passed are voted through a forced
	/// activation order.
	/// </summary>
	IEnumerator ISenatePasses.GameSererState_Turn_Ended_ActiveForcedLaws(string context, string name)
	{
		Senator primeSenator = this.PrimeSenator;
		if (primeSenator == null)
		{
			yield break;
		}
		// Each law goes through an order posted on the server instead of being activated here; a
		// law already active fails CanActivateLaw and is not ordered again.
		foreach (LawDefinition lawDefinition in primeSenator.Politics.FindForcedLaws())
		{
			if (Senate.CanActivateLaw(this, lawDefinition))
			{
				this.Empire.PlayerControllers.Server.PostOrder(new OrderActivateLaw(this.Empire.Index, lawDefinition.Name, true));
			}
		}
	}

	/// <summary>
	/// Laws whose prerequisites no longer hold, or whose politics lost its senator, are cancelled.
	/// </summary>
	IEnumerator ISenatePasses.GameClientState_Turn_End_CancelInvalidLaws(string context, string name)
	{
		// Runs backwards because CancelLaw removes the law from the list.
		for (int i = this.activeLaws.Count - 1; i >= 0; i--)
		{
			ActiveLaw activeLaw = this.activeLaws[i];
			PoliticsDefinition politics = activeLaw.Politics;
			bool valid = Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(base.SimulationObject, activeLaw.LawDefinition, LawDefinition.Tags.Prerequisite);
			// Uses the same support rule as CanActivateLaw: a non-neutral law needs a seated
			// senator of its politics.
			if (politics != null && !politics.IsNeutral && !this.senators.Exists(senator => senator.Politics.Name == politics.Name))
			{
				valid = false;
			}
			if (!valid)
			{
				// Cancellation here is free, may stop forced laws and raises the game event.
				this.CancelLaw(activeLaw, false, true, true);
			}
		}
		yield break;
	}

	/// <summary>
	/// Laws that reached their planned end are terminated; the others count down.
	/// </summary>
	IEnumerator ISenatePasses.GameClientState_Turn_Begin_ProcessCompletedLaws(string context, string name)
	{
		int turn = Senate.CurrentTurn;
		for (int i = this.activeLaws.Count - 1; i >= 0; i--)
		{
			ActiveLaw activeLaw = this.activeLaws[i];
			// Infinite laws and laws with a negative planned end never expire here.
			if (activeLaw.IsInfinite || activeLaw.PlannedEndTurn < 0)
			{
				continue;
			}
			// Example: a planned end of turn 12 leaves 2 turns on turn 10; on turn 13 the
			// difference -1 is clamped to 0 and the law is cancelled without a game event.
			activeLaw.RemainingTurns = Math.Max(0, activeLaw.PlannedEndTurn - turn);
			if (activeLaw.RemainingTurns == 0)
			{
				this.CancelLaw(activeLaw, false, true, false);
			}
		}
		yield break;
	}

	/// <summary>
	/// Laws of the available politics whose prerequisites now hold are unlocked, and new law slots
	/// are counted.
	/// </summary>
	IEnumerator ISenatePasses.GameClientState_Turn_Begin_UpdateUnlockedLaws(string context, string name)
	{
		for (int i = 0; i < this.availablePolitics.Count; i++)
		{
			LawDefinition[] lawDefinitions = this.availablePolitics[i].LawDefinitions;
			for (int j = 0; j < lawDefinitions.Length; j++)
			{
				// Only laws of available politics are considered; laws already unlocked are
				// skipped before their prerequisites are checked.
				if (!this.unlockedLaws.Contains(lawDefinitions[j]) && Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(base.SimulationObject, lawDefinitions[j], LawDefinition.Tags.Prerequisite))
				{
					this.UnlockLaw(lawDefinitions[j]);
				}
			}
		}
		int numberOfActiveLawSlots = Mathf.RoundToInt(base.GetPropertyValue(SimulationProperties.Senate.NumberOfActiveLawSlots));
		// Only increases are counted: going from 2 to 3 slots adds 1. A drop adds nothing, but it
		// still becomes the new baseline.
		if (this.lastNumberOfActiveLawSlots >= 0 && numberOfActiveLawSlots > this.lastNumberOfActiveLawSlots)
		{
			this.NumberOfNewlyActiveLawSlots += numberOfActiveLawSlots - this.lastNumberOfActiveLawSlots;
		}
		this.lastNumberOfActiveLawSlots = numberOfActiveLawSlots;
		yield break;
	}

	/// <summary>
	/// Locked politics whose unlock score reached the threshold become available.
	/// </summary>
	IEnumerator ISenatePasses.GameClientState_Turn_Begin_UnlockPolitics(string context, string name)
	{
		PoliticsDefinition[] politicsDefinitions = this.PoliticsDefinitions;
		for (int i = 0; i < politicsDefinitions.Length; i++)
		{
			PoliticsDefinition politics = politicsDefinitions[i];
			if (this.availablePolitics.Contains(politics))
			{
				continue;
			}
			float score = base.GetPropertyValue(string.Format(Senate.PoliticsUnlockScoreFormat, politics.Name));
			// The threshold is computed again each time, so an unlock within this pass raises the
			// bar for the next politics: with the default formula, 200 before it and 300 after. A
			// score of 0 never unlocks, even when the threshold is 0.
			if (score > 0f && score >= Senate.ComputePoliticsUnlockThreshold(this.availablePolitics.Count))
			{
				this.UnlockPolitics(politics, false, false);
			}
		}
		yield break;
	}

	/// <summary>
	/// Sums the star system populations' scores per politics, weighted by their size, into shares
	/// of the whole, records them in the support history and updates the senators' statuses.
	/// </summary>
	IEnumerator ISenatePasses.GameClientState_Turn_End_RefreshEmpirePoliticsSupport(string context, string name)
	{
		DepartmentOfTheInterior departmentOfTheInterior = this.Empire.GetAgency<DepartmentOfTheInterior>();
		if (departmentOfTheInterior == null)
		{
			yield break;
		}
		PoliticsDefinition[] politicsDefinitions = this.PoliticsDefinitions;
		Dictionary<StaticString, float> scores = new Dictionary<StaticString, float>();
		float total = 0f;
		for (int i = 0; i < politicsDefinitions.Length; i++)
		{
			float score = 0f;
			foreach (Population population in departmentOfTheInterior.PopulationsByAffinity.Values)
			{
				PopulationStarSystem populationStarSystem = population as PopulationStarSystem;
				if (populationStarSystem != null)
				{
					// Each star system's score is weighted by its population count; other
					// population kinds add nothing.
					score += populationStarSystem.GetPoliticsScore(politicsDefinitions[i]) * population.Count;
				}
			}
			scores[politicsDefinitions[i].Name] = score;
			total += score;
		}
		// The table is rebuilt each time, so it holds every politics of the database, available or
		// not.
		this.populationPoliticsSupport.Clear();
		foreach (KeyValuePair<StaticString, float> score in scores)
		{
			// Example: scores 30 and 10 make shares 0.75 and 0.25; when the total is not above
			// float.Epsilon, every share is 0.
			this.populationPoliticsSupport[score.Key] = total > float.Epsilon ? score.Value / total : 0f;
		}
		// The history records the new shares before the statuses are refreshed from them.
		this.PoliticalSupportHistory.AddRecord(Senate.CurrentTurn, this);
		this.RefreshPoliticsSupportStatus();
		base.Refresh(false);
		yield break;
	}

	/// <summary>
	/// Each locked politics' unlock score grows by its trend over the empire's populations.
	/// </summary>
	IEnumerator ISenatePasses.GameClientState_Turn_End_CollectPoliticsUnlockTrends(string context, string name)
	{
		DepartmentOfTheInterior departmentOfTheInterior = this.Empire.GetAgency<DepartmentOfTheInterior>();
		if (departmentOfTheInterior == null)
		{
			yield break;
		}
		PoliticsDefinition[] politicsDefinitions = this.PoliticsDefinitions;
		for (int i = 0; i < politicsDefinitions.Length; i++)
		{
			PoliticsDefinition politics = politicsDefinitions[i];
			// Available politics and politics with no trend property gain no score.
			if (this.availablePolitics.Contains(politics) || politics.PopulationModifier == null || StaticString.IsNullOrEmpty(politics.PopulationModifier.TrendPropertyName))
			{
				continue;
			}
			float trend = 0f;
			foreach (Population population in departmentOfTheInterior.PopulationsByAffinity.Values)
			{
				trend += population.GetPropertyValue(politics.PopulationModifier.TrendPropertyName);
			}
			StaticString unlockScore = string.Format(Senate.PoliticsUnlockScoreFormat, politics.Name);
			// The trend is added to the base value, so the score builds up over turns until
			// UnlockPolitics reads it against the threshold.
			base.SetPropertyBaseValue(unlockScore, base.GetPropertyBaseValue(unlockScore) + trend);
		}
		base.Refresh(false);
		yield break;
	}

	/// <summary>
	/// Counts the government down (its end starts the next one) and decides whether this turn
	/// holds the senate elections or the survey before them.
	/// </summary>
	IEnumerator ISenatePasses.GameClientState_Turn_End_UpdateGovernment(string context, string name)
	{
		if (this.GovernmentChangeCooldown > 0)
		{
			this.GovernmentChangeCooldown--;
		}
		if (this.Government != null && this.Government.ConsiderDuration)
		{
			this.Government.RemainingTurns--;
			if (this.Government.RemainingTurns <= 0)
			{
				// A government with no next definition starts again with its own definition; the
				// new one is started with no next government.
				GovernmentDefinition next = this.Government.NextGovernmentDefinition ?? this.Government.Definition;
				this.SetGovernment(next, null, false);
			}
		}
		int turn = Senate.CurrentTurn;
		int turnsBetweenElections = Mathf.RoundToInt(base.GetPropertyValue(SimulationProperties.Senate.TurnsBetweenElections));
		int nextElectionTurn = this.lastElectionTurn + turnsBetweenElections;
		int turnsBeforeSurvey = Mathf.RoundToInt(base.GetPropertyValue(SimulationProperties.Senate.TurnsBeforeSurvey));
		// With 0 turns between elections only forced elections take place. The Asap flags are read
		// here but not cleared.
		this.ProcessElectionThisTurn = this.ForceAnticipatedElectionsAsap || (turnsBetweenElections > 0 && turn >= nextElectionTurn);
		// The survey comes exactly turnsBeforeSurvey turns before the election: last election 10,
		// 20 between and 3 before give the survey on turn 27 and the election from turn 30.
		this.ProcessSurveyThisTurn = this.ProcessSurveyAsap || (turnsBetweenElections > 0 && turnsBeforeSurvey > 0 && turn == nextElectionTurn - turnsBeforeSurvey);
		yield break;
	}

	#endregion

	#region Load and release

	/// <summary>
	/// Senators and laws read from a save are linked to the senate and put back in the repository;
	/// those seated in this session already are.
	/// </summary>
	public void OnLoad()
	{
		if (this.readFromSave)
		{
			// Cleared first, so a second OnLoad does not link the loaded senators and laws again.
			this.readFromSave = false;
			for (int i = 0; i < this.senators.Count; i++)
			{
				this.senators[i].OnLoad(this);
			}
			for (int i = 0; i < this.activeLaws.Count; i++)
			{
				this.activeLaws[i].OnLoad(this);
			}
		}
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		if (gameEntityRepositoryService != null)
		{
			for (int i = 0; i < this.senators.Count; i++)
			{
				// The Contains checks let OnLoad run more than once without registering an entity
				// twice.
				if (!gameEntityRepositoryService.Contains(this.senators[i].GUID))
				{
					gameEntityRepositoryService.Register(this.senators[i]);
				}
			}
			for (int i = 0; i < this.activeLaws.Count; i++)
			{
				if (!gameEntityRepositoryService.Contains(this.activeLaws[i].GUID))
				{
					gameEntityRepositoryService.Register(this.activeLaws[i]);
				}
			}
		}
		// Subscribes only once, since the field stays set until Dispose.
		if (this.departmentOfEducation == null)
		{
			this.departmentOfEducation = this.Empire.GetAgency<DepartmentOfEducation>();
			if (this.departmentOfEducation != null)
			{
				this.departmentOfEducation.ActiveHeroesCollectionChange += this.DepartmentOfEducation_ActiveHeroesCollectionChange;
			}
		}
		if (this.Government != null)
		{
			// Listeners are told about a government that was loaded or set earlier, even though it
			// has not changed.
			this.RaiseGovernmentChanged();
		}
	}

	public void OnLoadGame(Game game)
	{
		for (int i = 0; i < this.senators.Count; i++)
		{
			this.senators[i].OnLoadGame(game);
		}
		for (int i = 0; i < this.activeLaws.Count; i++)
		{
			this.activeLaws[i].OnLoadGame(game);
		}
	}

	protected override void Dispose(bool disposing)
	{
		// A second Dispose returns at once.
		if (this.disposed)
		{
			return;
		}
		if (disposing)
		{
			if (this.departmentOfEducation != null)
			{
				this.departmentOfEducation.ActiveHeroesCollectionChange -= this.DepartmentOfEducation_ActiveHeroesCollectionChange;
				this.departmentOfEducation = null;
			}
			for (int i = 0; i < this.senators.Count; i++)
			{
				this.senators[i].Dispose();
			}
			this.senators.Clear();
			for (int i = 0; i < this.activeLaws.Count; i++)
			{
				this.activeLaws[i].Dispose();
			}
			this.activeLaws.Clear();
			// The snapshots are disposed, and the event lists are dropped so that no handler keeps
			// this senate alive.
			this.LastElectionSnapshot.Dispose();
			this.LastSurveySnapshot.Dispose();
			this.OnGovernmentChanged = null;
			this.OnActiveLawCollectionChanged = null;
			this.OnNumberOfNewlyActiveLawSlotsChanged = null;
			this.OnElectionResultApplied = null;
			this.OnElectionResultUpdated = null;
			this.Empire = null;
		}
		base.Dispose(disposing);
	}

	private void Initialize()
	{
		this.Senators = this.senators.AsReadOnly();
		this.ActiveLaws = this.activeLaws.AsReadOnly();
		this.AvailablePolitics = this.availablePolitics.AsReadOnly();
		this.UnlockedLaws = this.unlockedLaws.AsReadOnly();
		this.LastElectionSnapshot = new ElectionSnapshot();
		this.LastSurveySnapshot = new ElectionSnapshot();
		// The record limit is a delegate, so it follows changes to the turns between elections; it
		// is never less than 1.
		this.PoliticalSupportHistory = new PoliticalSupportHistory();
		// The history spans one election cycle.
		this.PoliticalSupportHistory.GetMaxRecordsDelegate = () => Mathf.Max(1, Mathf.RoundToInt(this.GetPropertyValue(SimulationProperties.Senate.TurnsBetweenElections)));
	}

	/// <summary>
	/// A hero leaving may empty a seat; any other change may give a seat a better hero.
	/// </summary>
	private void DepartmentOfEducation_ActiveHeroesCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		// The element is taken as a Hero and may be null; it is passed on to every senator either
		// way.
		Hero hero = e.Element as Hero;
		for (int i = 0; i < this.senators.Count; i++)
		{
			if (e.Action == CollectionChangeAction.Remove)
			{
				this.senators[i].DepartmentOfEducation_HeroRemoved(hero);
			}
			else
			{
				this.senators[i].DepartmentOfEducation_HeroUpdated(hero);
			}
		}
	}

	#endregion

	#region Serialization

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// Read and write go through the same calls: each one returns the loaded value when reading
		// and the current value when writing.
		this.lastElectionTurn = serializer.SerializeAttribute<int>("LastElectionTurn", this.lastElectionTurn);
		this.GovernmentChangeCooldown = serializer.SerializeAttribute<int>("GovernmentChangeCooldown", this.GovernmentChangeCooldown);
		this.ForceAnticipatedElectionsAsap = serializer.SerializeAttribute<bool>("ForceAnticipatedElectionsAsap", this.ForceAnticipatedElectionsAsap);
		this.ProcessSurveyAsap = serializer.SerializeAttribute<bool>("ProcessSurveyAsap", this.ProcessSurveyAsap);
		this.CancelNextForcedElection = serializer.SerializeAttribute<bool>("CancelNextForcedElection", this.CancelNextForcedElection);
		this.HasChangedGovernment = serializer.SerializeAttribute<bool>("HasChangedGovernment", this.HasChangedGovernment);
		this.HasChangedMainPolitics = serializer.SerializeAttribute<bool>("HasChangedMainPolitics", this.HasChangedMainPolitics);
		this.numberOfNewlyActiveLawSlots = serializer.SerializeAttribute<int>("NumberOfNewlyActiveLawSlots", this.numberOfNewlyActiveLawSlots);
		this.lastNumberOfActiveLawSlots = serializer.SerializeAttribute<int>("LastNumberOfActiveLawSlots", this.lastNumberOfActiveLawSlots);
	}

	/// <summary>
	/// Definitions are saved by name; on load the lists are refilled in place, so the read-only
	/// views stay valid.
	/// </summary>
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// Senators and laws are serialized whole, while politics and laws are saved only by name.
		this.Government = serializer.SerializeElement<ActiveGovernment>("Government", this.Government);
		List<Senator> senatorList = serializer.SerializeElement<Senator>("Senators", this.senators, "Senator");
		List<ActiveLaw> activeLawList = serializer.SerializeElement<ActiveLaw>("ActiveLaws", this.activeLaws, "ActiveLaw");
		List<string> availablePoliticsNames = serializer.SerializeElement<string>("AvailablePolitics", this.availablePolitics.ConvertAll(politics => (string)politics.Name), "Politics");
		List<string> unlockedLawNames = serializer.SerializeElement<string>("UnlockedLaws", this.unlockedLaws.ConvertAll(law => (string)law.Name), "Law");
		// These dictionaries have no read-only view, so the instances the serializer returns can
		// simply be assigned.
		this.populationPoliticsSupport = serializer.SerializeElement("PopulationPoliticsSupport", this.populationPoliticsSupport);
		this.politicsHistory = serializer.SerializeElement("PoliticsHistory", this.politicsHistory);
		this.LastElectionSnapshot = serializer.SerializeElement<ElectionSnapshot>("LastElectionSnapshot", this.LastElectionSnapshot);
		this.LastSurveySnapshot = serializer.SerializeElement<ElectionSnapshot>("LastSurveySnapshot", this.LastSurveySnapshot);
		this.PoliticalSupportHistory = serializer.SerializeElement<PoliticalSupportHistory>("PoliticalSupportHistory", this.PoliticalSupportHistory);
		// Writing stops here, before any list is refilled.
		if (serializer.Mode != Serializer.SerializationMode.Read)
		{
			return;
		}
		this.readFromSave = true;
		Senate.Refill(this.senators, senatorList);
		Senate.Refill(this.activeLaws, activeLawList);
		Senate.Refill(this.availablePolitics, Senate.FindDefinitions<PoliticsDefinition>(availablePoliticsNames));
		Senate.Refill(this.unlockedLaws, Senate.FindDefinitions<LawDefinition>(unlockedLawNames));
	}

	private static void Refill<T>(List<T> list, List<T> values)
	{
		// Guards the case where the serializer hands back the list it was given; clearing it would
		// then also empty the values.
		if (object.ReferenceEquals(list, values))
		{
			return;
		}
		list.Clear();
		if (values != null)
		{
			list.AddRange(values);
		}
	}

	private static List<T> FindDefinitions<T>(List<string> names) where T : IDatatableElement
	{
		List<T> definitions = new List<T>();
		IDatabase<T> database = Databases.GetDatabase<T>(false);
		if (names == null || database == null)
		{
			return definitions;
		}
		for (int i = 0; i < names.Count; i++)
		{
			T definition;
			// A name missing from the database is logged and dropped, so the loaded list can be
			// shorter than the saved one.
			if (database.TryGetValue(names[i], out definition))
			{
				definitions.Add(definition);
			}
			else
			{
				Game.LogError("[Senate] '{0}' could not be found in the {1} database.", names[i], typeof(T).Name);
			}
		}
		return definitions;
	}

	#endregion

	#region Dump

	public void DumpAsText(StringBuilder content, string indent)
	{
		content.AppendFormat("{0}Government: {1} ({2} turns), cooldown {3}\r\n", indent, this.Government, this.Government != null ? this.Government.RemainingTurns : 0, this.GovernmentChangeCooldown);
		content.AppendFormat("{0}LastElectionTurn: {1}\r\n", indent, this.lastElectionTurn);
		for (int i = 0; i < this.senators.Count; i++)
		{
			Senator senator = this.senators[i];
			// "R" writes the float in round-trip form, so two dumps show the same text only when
			// the support values are exactly equal.
			content.AppendFormat("{0}[Senator#{1}] {2} {3}{4}\r\n", indent, senator.GUID, senator.Politics.Name, senator.GetPropertyValue(SimulationProperties.Senator.Support).ToString("R"), senator.IsPrimeSenator ? " prime" : string.Empty);
		}
		for (int i = 0; i < this.activeLaws.Count; i++)
		{
			content.AppendFormat("{0}[Law#{1}] {2} {3}-{4}\r\n", indent, this.activeLaws[i].GUID, this.activeLaws[i].LawDefinition.Name, this.activeLaws[i].BeginTurn, this.activeLaws[i].PlannedEndTurn);
		}
		for (int i = 0; i < this.availablePolitics.Count; i++)
		{
			content.AppendFormat("{0}[Politics] {1}\r\n", indent, this.availablePolitics[i].Name);
		}
	}

	public byte[] DumpAsBytes()
	{
		MemoryStream stream = new MemoryStream();
		using (BinaryWriter writer = new BinaryWriter(stream))
		{
			// The fields are written in a fixed order, so dumps of two senates in the same state
			// give the same bytes.
			writer.Write(this.Government != null ? this.Government.ToString() : string.Empty);
			writer.Write(this.GovernmentChangeCooldown);
			writer.Write(this.lastElectionTurn);
			for (int i = 0; i < this.senators.Count; i++)
			{
				writer.Write((ulong)this.senators[i].GUID);
				writer.Write(this.senators[i].Politics.Name);
				writer.Write(this.senators[i].GetPropertyValue(SimulationProperties.Senator.Support));
			}
			for (int i = 0; i < this.activeLaws.Count; i++)
			{
				writer.Write((ulong)this.activeLaws[i].GUID);
				writer.Write(this.activeLaws[i].LawDefinition.Name);
			}
			for (int i = 0; i < this.availablePolitics.Count; i++)
			{
				writer.Write(this.availablePolitics[i].Name);
			}
		}
		// ToArray still works after the writer has closed the stream, which is why it is called
		// after the using block.
		byte[] result = stream.ToArray();
		stream.Close();
		return result;
	}

	#endregion
}
