/*
 * Tracks one contextual diplomatic exchange between two empires: the current term and its selected
 * choice, the previous term and choice, and the game entity the exchange concerns. Changing the
 * term through SetCurrentTermDefinition withdraws the diplomatic relation abilities of the old
 * term, records the old names as the last term and choice, and then grants the new term's
 * abilities. Only indices, names and GUIDs are saved, so after loading, LoadGame must run before
 * abilities, choices or the context are used. LoadGame rebuilds the Empire references and the
 * current definition. Release withdraws the abilities, drops those references and raises Released.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

/// <summary>
/// Saves at version 1 or later carry the DynamicEffectContexts element; SerializeElements gives
/// data below version 1 an empty dictionary instead.
/// </summary>
[SerializationVersion(1u)]
public class ContextualDiplomaticExchange : ISerializable, IGameEntity
{
	/// <summary>
	/// Scratch list used by GetAvailableChoices under its own lock; it is emptied before that
	/// method returns, so it holds nothing between calls.
	/// </summary>
	private List<ContextualDiplomaticTermChoice> availableChoicesCache = new List<ContextualDiplomaticTermChoice>();

	/// <summary>
	/// Filled by Condition.Check in MustBeCancelled; only the boolean result of that check is used,
	/// never these GUIDs.
	/// </summary>
	private List<GameEntityGUID> contextCache = new List<GameEntityGUID>();

	/// <summary>
	/// Keyed by dynamic effect name and stored as given by the constructor or by SerializeElements;
	/// DynamicEffectContexts, DynamicEffectContextsCount, TryGetDynamicEffectContext and LoadGame
	/// read it without a null check.
	/// </summary>
	private Dictionary<StaticString, ContextualDiplomaticTermDynamicEffectContext> dynamicEffectContexts;

	/// <summary>
	/// One prerequisite context shared by all GetAvailableChoices calls; it is filled with the
	/// active empire for the duration of one filtering pass and cleared afterward.
	/// </summary>
	private PrerequisiteContext prerequisiteContext = new PrerequisiteContext();

	public GameEntityGUID GUID { get; private set; }

	/// <summary>
	/// Index into game.Empires; this index is saved in place of the Empire reference, which
	/// LoadGame restores.
	/// </summary>
	public int FirstEmpireIndex { get; private set; }

	public int SecondEmpireIndex { get; private set; }

	public Empire FirstEmpire { get; private set; }

	public Empire SecondEmpire { get; private set; }

	/// <summary>
	/// When true, GetAvailableChoices and ContextualDiplomaticTermChoice.ApplyEffects treat
	/// FirstEmpire as the empire making the choice and SecondEmpire as the other; when false the
	/// roles swap.
	/// </summary>
	public bool FirstEmpireIsActive { get; set; }

	/// <summary>
	/// GameEntityGUID.Zero when the exchange was created without a context entity.
	/// </summary>
	public GameEntityGUID ContextGUID { get; private set; }

	public ContextualDiplomaticTermDefinition CurrentTermDefinition { get; private set; }

	public StaticString CurrentTermName { get; private set; }

	/// <summary>
	/// Name of the term the exchange opened with; MustBeCancelled compares against it and
	/// GetFallbackContext looks up its definition.
	/// </summary>
	public StaticString FirstTermName { get; private set; }

	public StaticString SelectedChoiceName { get; set; }

	public StaticString LastTermName { get; set; }

	public StaticString LastChoiceName { get; set; }

	public bool LastChoiceWasPositive { get; private set; }

	public bool IsApplyingEffects { get; set; }

	public string MoodMessageOverride { get; set; }

	public IEnumerable<ContextualDiplomaticTermDynamicEffectContext> DynamicEffectContexts => dynamicEffectContexts.Values;

	public int DynamicEffectContextsCount => dynamicEffectContexts.Count;

	public event EventHandler Released;

	/// <summary>
	/// firstEmpire, secondEmpire and definition are read directly, so none may be null; the
	/// dictionary is stored by reference.
	/// </summary>
	public ContextualDiplomaticExchange(GameEntityGUID guid, Empire firstEmpire, Empire secondEmpire, IGameEntity context, ContextualDiplomaticTermDefinition definition, string moodMessageOverride, Dictionary<StaticString, ContextualDiplomaticTermDynamicEffectContext> dynamicEffectContexts)
	{
		GUID = guid;
		FirstEmpire = firstEmpire;
		FirstEmpireIndex = firstEmpire.Index;
		SecondEmpire = secondEmpire;
		SecondEmpireIndex = secondEmpire.Index;
		ContextGUID = ((context != null) ? context.GUID : GameEntityGUID.Zero);
		// Runs before FirstTermName is assigned, while CurrentTermName and SelectedChoiceName are
		// still null, so LastTermName and LastChoiceName both become StaticString.Empty; the
		// empires are assigned first because granting abilities reads their foreign affairs
		// departments.
		SetCurrentTermDefinition(definition, choiceWasPositive: true);
		FirstTermName = definition.Name;
		MoodMessageOverride = moodMessageOverride;
		this.dynamicEffectContexts = dynamicEffectContexts;
	}

	/// <summary>
	/// Used by deserialization; the empires and the definition stay null until LoadGame runs.
	/// </summary>
	public ContextualDiplomaticExchange()
	{
	}

	/// <summary>
	/// Each value is assigned back from the serializer, so the same method serves both saving and
	/// loading; FirstEmpire, SecondEmpire and CurrentTermDefinition are not stored and are rebuilt
	/// by LoadGame.
	/// </summary>
	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		GUID = serializer.SerializeAttribute("GUID", GUID);
		FirstEmpireIndex = serializer.SerializeAttribute("FirstEmpireIndex", FirstEmpireIndex);
		SecondEmpireIndex = serializer.SerializeAttribute("SecondEmpireIndex", SecondEmpireIndex);
		FirstEmpireIsActive = serializer.SerializeAttribute("FirstEmpireIsActive", FirstEmpireIsActive);
		CurrentTermName = serializer.SerializeAttribute("CurrentTermName", CurrentTermName);
		FirstTermName = serializer.SerializeAttribute("FirstTermName", FirstTermName);
		SelectedChoiceName = serializer.SerializeAttribute("SelectedChoiceName", SelectedChoiceName);
		LastTermName = serializer.SerializeAttribute("LastTermName", LastTermName);
		LastChoiceName = serializer.SerializeAttribute("LastChoiceName", LastChoiceName);
		LastChoiceWasPositive = serializer.SerializeAttribute("LastChoiceWasPositive", LastChoiceWasPositive);
		ContextGUID = serializer.SerializeAttribute("ContextGUID", ContextGUID);
		MoodMessageOverride = serializer.SerializeAttribute("MoodMessageOverride", MoodMessageOverride);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		uint versionNumber = versionProvider.GetVersionNumber();
		// Data below version 1 has no such element, so an empty dictionary keeps later lookups and
		// LoadGame's loop working.
		if (versionNumber >= 1)
		{
			dynamicEffectContexts = serializer.SerializeElement("DynamicEffectContexts", dynamicEffectContexts);
		}
		else
		{
			dynamicEffectContexts = new Dictionary<StaticString, ContextualDiplomaticTermDynamicEffectContext>();
		}
	}

	/// <summary>
	/// Replaces every $CurrentEmpire and $OtherEmpire with the empire's localized name in its
	/// color, and $Context with the context's localized name only when the context is an
	/// ILocalizedNameProvider; otherwise, or with a null context, "$Context" stays in the text as
	/// written.
	/// </summary>
	public static string Format(Empire currentEmpire, Empire otherEmpire, IGameEntity context, string content)
	{
		string text = content;
		text = text.Replace("$CurrentEmpire", Gui.ColorizeText(currentEmpire.LocalizedName, currentEmpire.Color));
		text = text.Replace("$OtherEmpire", Gui.ColorizeText(otherEmpire.LocalizedName, otherEmpire.Color));
		if (context is ILocalizedNameProvider localizedNameProvider)
		{
			text = text.Replace("$Context", localizedNameProvider.LocalizedName);
		}
		return text;
	}

	/// <summary>
	/// With useSecondEmpire true, FirstEmpire fills $CurrentEmpire and SecondEmpire fills
	/// $OtherEmpire; with false the two swap. The context comes from GetContext and may be null.
	/// </summary>
	public string Format(bool useSecondEmpire, string content)
	{
		Empire empire = (useSecondEmpire ? FirstEmpire : SecondEmpire);
		Empire otherEmpire = (useSecondEmpire ? SecondEmpire : FirstEmpire);
		return Format(empire, otherEmpire, GetContext(), content);
	}

	/// <summary>
	/// Order matters: abilities are removed while CurrentTermDefinition still holds the old term,
	/// and the old names are copied before they are overwritten. A null value clears the term,
	/// leaving both names Empty and adding no abilities.
	/// </summary>
	public void SetCurrentTermDefinition(ContextualDiplomaticTermDefinition value, bool choiceWasPositive)
	{
		RemoveAbilitiesGivenByCurrentTerm();
		LastTermName = CurrentTermName ?? StaticString.Empty;
		LastChoiceName = SelectedChoiceName ?? StaticString.Empty;
		CurrentTermDefinition = value;
		CurrentTermName = ((value != null) ? value.Name : StaticString.Empty);
		// A newly set term always starts with its definition's default choice selected.
		SelectedChoiceName = ((value != null) ? value.DefaultChoiceName : StaticString.Empty);
		LastChoiceWasPositive = choiceWasPositive;
		AddAbilitiesGivenByCurrentTerm();
	}

	/// <summary>
	/// Must run after deserialization and before anything that reads the empires or
	/// CurrentTermDefinition; an empty CurrentTermName leaves the definition unset.
	/// </summary>
	public void LoadGame(Game game)
	{
		FirstEmpire = game.Empires[FirstEmpireIndex];
		SecondEmpire = game.Empires[SecondEmpireIndex];
		if (!StaticString.IsNullOrEmpty(CurrentTermName))
		{
			IDatabase<ContextualDiplomaticTermDefinition> database = Databases.GetDatabase<ContextualDiplomaticTermDefinition>();
			Game.AssertNotNull(database);
			// On a failed lookup an error is logged, but CurrentTermDefinition is still assigned
			// the out value.
			if (!database.TryGetValue(CurrentTermName, out var value))
			{
				Game.LogError("Could not retrieve ContextualDiplomaticTermDefinition {0}", CurrentTermName);
			}
			CurrentTermDefinition = value;
		}
		// Only dynamic effect contexts whose Parameter is a DiplomaticTerm need loading; they get
		// the game with the other two arguments passed as null.
		foreach (KeyValuePair<StaticString, ContextualDiplomaticTermDynamicEffectContext> dynamicEffectContext in dynamicEffectContexts)
		{
			if (dynamicEffectContext.Value.Parameter is DiplomaticTerm diplomaticTerm)
			{
				diplomaticTerm.LoadGame(game, null, null);
			}
		}
	}

	/// <summary>
	/// Abilities are removed before the empires and definition are cleared, because the removal
	/// reads all three.
	/// </summary>
	public void Release()
	{
		RemoveAbilitiesGivenByCurrentTerm();
		FirstEmpire = null;
		SecondEmpire = null;
		CurrentTermDefinition = null;
		if (this.Released != null)
		{
			this.Released(this, new EventArgs());
		}
	}

	/// <summary>
	/// Returns true only when the exchange is still on its first term, that term has a Condition,
	/// and the condition fails now. Once the exchange has moved to another term it never reports
	/// cancellation. When the names match, CurrentTermDefinition must be set.
	/// </summary>
	public bool MustBeCancelled()
	{
		if (CurrentTermName != FirstTermName)
		{
			return false;
		}
		if (CurrentTermDefinition.Condition == null)
		{
			return false;
		}
		contextCache.Clear();
		if (CurrentTermDefinition.Condition.Check(FirstEmpire, SecondEmpire, contextCache))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Resolves ContextGUID through the entity repository, treating a ColonizedStarSystem in the
	/// Lost state as absent. If nothing usable remains, it tries GetFallbackContext with the same
	/// Lost filter. It may return null.
	/// </summary>
	public IGameEntity GetContext()
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(gameEntityRepositoryService);
		if (gameEntityRepositoryService.TryGetValue(ContextGUID, out var value) && value is ColonizedStarSystem && ((ColonizedStarSystem)value).State == StarSystemState.Lost)
		{
			value = null;
		}
		if (value != null)
		{
			return value;
		}
		value = GetFallbackContext();
		if (value != null && value is ColonizedStarSystem && ((ColonizedStarSystem)value).State == StarSystemState.Lost)
		{
			value = null;
		}
		return value;
	}

	/// <summary>
	/// Asks the first term's Condition for a fallback GUID and resolves it to an entity. Returns
	/// null when the definition is missing, there is no condition, the condition gives no fallback,
	/// the GUID is invalid, or the repository lacks the entity; the first and last cases also log
	/// an error.
	/// </summary>
	public IGameEntity GetFallbackContext()
	{
		IDatabase<ContextualDiplomaticTermDefinition> database = Databases.GetDatabase<ContextualDiplomaticTermDefinition>();
		Game.AssertNotNull(database);
		if (!database.TryGetValue(FirstTermName, out var value))
		{
			Game.LogError("Could not retrieve ContextualDiplomaticTermDefinition {0}", FirstTermName);
			return null;
		}
		if (value.Condition == null)
		{
			return null;
		}
		if (!value.Condition.GetFallbackContext(FirstEmpire, SecondEmpire, out var context))
		{
			return null;
		}
		if (!context.IsValid)
		{
			return null;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(gameEntityRepositoryService);
		if (!gameEntityRepositoryService.TryGetValue(context, out var entity))
		{
			Game.LogError("Could not retrieve entity #{0}", context);
			return null;
		}
		return entity;
	}

	/// <summary>
	/// Filters the current term's choices through IsAvailable for the active empire. Returns a new
	/// empty array with no term, the definition's own array when it has no choices, and otherwise a
	/// fresh array of the choices that pass.
	/// </summary>
	public ContextualDiplomaticTermChoice[] GetAvailableChoices()
	{
		if (CurrentTermDefinition == null)
		{
			return new ContextualDiplomaticTermChoice[0];
		}
		if (CurrentTermDefinition.Choices.Length == 0)
		{
			return CurrentTermDefinition.Choices;
		}
		// Both availableChoicesCache and prerequisiteContext are shared fields, so each is locked
		// while in use.
		lock (availableChoicesCache)
		{
			Empire empire = (FirstEmpireIsActive ? FirstEmpire : SecondEmpire);
			Empire otherEmpire = (FirstEmpireIsActive ? SecondEmpire : FirstEmpire);
			IGameEntity context = GetContext();
			lock (prerequisiteContext)
			{
				// The active empire's simulation object is registered as the interpreter context
				// and as StockLocation, so prerequisites and cost checks are evaluated against
				// that empire.
				prerequisiteContext.SimulationObject = empire.SimulationObject;
				prerequisiteContext.InterpreterContext.Register(InterpreterContext.ContextName, empire.SimulationObject);
				prerequisiteContext.InterpreterContext.Register("StockLocation", empire.SimulationObject);
				for (int i = 0; i < CurrentTermDefinition.Choices.Length; i++)
				{
					ContextualDiplomaticTermChoice contextualDiplomaticTermChoice = CurrentTermDefinition.Choices[i];
					if (contextualDiplomaticTermChoice.IsAvailable(this, empire, otherEmpire, context, prerequisiteContext, null))
					{
						availableChoicesCache.Add(contextualDiplomaticTermChoice);
					}
				}
				// Reset so the active empire is not left attached to the shared context after this
				// pass.
				prerequisiteContext.SimulationObject = null;
				prerequisiteContext.InterpreterContext.Clear();
			}
			ContextualDiplomaticTermChoice[] result = availableChoicesCache.ToArray();
			if (result.Length == 0)
			{
				Game.LogWarning("{0} has no valid choices. This WILL result in a stuck situation.", CurrentTermName);
			}
			// Cleared after copying so the shared list is empty for the next call.
			availableChoicesCache.Clear();
			return result;
		}
	}

	public bool TryGetDynamicEffectContext(StaticString dynamicEffectName, out ContextualDiplomaticTermDynamicEffectContext context)
	{
		return dynamicEffectContexts.TryGetValue(dynamicEffectName, out context);
	}

	/// <summary>
	/// For each ability, a mode other than SecondEmpireTowardsFirstEmpire gives the first empire
	/// the ability toward the second, and a mode other than FirstEmpireTowardsSecondEmpire gives
	/// the second empire the ability toward the first. Any other mode therefore grants both
	/// directions; for example, FirstEmpireTowardsSecondEmpire adds only to the first empire's
	/// department.
	/// </summary>
	private void AddAbilitiesGivenByCurrentTerm()
	{
		if (CurrentTermDefinition != null)
		{
			IForeignAffairsManagement firstForeignAffairs = FirstEmpire.GetAgency<DepartmentOfForeignAffairs>();
			Game.AssertNotNull(firstForeignAffairs);
			IForeignAffairsManagement secondForeignAffairs = SecondEmpire.GetAgency<DepartmentOfForeignAffairs>();
			Game.AssertNotNull(secondForeignAffairs);
			for (int i = 0; i < CurrentTermDefinition.DiplomaticAbilitiesWhenActive.Length; i++)
			{
				ContextualDiplomaticTermDefinition.DiplomaticAbilityWhenActive diplomaticAbilityWhenActive = CurrentTermDefinition.DiplomaticAbilitiesWhenActive[i];
				if (diplomaticAbilityWhenActive.ApplyOn != ContextualDiplomaticTermDefinition.DiplomaticAbilityWhenActive.ApplicationMode.SecondEmpireTowardsFirstEmpire)
				{
					firstForeignAffairs.AddDiplomaticRelationAbility(SecondEmpire, diplomaticAbilityWhenActive.Name);
				}
				if (diplomaticAbilityWhenActive.ApplyOn != ContextualDiplomaticTermDefinition.DiplomaticAbilityWhenActive.ApplicationMode.FirstEmpireTowardsSecondEmpire)
				{
					secondForeignAffairs.AddDiplomaticRelationAbility(FirstEmpire, diplomaticAbilityWhenActive.Name);
				}
			}
		}
	}

	/// <summary>
	/// Mirrors AddAbilitiesGivenByCurrentTerm direction by direction, but does nothing when either
	/// department is missing instead of asserting.
	/// </summary>
	private void RemoveAbilitiesGivenByCurrentTerm()
	{
		if (CurrentTermDefinition != null)
		{
			IForeignAffairsManagement firstForeignAffairs = FirstEmpire.GetAgency<DepartmentOfForeignAffairs>();
			if (firstForeignAffairs != null)
			{
				IForeignAffairsManagement secondForeignAffairs = SecondEmpire.GetAgency<DepartmentOfForeignAffairs>();
				if (secondForeignAffairs != null)
				{
					for (int i = 0; i < CurrentTermDefinition.DiplomaticAbilitiesWhenActive.Length; i++)
					{
						ContextualDiplomaticTermDefinition.DiplomaticAbilityWhenActive diplomaticAbilityWhenActive = CurrentTermDefinition.DiplomaticAbilitiesWhenActive[i];
						if (diplomaticAbilityWhenActive.ApplyOn != ContextualDiplomaticTermDefinition.DiplomaticAbilityWhenActive.ApplicationMode.SecondEmpireTowardsFirstEmpire)
						{
							firstForeignAffairs.RemoveDiplomaticRelationAbility(SecondEmpire, diplomaticAbilityWhenActive.Name);
						}
						if (diplomaticAbilityWhenActive.ApplyOn != ContextualDiplomaticTermDefinition.DiplomaticAbilityWhenActive.ApplicationMode.FirstEmpireTowardsSecondEmpire)
						{
							secondForeignAffairs.RemoveDiplomaticRelationAbility(FirstEmpire, diplomaticAbilityWhenActive.Name);
						}
					}
					return;
				}
			}
		}
	}
}
