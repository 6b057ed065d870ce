/*
 * Base for quest tree nodes that react to one kind of game event. Execute filters each incoming
 * event by its runtime type and by the empire that raised it, then passes a match to the
 * subclass's typed Execute. After that it evaluates an optional list of condition objects and,
 * when everything passes, advances the current objective's progression. Success means the node is
 * satisfied, Running means it keeps waiting, and Failure comes only from a condition marked as a
 * failure condition. Conditions come from XML or the custom serializer, are bound through
 * Initialize and PostDeserialization, and are deep-copied by Clone so each copy owns its own set.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using UnityEngine;

public abstract class QuestExecutionTreeDecorator<T> : QuestExecutionTreeNode where T : GameEvent
{
	/// <summary>
	/// These defaults match the DefaultValue attributes below. XmlSerializer omits any value equal
	/// to its DefaultValue when writing, so a different constructor value would change what an
	/// omitted attribute reads back as.
	/// </summary>
	public QuestExecutionTreeDecorator()
	{
		QuestInitiatorFilter = QuestInitiatorFilter.AllEmpires;
		ProgressionIncrement = 0;
		StopAtFirstFailedCondition = false;
	}

	/// <summary>
	/// Base attributes are handled first, then this class's own, and each call's result is assigned
	/// back to its property. These keys are separate from the XmlAttribute names (for example
	/// "QuestInitiatorFilter" here versus "Initiator" in XML), so changing one format leaves the
	/// other untouched.
	/// </summary>
	public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		QuestInitiatorFilter = serializer.SerializeAttribute<QuestInitiatorFilter>("QuestInitiatorFilter", QuestInitiatorFilter);
		ProgressionIncrement = serializer.SerializeAttribute<int>("ProgressionIncrement", ProgressionIncrement);
		StopAtFirstFailedCondition = serializer.SerializeAttribute<bool>("StopAtFirstFailedCondition", StopAtFirstFailedCondition);
	}

	public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// Conditions holds different condition subclasses, which is why the option that records
		// each element's type name is set.
		Conditions = serializer.SerializeElement<QuestExecutionTreeCondition>("Conditions", Conditions, SerializationOption.SerializeTypeName | SerializationOption.ArrayOfAggregate);
	}

	/// <summary>
	/// Decides which empires' events are accepted; see CheckAgainstQuestInitiatorFilter.
	/// </summary>
	[XmlAttribute("Initiator")]
	[DefaultValue(QuestInitiatorFilter.AllEmpires)]
	public QuestInitiatorFilter QuestInitiatorFilter { get; set; }

	/// <summary>
	/// Value passed to the objective's progression on each full success; 0 makes
	/// IncrementProgression do nothing.
	/// </summary>
	[XmlAttribute("ProgressionIncrement")]
	[DefaultValue(0)]
	public int ProgressionIncrement { get; set; }

	/// <summary>
	/// When true, CheckConditions returns Running at the first ordinary failing condition without
	/// evaluating the rest.
	/// </summary>
	[XmlAttribute("StopAtFirstFailedCondition")]
	[DefaultValue(false)]
	public bool StopAtFirstFailedCondition { get; set; }

	/// <summary>
	/// Each element name maps to one concrete condition type, and XmlSerializer can only read
	/// condition types listed here. Some names differ from their types (Condition_AreEqual,
	/// Condition_ShipHasResource), and renaming an element breaks existing quest data that uses it.
	/// </summary>
	[XmlElement(ElementName = "Condition_HasSpecialNodes", Type = typeof(QuestExecutionTreeCondition_HasSpecialNodes))]
	[XmlElement(ElementName = "Condition_HasSystems", Type = typeof(QuestExecutionTreeCondition_HasSystems))]
	[XmlElement(ElementName = "Condition_HasPlanets", Type = typeof(QuestExecutionTreeCondition_HasPlanets))]
	[XmlElement(ElementName = "Condition_HasFidsi", Type = typeof(QuestExecutionTreeCondition_HasFidsi))]
	[XmlElement(ElementName = "Condition_SystemsHaveFidsi", Type = typeof(QuestExecutionTreeCondition_SystemsHaveFidsi))]
	[XmlElement(ElementName = "Condition_BattleEndedWithShips", Type = typeof(QuestExecutionTreeCondition_BattleEndedWithShips))]
	[XmlElement(ElementName = "Condition_IsSystemOwnedBy", Type = typeof(QuestExecutionTreeCondition_IsSystemOwnedBy))]
	[XmlElement(ElementName = "Condition_HasPopulationAmount", Type = typeof(QuestExecutionTreeCondition_HasPopulationAmount))]
	[XmlElement(ElementName = "Condition_HasPopulationDiversity", Type = typeof(QuestExecutionTreeCondition_HasPopulationDiversity))]
	[XmlElement(ElementName = "Condition_HasPopulationSlots", Type = typeof(QuestExecutionTreeCondition_HasPopulationSlots))]
	[XmlElement(ElementName = "Condition_HasHappiness", Type = typeof(QuestExecutionTreeCondition_HasHappiness))]
	[XmlElement(ElementName = "Condition_HasSystemDefense", Type = typeof(QuestExecutionTreeCondition_HasSystemDefense))]
	[XmlElement(ElementName = "Condition_HasPoliticsScore", Type = typeof(QuestExecutionTreeCondition_HasPoliticsScore))]
	[XmlElement(ElementName = "Condition_HasGarrisonComposition", Type = typeof(QuestExecutionTreeCondition_HasGarrisonComposition))]
	[XmlElement(ElementName = "Condition_FleetHasHero", Type = typeof(QuestExecutionTreeCondition_FleetHasHero))]
	[XmlElement(ElementName = "Condition_HasResource", Type = typeof(QuestExecutionTreeCondition_HasResource))]
	[XmlElement(ElementName = "Condition_HasFleets", Type = typeof(QuestExecutionTreeCondition_HasFleets))]
	[XmlElement(ElementName = "Condition_BattleEnded_FleetDestroyed", Type = typeof(QuestExecutionTreeCondition_BattleEnded_FleetDestroyed))]
	[XmlElement(ElementName = "Condition_IsFleetDockedOnNode", Type = typeof(QuestExecutionTreeCondition_IsFleetDockedOnNode))]
	[XmlElement(ElementName = "Condition_MinorFactionRelationship", Type = typeof(QuestExecutionTreeCondition_MinorFactionRelationship))]
	[XmlElement(ElementName = "Condition_GovernmentType", Type = typeof(QuestExecutionTreeCondition_GovernmentType))]
	[XmlElement(ElementName = "Condition_HasLaws", Type = typeof(QuestExecutionTreeCondition_HasLaws))]
	[XmlElement(ElementName = "Condition_CheckSenateComposition", Type = typeof(QuestExecutionTreeCondition_CheckSenateComposition))]
	[XmlElement(ElementName = "Condition_CheckDiplomaticRelation", Type = typeof(QuestExecutionTreeCondition_CheckDiplomaticRelation))]
	[XmlElement(ElementName = "Condition_ShipStats", Type = typeof(QuestExecutionTreeCondition_ShipStats))]
	[XmlElement(ElementName = "Condition_HasHeroes", Type = typeof(QuestExecutionTreeCondition_HasHeroes))]
	[XmlElement(ElementName = "Condition_CheckDiplomaticAbility", Type = typeof(QuestExecutionTreeCondition_CheckDiplomaticAbility))]
	[XmlElement(ElementName = "Condition_Pressure", Type = typeof(QuestExecutionTreeCondition_Pressure))]
	[XmlElement(ElementName = "Condition_DiplomaticContracts", Type = typeof(QuestExecutionTreeCondition_DiplomaticContracts))]
	[XmlElement(ElementName = "Condition_ManpowerDistribution", Type = typeof(QuestExecutionTreeCondition_ManpowerDistribution))]
	[XmlElement(ElementName = "Condition_HasManpower", Type = typeof(QuestExecutionTreeCondition_HasManpower))]
	[XmlElement(ElementName = "Condition_AreEqual", Type = typeof(QuestExecutionTreeCondition_AreVariablesEqual))]
	[XmlElement(ElementName = "Condition_FleetShipStats", Type = typeof(QuestExecutionTreeCondition_FleetShipStats))]
	[XmlElement(ElementName = "Condition_FleetShipStatsOnNode", Type = typeof(QuestExecutionTreeCondition_FleetShipStatsOnNode))]
	[XmlElement(ElementName = "Condition_ShipHasResource", Type = typeof(QuestExecutionTreeCondition_ShipHasResourceCost))]
	[XmlElement(ElementName = "Condition_HasTradeIncome", Type = typeof(QuestExecutionTreeCondition_HasTradeIncome))]
	[XmlElement(ElementName = "Condition_HasTradeRoutes", Type = typeof(QuestExecutionTreeCondition_HasTradeRoutes))]
	[XmlElement(ElementName = "Condition_HasDeposits", Type = typeof(QuestExecutionTreeCondition_HasDeposits))]
	[XmlElement(ElementName = "Condition_IsProgressionComplete", Type = typeof(QuestExecutionTreeCondition_IsProgressionComplete))]
	[XmlElement(ElementName = "Condition_CheckPath", Type = typeof(QuestExecutionTreeCondition_CheckPath))]
	[XmlElement(ElementName = "Condition_CheckInterpreter", Type = typeof(QuestExecutionTreeCondition_CheckInterpreter))]
	[XmlElement(ElementName = "Condition_TimerEnded", Type = typeof(QuestExecutionTreeCondition_TimerEnded))]
	[XmlElement(ElementName = "Condition_CountSimulationObjectsWithTag", Type = typeof(QuestExecutionTreeCondition_CountSimulationObjectsWithTag))]
	[XmlElement(ElementName = "Condition_IsVariableNotEmpty", Type = typeof(QuestExecutionTreeCondition_IsVariableNotEmpty))]
	[XmlElement(ElementName = "Condition_ExplorationProgress", Type = typeof(QuestExecutionTreeCondition_ExplorationProgress))]
	[XmlElement(ElementName = "Condition_FleetStatsOnNode", Type = typeof(QuestExecutionTreeCondition_FleetStatsOnNode))]
	public QuestExecutionTreeCondition[] Conditions { get; set; }

	[XmlIgnore]
	private IQuestManagementService questManagementService;

	[XmlIgnore]
	private IQuestRepositoryService questRepositoryService;

	/// <summary>
	/// MemberwiseClone copies fields shallowly, so the Conditions array is rebuilt with cloned
	/// elements. Without that, the copy and the original would share condition instances and any
	/// state they hold.
	/// </summary>
	public override object Clone()
	{
		QuestExecutionTreeDecorator<T> questExecutionTreeDecorator = (QuestExecutionTreeDecorator<T>)base.MemberwiseClone();
		if (Conditions != null)
		{
			questExecutionTreeDecorator.Conditions = new QuestExecutionTreeCondition[Conditions.Length];
			for (int i = 0; i < Conditions.Length; i++)
			{
				questExecutionTreeDecorator.Conditions[i] = (Conditions[i].Clone() as QuestExecutionTreeCondition);
			}
		}
		return questExecutionTreeDecorator;
	}

	/// <summary>
	/// Initializes conditions in order and stops at the first one that fails, leaving later ones
	/// uninitialized. A null Conditions array counts as success. Subclasses call this first and
	/// return false if it fails.
	/// </summary>
	public override bool Initialize(IQuestInitializationContext context)
	{
		if (Conditions != null)
		{
			for (int i = 0; i < Conditions.Length; i++)
			{
				if (!Conditions[i].Initialize(context))
				{
					return false;
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Evaluates conditions in array order. A failing condition marked IsFailureCondition returns
	/// Failure at once. Any other failure returns Running at once when StopAtFirstFailedCondition
	/// is set; otherwise evaluation continues and the result is Running. Example with conditions [A
	/// fails, B is a failure condition and fails]: with StopAtFirstFailedCondition false the result
	/// is Failure, with it true the result is Running and B never runs.
	/// </summary>
	public QuestExecutionState CheckConditions(IQuestExecutionContext context, GameEvent e)
	{
		if (Conditions == null)
		{
			if (GameManager.Preferences.QuestVerboseMode)
			{
				Quest.Log("[Quests] {0}'s decorator {1} passed conditions because there were none", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType()
				});
			}
			return QuestExecutionState.Success;
		}
		// Records ordinary failures so the loop can go on to later conditions, which may still be
		// failure conditions.
		bool allConditionsPassed = true;
		for (int i = 0; i < Conditions.Length; i++)
		{
			QuestExecutionTreeCondition questExecutionTreeCondition = Conditions[i];
			QuestExecutionState questExecutionState = questExecutionTreeCondition.Execute(context, e);
			// Inversion turns Success into Failure and every other state, Running included, into
			// Success.
			if (questExecutionTreeCondition.Inverted)
			{
				if (questExecutionState == QuestExecutionState.Success)
				{
					questExecutionState = QuestExecutionState.Failure;
				}
				else
				{
					questExecutionState = QuestExecutionState.Success;
				}
			}
			if (GameManager.Preferences.QuestVerboseMode)
			{
				Quest.Log("[Quests] {0}'s {1}'s condition {2} (#{3}) returned state {4}", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType(),
					questExecutionTreeCondition.GetType(),
					i,
					questExecutionState
				});
			}
			// Only the state after inversion is tested here.
			if (questExecutionState != QuestExecutionState.Success)
			{
				if (questExecutionTreeCondition.IsFailureCondition)
				{
					if (GameManager.Preferences.QuestVerboseMode)
					{
						Quest.Log("[Quests] {0}'s decorator {1} failed conditions because failureCondition {2} failed", new object[]
						{
							context.QuestDefinition.Name,
							base.GetType(),
							questExecutionTreeCondition.GetType()
						});
					}
					return QuestExecutionState.Failure;
				}
				if (StopAtFirstFailedCondition)
				{
					if (GameManager.Preferences.QuestVerboseMode)
					{
						Quest.Log("[Quests] {0}'s decorator {1} failed conditions because condition {2} failed and StopAtFirstFailedCondition is true", new object[]
						{
							context.QuestDefinition.Name,
							base.GetType(),
							questExecutionTreeCondition.GetType()
						});
					}
					return QuestExecutionState.Running;
				}
				allConditionsPassed = false;
			}
		}
		if (allConditionsPassed)
		{
			if (GameManager.Preferences.QuestVerboseMode)
			{
				Quest.Log("[Quests] {0}'s decorator {1} passed conditions", new object[]
				{
					context.QuestDefinition.Name,
					base.GetType()
				});
			}
			return QuestExecutionState.Success;
		}
		if (GameManager.Preferences.QuestVerboseMode)
		{
			Quest.Log("[Quests] {0}'s decorator {1} failed conditions because at least one was failed", new object[]
			{
				context.QuestDefinition.Name,
				base.GetType()
			});
		}
		return QuestExecutionState.Running;
	}

	/// <summary>
	/// The event is dropped with Running when it is null, is not of type T, or comes from an empire
	/// the initiator filter rejects. The subclass's typed Execute runs before the conditions, so
	/// any output variables or counters it updates change even when the conditions then fail.
	/// Progression advances only when both succeed.
	/// </summary>
	public override QuestExecutionState Execute(IQuestExecutionContext context, GameEvent e)
	{
		if (e == null)
		{
			return QuestExecutionState.Running;
		}
		T t = e as T;
		if (t == null)
		{
			return QuestExecutionState.Running;
		}
		if (!CheckAgainstQuestInitiatorFilter(context, e))
		{
			return QuestExecutionState.Running;
		}
		// Calls the abstract overload that takes T, because the typed argument makes it the more
		// specific match than this override.
		QuestExecutionState questExecutionState = Execute(context, t);
		if (questExecutionState == QuestExecutionState.Success)
		{
			questExecutionState = CheckConditions(context, t);
			if (questExecutionState == QuestExecutionState.Success)
			{
				IncrementProgression(context, t);
			}
		}
		return questExecutionState;
	}

	/// <summary>
	/// Passes the definition context to every condition after base processing. Every element of
	/// Conditions must be non-null, as Clone and Initialize also dereference each one.
	/// </summary>
	public override void PostDeserialization(QuestDefinition questDefinition, QuestStepDefinition stepDefinition, QuestObjectiveSetDefinition objectiveSetDefinition)
	{
		base.PostDeserialization(questDefinition, stepDefinition, objectiveSetDefinition);
		if (Conditions != null)
		{
			for (int i = 0; i < Conditions.Length; i++)
			{
				Conditions[i].PostDeserialization(questDefinition, stepDefinition, objectiveSetDefinition);
			}
		}
	}

	/// <summary>
	/// Subclass hook that tests the typed event. Return Success to let conditions and progression
	/// run, or Running to keep waiting.
	/// </summary>
	protected abstract QuestExecutionState Execute(IQuestExecutionContext context, T e);

	/// <summary>
	/// For an empire event, the per-empire setter is tried first with the event empire's index; if
	/// it returns false, the shared current progress is set instead. Other events go straight to
	/// SetCurrentProgress. ProgressionDirty is raised only when a setter returns true, and an
	/// invalid progression only logs a warning.
	/// </summary>
	protected void IncrementProgression(IQuestExecutionContext context, GameEvent e)
	{
		if (ProgressionIncrement != 0)
		{
			QuestProgressionRange progression = context.CurrentObjective.Progression;
			IEmpireEvent empireEvent = e as IEmpireEvent;
			if (empireEvent != null)
			{
				if (progression.IsValid)
				{
					if (progression.SetProgressForEmpire(ProgressionIncrement, empireEvent.Empire.Index, true))
					{
						context.CurrentObjective.ProgressionDirty = true;
					}
					else if (progression.SetCurrentProgress(ProgressionIncrement, true))
					{
						context.CurrentObjective.ProgressionDirty = true;
					}
				}
				else
				{
					Quest.LogWarning("[Quests] in quest {0} objective {1}, a {2} is trying to increment progression, but the progression is not valid!", new object[]
					{
						context.QuestDefinition.Name,
						context.CurrentObjective.Name,
						base.GetType().ToString()
					});
				}
			}
			else if (progression.IsValid)
			{
				if (progression.SetCurrentProgress(ProgressionIncrement, true))
				{
					context.CurrentObjective.ProgressionDirty = true;
				}
			}
			else
			{
				Quest.LogWarning("[Quests] in quest {0} objective {1}, a {2} is trying to increment progression, but the objective has no progression defined!", new object[]
				{
					context.QuestDefinition.Name,
					context.CurrentObjective.Name,
					base.GetType().ToString()
				});
			}
		}
	}

	/// <summary>
	/// AllEmpires accepts every event without inspecting it. Any other filter needs an EmpireEvent
	/// and compares its empire's Index with the current team or the participants. A missing team
	/// logs an error and rejects the event.
	/// </summary>
	protected bool CheckAgainstQuestInitiatorFilter(IQuestExecutionContext context, GameEvent e)
	{
		if (QuestInitiatorFilter != QuestInitiatorFilter.AllEmpires)
		{
			// Events that are not EmpireEvent instances cannot be matched to an empire, so they
			// are rejected with an error.
			EmpireEvent empireEvent = e as EmpireEvent;
			if (empireEvent == null)
			{
				Quest.LogError("[Quests] a quest initiator filter was defined on a {0} decorator not linked to an empire event !", new object[]
				{
					base.GetType().ToString()
				});
				return false;
			}
			Empire empire = empireEvent.Empire as Empire;
			Game.AssertNotNull(empire);
			switch (QuestInitiatorFilter)
			{
			case QuestInitiatorFilter.Empire:
				// Empire mode needs a team of exactly one member: a team of [3] accepts only
				// events from empire 3, and a two-member team rejects everything.
				if (context.CurrentTeam != null && context.CurrentTeam.Members.Length == 1)
				{
					return context.CurrentTeam.Members[0].Index == empire.Index;
				}
				Quest.LogError("[Quests] Tried to use QuestInitiatorFilter Empire on invalid context ! Current team is null, or contains more than one empire !", new object[0]);
				return false;
			case QuestInitiatorFilter.Team:
				if (context.CurrentTeam != null)
				{
					return context.CurrentTeam.ContainsEmpire(empire.Index);
				}
				Quest.LogError("[Quests] Tried to use QuestInitiatorFilter Empire on invalid context ! Current team is null", new object[0]);
				return false;
			// Accepts events only from empires outside the current team.
			case QuestInitiatorFilter.OtherEmpires:
				if (context.CurrentTeam != null)
				{
					return !context.CurrentTeam.ContainsEmpire(empire.Index);
				}
				Quest.LogError("[Quests] Tried to use QuestInitiatorFilter Empire on invalid context ! Current team is null", new object[0]);
				return false;
			case QuestInitiatorFilter.Participants:
				// Linear search through context.Participants by empire index.
				for (int i = 0; i < context.Participants.Length; i++)
				{
					if (context.Participants[i].Index == empire.Index)
					{
						return true;
					}
				}
				return false;
			default:
				// Reached only by a QuestInitiatorFilter value with no case above.
				throw new ArgumentOutOfRangeException();
			}
		}
		return true;
	}
}
