/*
 * Keeps one empire's standing toward another and lets diplomacy add or drop its abilities, score
 * modifiers and attitude. It looks up empires and turns in the game held by the game service, so
 * most members need a running game. Abilities are unique by name, and the score is built with
 * bounds of -100 and 100 and advanced by EndTurnUpdate. The indices, turn and attitude name are
 * saved as attributes. The state is saved as a database reference, next to the abilities, the
 * score and the attitude annotations.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// How one empire (the owner) stands toward another: the relation state and the turn it began,
/// the diplomatic abilities granted, a score of modifiers, and the attitude the owner shows.
/// Empires are held as indices and looked up in the current game.
/// </summary>
public class DiplomaticRelation : ISerializable, IDiplomaticRelationManagment
{
	private List<DiplomaticAbility> diplomaticAbilities = new List<DiplomaticAbility>();

	private ScoreCalculator score;

	public DiplomaticRelation(int ownerEmpireIndex, int otherEmpireIndex, float turnDurationFactor)
	{
		this.OwnerEmpireIndex = ownerEmpireIndex;
		this.OtherEmpireIndex = otherEmpireIndex;
		// The turn duration factor goes to the score calculator together with the bounds of -100
		// and 100.
		this.score = new ScoreCalculator(turnDurationFactor, -100f, 100f);
		this.DiplomaticAbilities = this.diplomaticAbilities.AsReadOnly();
	}

	/// <summary>
	/// Used for loading. The factor of 1 is a placeholder, because SerializeElements replaces the
	/// score with the saved one.
	/// </summary>
	protected DiplomaticRelation()
	{
		this.score = new ScoreCalculator(1f, -100f, 100f);
		this.DiplomaticAbilities = this.diplomaticAbilities.AsReadOnly();
	}

	public event EventHandler AttitudeChange;

	public int OwnerEmpireIndex { get; private set; }

	public int OtherEmpireIndex { get; private set; }

	public DiplomaticRelationState State { get; private set; }

	public int TurnAtTheBeginningOfTheState { get; set; }

	public ReadOnlyCollection<DiplomaticAbility> DiplomaticAbilities { get; private set; }

	public ScoreCalculator Score
	{
		get
		{
			return this.score;
		}
	}

	public string AttitudeName { get; set; }

	public string[] AttitudeAnnotations { get; set; }

	/// <summary>
	/// Turns spent in the current state.
	/// </summary>
	public float RelationDuration
	{
		get
		{
			// Example: a state that began on turn 12 gives 3 on turn 15. The result is reset only
			// by SetDiplomaticRelationState or by setting TurnAtTheBeginningOfTheState.
			return DiplomaticRelation.CurrentGame.Turn - this.TurnAtTheBeginningOfTheState;
		}
	}

	private static Game CurrentGame
	{
		get
		{
			return Services.GetService<IGameService>().Game as Game;
		}
	}

	public Empire GetOwnerEmpire()
	{
		return DiplomaticRelation.CurrentGame.Empires[this.OwnerEmpireIndex];
	}

	public Empire GetOtherEmpire()
	{
		return DiplomaticRelation.CurrentGame.Empires[this.OtherEmpireIndex];
	}

	public bool HasAbility(StaticString diplomaticAbilityName)
	{
		DiplomaticAbility diplomaticAbility;
		return this.TryFindDiplomaticAbility(diplomaticAbilityName, out diplomaticAbility);
	}

	public bool TryFindDiplomaticAbility(StaticString diplomaticAbilityName, out DiplomaticAbility diplomaticAbility)
	{
		// Abilities are matched by name only, and the first match is returned.
		diplomaticAbility = this.diplomaticAbilities.Find(ability => ability.Name == diplomaticAbilityName);
		return diplomaticAbility != null;
	}

	/// <summary>
	/// The fewest turns left before a turn transition of the current state applies, or -1 when the
	/// state has none.
	/// </summary>
	public int GetRemainingTurn()
	{
		int remainingTurns = -1;
		// Without a state, or when the state has no automatic transitions, the result is -1.
		if (this.State == null || this.State.AutomaticTransitions == null)
		{
			return remainingTurns;
		}
		for (int i = 0; i < this.State.AutomaticTransitions.Length; i++)
		{
			// Only turn-based transitions count, and other transition kinds are skipped. Example:
			// transitions with 5 and 3 turns left give 3.
			DiplomaticRelationStateTurnsTransition turnsTransition = this.State.AutomaticTransitions[i] as DiplomaticRelationStateTurnsTransition;
			if (turnsTransition != null)
			{
				int turns = turnsTransition.GetRemainingTurns(this);
				if (remainingTurns < 0 || turns < remainingTurns)
				{
					remainingTurns = turns;
				}
			}
		}
		return remainingTurns;
	}

	/// <summary>
	/// The attitude name is the suffix of its localization key; null while no attitude was set.
	/// </summary>
	public string GetAttitudeLocalizationKeySuffix()
	{
		return this.AttitudeName;
	}

	public void OnAttitudeChanged()
	{
		if (this.AttitudeChange != null)
		{
			this.AttitudeChange(this, EventArgs.Empty);
		}
	}

	/// <summary>
	/// Stores the state and the turn it begins. Notifying is left to the foreign affairs
	/// department, which passes notify on to its own event.
	/// </summary>
	public virtual void SetDiplomaticRelationState(DiplomaticRelationState diplomaticRelationState, bool notify = false)
	{
		this.State = diplomaticRelationState;
		this.TurnAtTheBeginningOfTheState = DiplomaticRelation.CurrentGame.Turn;
	}

	public void AddDiplomaticAbility(DiplomaticAbilityDefinition diplomaticAbilityDefinition)
	{
		// This overload stamps the new ability with the current turn.
		this.AddDiplomaticAbility(new DiplomaticAbility(diplomaticAbilityDefinition, DiplomaticRelation.CurrentGame.Turn));
	}

	public void AddDiplomaticAbility(DiplomaticAbility diplomaticAbility)
	{
		// An ability whose name is already present is ignored, so the first one granted keeps its
		// turn.
		if (!this.HasAbility(diplomaticAbility.Name))
		{
			this.diplomaticAbilities.Add(diplomaticAbility);
		}
	}

	public bool RemoveDiplomaticAbility(DiplomaticAbilityDefinition diplomaticAbilityDefinition)
	{
		// Removes every ability with the definition's name and reports whether at least one was
		// removed.
		return this.diplomaticAbilities.RemoveAll(ability => ability.Name == diplomaticAbilityDefinition.Name) > 0;
	}

	public int AddScoreModifier(ScoreCalculatorModifierDefinition definition, float multiplier = 1f)
	{
		// The returned id is the handle that RemoveScoreModifier needs later.
		return this.score.AddModifier(definition, multiplier, null);
	}

	public bool RemoveScoreModifier(int modifierId)
	{
		return this.score.RemoveModifier(modifierId);
	}

	public int RemoveModifiers(Predicate<ScoreCalculatorModifier> match)
	{
		return this.score.RemoveModifiers(match);
	}

	public int GetNumberOfScoreModifiersOfType(StaticString modifierName)
	{
		// Counts modifiers whose definition name matches, so the same definition added twice
		// counts 2.
		return this.score.CountModifiers(modifier => modifier.Definition.Name == modifierName);
	}

	public void EndTurnUpdate()
	{
		this.score.EndTurnUpdate();
	}

	public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		this.OwnerEmpireIndex = serializer.SerializeAttribute<int>("OwnerEmpireIndex", this.OwnerEmpireIndex);
		this.OtherEmpireIndex = serializer.SerializeAttribute<int>("OtherEmpireIndex", this.OtherEmpireIndex);
		this.TurnAtTheBeginningOfTheState = serializer.SerializeAttribute<int>("TurnAtTheBeginningOfTheState", this.TurnAtTheBeginningOfTheState);
		this.AttitudeName = serializer.SerializeAttribute<string>("AttitudeName", this.AttitudeName);
	}

	public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		// The state is written as a reference into the DiplomaticRelationState database and
		// resolved through that database when read back.
		DatabaseElementSerializer<DiplomaticRelationState> stateSerializer = new DatabaseElementSerializer<DiplomaticRelationState>(this.State, Databases.GetDatabase<DiplomaticRelationState>(false));
		this.State = serializer.SerializeElement<DatabaseElementSerializer<DiplomaticRelationState>>("State", stateSerializer);
		// The list may be replaced, so the read-only view is rebuilt right after.
		this.diplomaticAbilities = serializer.SerializeElement<DiplomaticAbility>("DiplomaticAbilities", this.diplomaticAbilities, "DiplomaticAbility");
		this.DiplomaticAbilities = this.diplomaticAbilities.AsReadOnly();
		this.score = serializer.SerializeElement<ScoreCalculator>("Score", this.score);
		this.AttitudeAnnotations = serializer.SerializeElement<string>("AttitudeAnnotations", this.AttitudeAnnotations);
	}

	public override string ToString()
	{
		return string.Format("{0} -> {1}: {2}", this.OwnerEmpireIndex, this.OtherEmpireIndex, this.State);
	}
}
