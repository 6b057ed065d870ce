/*
 * Describes one quest as loaded from XML: its category, tags, triggering contexts, repetition
 * limits, variables, prerequisites and steps, with flags and turn limits that shape when it may
 * trigger. After loading, PostDeserialization checks the data and reports each problem through
 * Quest.LogError. It also hands the quest and its step down to start actions, objective sets,
 * rewards and GUI overrides so they can finish their own setup. Lookup helpers search variables
 * through quest, step and objective-set scopes in that order, and CheckVariables uses that same
 * search to test argument names found by reflection. GetQuestType and GetMinimumTurn derive play
 * rules from the loaded values.
 */
using System.Xml.Serialization;

using UnityEngine;

using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Collections;
using System.ComponentModel;
using System;


/// <summary>
/// Loaded data for one quest, plus its checks and lookups; the nested rule classes hold the
/// repetition limits read from XML.
/// </summary>
public class QuestDefinition : DatatableElement, ICategoryProvider
{
	/// <summary>
	/// Category values that quest XML can give in its Category attribute; SubCategoryMetaplot is a
	/// value for SubCategory.
	/// </summary>
	static public readonly StaticString CategoryNarrativeEvent = new StaticString("Event");
	static public readonly StaticString CategoryDeed = new StaticString("Deeds");
	static public readonly StaticString CategoryMinorFaction = new StaticString("MinorFactionQuest");
	static public readonly StaticString SubCategoryMetaplot = new StaticString("Metaplot");

	/// <summary>
	/// TagHidden drives the Hidden property; TagBeginTurn makes PostDeserialization demand a
	/// per-turn limit.
	/// </summary>
	static public readonly StaticString TagHidden = new StaticString("Hidden");
    static public readonly StaticString TagBeginTurn = new StaticString("BeginTurn");


    /// <summary>
    /// XmlSerializer leaves a property untouched when its attribute is missing, and DefaultValue
    /// does not assign anything. So these assignments are what give absent attributes the same
    /// values that the DefaultValue attributes declare.
    /// </summary>
    public QuestDefinition()
	{
		this.CheckRandom = true;
		this.EvaluatePrerequisitesBeforeVariables = true;
		this.TriggeringProbability = 1f;
    }


    /// <summary>
    /// Only the first deserialized context counts here. A missing or empty array gives null, which
    /// PostDeserialization reports.
    /// </summary>
    [XmlIgnore]
    public QuestTriggeringContextSolo QuestTriggeringContext { get { return XmlSerializableQuestTriggeringContexts != null && XmlSerializableQuestTriggeringContexts.Length > 0 ? XmlSerializableQuestTriggeringContexts[0] : null; } }

    /// <summary>
    /// True only for a multi context whose Distribution exists and has the FreeForAll type. The
    /// pattern match gives false for a null or solo context.
    /// </summary>
    [XmlIgnore]
    public bool FreeForAll { get { return QuestTriggeringContext is QuestTriggeringContextMulti multiContext && multiContext.Distribution != null && multiContext.Distribution.DistributionType == QuestTriggeringContextMulti.EmpireDistribution.Type.FreeForAll; } }

	[XmlIgnore]
	public StaticString Category { get; protected set; }

	[XmlIgnore]
	public virtual StaticString SubCategory { get; protected set; }

	[XmlIgnore]
	public virtual StaticString AlternateVersion { get; protected set; }

	/// <summary>
	/// Stays 1 when the attribute is absent, because the constructor sets it.
	/// </summary>
	[XmlAttribute("TriggeringProbability")]
	[DefaultValue(1f)]
	public float TriggeringProbability { get; set; }

	[XmlAttribute]
	[DefaultValue(true)]
	public bool CheckRandom { get; set; }

	[XmlAttribute]
	[DefaultValue(true)]
	public bool EvaluatePrerequisitesBeforeVariables { get; set; }

	/// <summary>
	/// Reads Tags directly, so Tags must be non-null before this is used; PostDeserialization
	/// reports a quest with no Tags element.
	/// </summary>
	[XmlIgnore]
	public bool Hidden { get { return this.Tags.Contains(TagHidden); } }
	
	[XmlAttribute("MinimumTurn")]
	[DefaultValue(0)]
	public int MinimumTurn { get; set; }

	[XmlAttribute("BeginnerMinimumTurn")]
	[DefaultValue(0)]
	public int BeginnerMinimumTurn { get; set; }

    [XmlAttribute("SingleCheckPerTurn")]
    [DefaultValue(false)]
    public bool SingleCheckPerTurn { get; set; }


    /// <summary>
    /// String mirror of Category so the serializer can read and write it as an XML attribute; the
    /// StaticString is converted in both directions.
    /// </summary>
    [XmlAttribute("Category")]
	public string XmlSerializableCategory { get { return this.Category; } set { this.Category = value; } }

	[XmlAttribute("SubCategory")]
	public string XmlSerializableSubCategory { get { return this.SubCategory; } set { this.SubCategory = value; } }

	[XmlAttribute("AlternateVersion")]
	[DefaultValue("")]
	public string XmlSerializableAlternateVersion { get { return this.AlternateVersion; } set { this.AlternateVersion = value; } }

	[XmlAttribute("IsInstant")]
	[DefaultValue(false)]
	public bool IsInstant { get; set; }

	[XmlAttribute]
	[DefaultValue(false)]
	public bool ForcePin { get; set; }

	[XmlElement(ElementName = "Tags", Type = typeof(Tags))]
	public Tags Tags { get; set; }

	/// <summary>
	/// The element name picks the runtime type, so one array holds both solo and multi contexts.
	/// The multi type derives from the solo type, which is why it fits this array.
	/// </summary>
	[XmlElement(ElementName = "QuestContextMulti", Type = typeof(QuestTriggeringContextMulti))]
	[XmlElement(ElementName = "QuestContextSolo", Type = typeof(QuestTriggeringContextSolo))]
	public QuestTriggeringContextSolo[] XmlSerializableQuestTriggeringContexts { get; set; }
  
    /// <summary>
    /// Each rule set applies at its own scope (quest, category, subcategory, global). Null means no
    /// rule set at that scope, which the BeginTurn check treats the same as an all-zero one.
    /// </summary>
    [XmlElement(ElementName = "RepetitionRules", Type = typeof(RepetitionRules))]
    [DefaultValue(null)]
    public RepetitionRules Repetition { get; set; }

    [XmlElement(ElementName = "CategoryRepetitionRules", Type = typeof(RepetitionRules))]
    [DefaultValue(null)]
    public RepetitionRules CategoryRepetition { get; set; }

    [XmlElement(ElementName = "SubCategoryRepetitionRules", Type = typeof(RepetitionRules))]
    [DefaultValue(null)]
    public RepetitionRules SubCategoryRepetition { get; set; }

    [XmlElement(ElementName = "GlobalRepetitionRules", Type = typeof(GlobalRepetitionRules))]
    [DefaultValue(null)]
    public GlobalRepetitionRules GlobalRepetition { get; set; }

    [XmlArray(ElementName = "GuiElementOverrides")]
    [XmlArrayItem(ElementName = "GuiElementOverride", Type = typeof(QuestGuiElementOverrideDefinition))]
    public QuestGuiElementOverrideDefinition[] QuestGuiElementOverrides { get; set; }


    [XmlElement(ElementName = "Vars", Type = typeof(QuestVariablesDefinition))]
    public QuestVariablesDefinition Variables { get; set; }

    [XmlElement(ElementName = "Prerequisites", Type = typeof(QuestPrerequisitesDefinition))]
    public QuestPrerequisitesDefinition[] QuestPrerequisites { get; set; }

    [XmlArray("Steps")]
    [XmlArrayItem("Step", typeof(QuestStepDefinition))]
    public QuestStepDefinition[] Steps { get; set; }


    /// <summary>
    /// Builds a team name from the empire index; for example, empireIndex 2 gives "_Team_Empire2".
    /// </summary>
    static public string GetTeamNameForFreeForAllObjectiveSet(int empireIndex)
    {
        return "_Team_Empire" + empireIndex;
    }

    /// <summary>
    /// Builds a team name from a step and objective-set index; for example, step "Intro" and index
    /// 1 give "_Team_Step_Intro_ObjectiveSet1".
    /// </summary>
    static public string GetTeamNameForTeamedObjectiveSet(StaticString stepName, int objectiveIndex)
    {
        return "_Team_Step_" + stepName + "_ObjectiveSet" + objectiveIndex;
    }

    /// <summary>
    /// Needs a non-null QuestTriggeringContext, and a first step whose ObjectiveSets is non-null.
    /// Checks run in order: solo, then free-for-all, then the first step's layout. For example, a
    /// multi context with a team distribution, two objective sets and no vote falls through to
    /// Coopetitive.
    /// </summary>
    public QuestType GetQuestType()
    {
        if (this.QuestTriggeringContext.Type == QuestTriggeringContextType.Solo)
            return QuestType.Solo; // quest for one empire only

        if (this.FreeForAll)
            return QuestType.Competitive; // quest with a distribution where every empire is alone 
                                          // -> competitive quest

        if (Steps != null && Steps.Length > 0)
        {
            QuestStepDefinition firstStep = Steps[0];
            // && binds tighter than ||, so this means one objective set, or a choice that is a
            // vote.
            if (Steps[0].ObjectiveSets.Length == 1 || firstStep.Choice != null && firstStep.Choice.IsVote) //< Every objective sets represent teams where players play togheter
                return QuestType.Cooperative; // quest with only one objective set 
                                              // or with a two or more objective sets with a vote as first step 
                                              // -> cooperative quest
                                              // Else
                                              // -> coopetitive quest
        }
        return QuestType.Coopetitive;
    }

    /// <summary>
    /// From tutorial level 3 up, the later of the two turns is used. With MinimumTurn 5 and
    /// BeginnerMinimumTurn 10, level 3 gives 10 and level 2 gives 5.
    /// </summary>
    public int GetMinimumTurn(int tutorialLevel)
    {
        if (tutorialLevel >= 3)
            return Mathf.Max(this.BeginnerMinimumTurn, this.MinimumTurn);

        return this.MinimumTurn;
    }

    /// <summary>
    /// Searches quest, then step, then objective-set variables, and the first match wins. A
    /// quest-level variable therefore hides a step or objective-set variable with the same name;
    /// null is returned when none match.
    /// </summary>
    public QuestVariableDefinition GetVariableDefinitionByName(string varName, QuestStepDefinition stepDefinition = null, QuestObjectiveSetDefinition objectiveSetDefinition = null)
    {
        QuestVariableDefinition variableDefinition = null;
        if (Variables != null)
        {
            variableDefinition = Variables.FindVariableDefinitionByName(varName);
        }

        if (variableDefinition == null && stepDefinition != null && stepDefinition.Variables != null)
        {
            variableDefinition = stepDefinition.Variables.FindVariableDefinitionByName(varName);
        }

        if (variableDefinition == null && objectiveSetDefinition != null && objectiveSetDefinition.Variables != null)
        {
            variableDefinition = objectiveSetDefinition.Variables.FindVariableDefinitionByName(varName);
        }
        return variableDefinition;
    }

    /// <summary>
    /// Runs after XML loading. It checks structure and cross-references, finishes nested
    /// definitions, then validates every collected variable. Each problem is logged by
    /// Quest.LogError.
    /// </summary>
    public override void PostDeserialization()
    {
        base.PostDeserialization();

        if (Tags == null)
            Quest.LogError("[Quests] xml parsing : {0} has no tags.", this.Name);

        if(QuestTriggeringContext == null)
            Quest.LogError("[Quests] xml parsing : {0} has no triggering context", Name);
        else
        {
            // The participants variable must be declared among the quest-level Variables; step and
            // objective-set variables are not searched here.
            if(!string.IsNullOrEmpty(QuestTriggeringContext.ParticipantsVarName))
            {
                // Check that there is a variable named QuestTriggeringContext.ParticipantsVarName
                bool containsVar = Variables != null && Variables.FindVariableDefinitionByName(QuestTriggeringContext.ParticipantsVarName) != null;
                if(!containsVar)
                    Quest.LogError("[Quests] xml parsing : quest {0} defines a ParticipantsVarName {1}, but there is no variable of that name!", Name, QuestTriggeringContext.ParticipantsVarName);
            }
            // Type Multi is trusted to mean the context object is a QuestTriggeringContextMulti,
            // so the cast result is used without a null check.
            if ( QuestTriggeringContext.Type == QuestTriggeringContextType.Multi)
            {
                QuestTriggeringContextMulti multiContext = QuestTriggeringContext as QuestTriggeringContextMulti;
                if ((multiContext.Distribution != null) && (multiContext.Distribution.Teams != null))
                {
                    for (int i = 0; i < multiContext.Distribution.Teams.Length; i++)
                        if( !string.IsNullOrEmpty(multiContext.Distribution.Teams[i].MembersVarName))
                        {
                            // Check that there is a variable named after the team's MembersVarName
                            bool containsVar = Variables != null && Variables.FindVariableDefinitionByName(multiContext.Distribution.Teams[i].MembersVarName) != null;
                            if(!containsVar)
                                Quest.LogError("[Quests] xml parsing : quest {0} defines a MembersVarName {1} for team {2}, but there is no variable of that name!", 
                                    Name, multiContext.Distribution.Teams[i].MembersVarName, multiContext.Distribution.Teams[i].Name);
                        }

                }
            }
        }

        // A BeginTurn quest that may be checked many times per turn needs at least one limiting
        // rule. If every rule set is null or all-zero, nothing stops repeated triggering, so that
        // is reported.
        if (Tags != null && Tags.Contains(TagBeginTurn) && ! SingleCheckPerTurn)
        {
            bool allChecksAreAlwaysValid = true;
            if (this.CategoryRepetition != null)
            {
                allChecksAreAlwaysValid &= this.CategoryRepetition.IsAlwaysValid();
            }
            if(this.SubCategoryRepetition != null)
            {
                allChecksAreAlwaysValid &= this.SubCategoryRepetition.IsAlwaysValid();
            }
            if(this.GlobalRepetition != null)
            {
                allChecksAreAlwaysValid &= this.GlobalRepetition.IsAlwaysValid();
            }
            if(this.Repetition != null)
            {
                allChecksAreAlwaysValid &= this.Repetition.IsAlwaysValid();
            }
            if(allChecksAreAlwaysValid)
            {
                Quest.LogError("[Quests] xml parsing : quest {0} is tagged \"BeginTurn\". Either set SingleCheckPerTurn=\"true\" or define a valid repetition rule, to avoid an infinite trigger loop.", Name);
            }
        }

        // Gathers quest, step and objective-set variables into one list, in that order, for the
        // name and source checks further down.
        List<QuestVariableDefinition> variableDefinitions = new List<QuestVariableDefinition>();
        if (Variables != null && Variables.Variables != null)
            variableDefinitions.AddRange(Variables.Variables);

        // Exactly one step is accepted; the loop below only runs when Steps has a single entry.
        if (Steps == null || Steps.Length == 0)
        {
            Quest.LogError("[Quests] xml parsing : quest {0} has no steps!", Name);
        }
        else if ( Steps.Length > 1)
        {
            Quest.LogError("[Quests] xml parsing : quest {0} has more than one step!", Name);
        }
        else
        {
            for (int stepIndex = 0; stepIndex < this.Steps.Length; ++stepIndex)
            {
                QuestStepDefinition stepDefinition = this.Steps[stepIndex];

                Game.AssertNotNull(stepDefinition);

                if (stepDefinition.Variables != null && stepDefinition.Variables.Variables != null)
                    variableDefinitions.AddRange(stepDefinition.Variables.Variables);

                // Each start action has its argument names checked before its own
                // PostDeserialization runs. Actions must be non-null whenever StartActions is
                // present.
                if(stepDefinition.StartActions!= null)
                {
                    for (int j = 0; j < stepDefinition.StartActions.Actions.Length; j++)
                    {
                        CheckVariables(stepDefinition.StartActions.Actions[j], stepDefinition);
                        stepDefinition.StartActions.Actions[j].PostDeserialization(this, stepDefinition, null);
                    }
                }
                if (stepDefinition.ObjectiveSets == null || stepDefinition.ObjectiveSets.Length == 0)
                {
                    Quest.LogError("[Quests] xml parsing : in quest {0}, step {1} has no objectives sets!", this.Name, stepDefinition.Name);
                }
                else
                {
                    // A free-for-all quest gives each empire the same single objective set, so any
                    // other count is reported.
                    if (FreeForAll && stepDefinition.ObjectiveSets.Length != 1)
                    {
                        Quest.LogError("[Quests] in quest {0}, there should be exactly 1 ObjectiveSet per step in a FreeForAll quest.", this.Name);
                    }

                    for (int i = 0; i < stepDefinition.ObjectiveSets.Length; i++)
                    {
                        QuestObjectiveSetDefinition objectiveSetDefinition = stepDefinition.ObjectiveSets[i];
                        if (objectiveSetDefinition.Variables != null && objectiveSetDefinition.Variables.Variables != null)
                            variableDefinitions.AddRange(objectiveSetDefinition.Variables.Variables);
                        // The objective set receives its index within the step along with the
                        // quest and step.
                        objectiveSetDefinition.PostDeserialization(this, stepDefinition, i);
                    }
                }

                if (stepDefinition.Choice != null)
                {
                    // A choice combined with a free-for-all distribution is only a warning, and
                    // loading goes on.
                    if (this.QuestTriggeringContext != null && this.QuestTriggeringContext.Type == QuestTriggeringContextType.Multi)
                    {
                        QuestTriggeringContextMulti MultiContext = this.QuestTriggeringContext as QuestTriggeringContextMulti;
                        if (MultiContext.Distribution != null && MultiContext.Distribution.DistributionType == QuestTriggeringContextMulti.EmpireDistribution.Type.FreeForAll)
                            Quest.LogWarning("[Quests] xml parsing : in quest {0}, step {1} has a choice and a free for all distribution. That doesn't make sense.", Name, stepDefinition.Name);
                    }
                    
                    if (stepDefinition.Choice.ChoiceItems == null || stepDefinition.Choice.ChoiceItems.Length == 0)
                    {
                        Quest.LogError("[Quests] xml parsing : in quest {0}, step {1} has a choice with no items inside!", this.Name, stepDefinition.Name);
                    }
                    else
                    {
                        // The default choice must index into ChoiceItems; for example, with 3
                        // items only 0 to 2 pass.
                        if (stepDefinition.Choice.DefaultChoiceIndex < 0 || stepDefinition.Choice.DefaultChoiceIndex >= stepDefinition.Choice.ChoiceItems.Length)
                            Quest.LogError("[Quests] xml parsing : in quest {0}, step {1}, the choice has an invalid default choice index!", this.Name, stepDefinition.Name, stepDefinition.Choice.DefaultChoiceIndex);

                        for (int i = 0; i < stepDefinition.Choice.ChoiceItems.Length; i++)
                        {
                            QuestStepChoiceItemDefinition choiceItemDefinition = stepDefinition.Choice.ChoiceItems[i];

                            // Each item must point to an existing objective set of the same step.
                            if (choiceItemDefinition.ObjectiveSetIndex < 0 || choiceItemDefinition.ObjectiveSetIndex >= stepDefinition.ObjectiveSets.Length)
                                Quest.LogError("[Quests] xml parsing : in quest {0}, step {1}, the choice has an item with an invalid objective set index {2}!", this.Name, stepDefinition.Name, choiceItemDefinition.ObjectiveSetIndex);
                        }
                    }
                }

                if (stepDefinition.Rewards != null)
                {
                    for (int i = 0; i < stepDefinition.Rewards.Length; i++)
                    {
                        QuestRewardDefinition reward = stepDefinition.Rewards[i];
                        // Rewards get their index in the step; the three trailing nulls are passed
                        // for the other context arguments.
                        reward.PostDeserialization(i, this, stepDefinition, null, null, null);
                    }
                }
            }
        }

        // Checks every collected variable: at most one query, a non-empty name, a unique name, and
        // for localization variables a valid Source.
        for (int i = 0; i < variableDefinitions.Count; i++)
        {
            QuestVariableDefinition varDef = variableDefinitions[i];
            if (varDef.XmlSerializableQueries != null && varDef.XmlSerializableQueries.Length > 1)
                Quest.LogError("[Quests] xml parsing : quest variable {0} in quest {1} has more than one query!", varDef.VarName, this.Name);

            if(string.IsNullOrEmpty(varDef.VarName))
                Quest.LogError("[Quests] xml parsing : in quest {0}, a quest variable has no name.", Name);

            // Compares each pair once, so three variables sharing a name log three errors.
            for (int j = i+1; j < variableDefinitions.Count; j++)
            {
                QuestVariableDefinition otherVarDef = variableDefinitions[j];
                if(varDef.VarName == otherVarDef.VarName)
                    Quest.LogError("[Quests] xml parsing : in quest {0}, two variables have the same name {1}!", Name, varDef.VarName);
            }

            // The Source must name a variable that appears earlier in the collected order (quest,
            // then step, then objective sets). For example, a step-level localization variable may
            // use a quest variable, but not one declared later in an objective set.
            QuestLocalizationVariableDefinition localizationVarDef = varDef as QuestLocalizationVariableDefinition;
            if(localizationVarDef != null)
            {
                bool sourceFound = false;
                for (int j = 0; j < i; j++)
                {
                    QuestVariableDefinition otherVarDef = variableDefinitions[j];
                    if(localizationVarDef.Source == otherVarDef.VarName)
                    {
                        sourceFound = true;
                        break;
                    }
                }
                if(! sourceFound)
                    Quest.LogError("[Quests] xml parsing : in quest {0}, the localization var {1} has an invalid Source {2}!", this.Name, localizationVarDef.VarName, localizationVarDef.Source);
            }
        }



        // GUI overrides are checked last, after the quest's own data.
        if (QuestGuiElementOverrides != null)
        {
            for(int i = 0; i < QuestGuiElementOverrides.Length ; ++i)
            {
                QuestGuiElementOverrides[i].PostDeserialization(this);
            }
        }
    }

	/// <summary>
	/// Linear search that returns the first step with a matching name, or null; Steps must be
	/// non-null.
	/// </summary>
	public QuestStepDefinition GetStepDefinitionByName(StaticString name)
	{
		Game.AssertNotNull(this.Steps);

		for (int i = 0; i < this.Steps.Length; ++i)
		{
			QuestStepDefinition stepDefinition = this.Steps[i];

			if (stepDefinition.Name.Equals(name))
				return stepDefinition;
		}

		return null;
	}

	/// <summary>
	/// Searches the objective sets of each step in order and returns the first match, or null.
	/// Steps without objective sets are skipped.
	/// </summary>
	public QuestObjectiveDefinition GetObjectiveDefinitionByName(StaticString name)
	{
		Game.AssertNotNull(this.Steps);

		for (int i = 0; i < this.Steps.Length; i++)
		{
			QuestStepDefinition stepDef = this.Steps[i];
			if (stepDef.ObjectiveSets != null)
			{
				for (int j = 0; j < stepDef.ObjectiveSets.Length; j++)
				{
					QuestObjectiveDefinition objectiveDef = stepDef.ObjectiveSets[j].GetObjectiveDefinitionByName(name);
					if (objectiveDef != null)
						return objectiveDef;
				}
			}
		}

		return null;
	}

    /// <summary>
    /// Reads every public property of the element through reflection. Only values that are
    /// QuestInputArgument or QuestOutputArgument are checked, using the same quest, step,
    /// objective-set search. Null property values fail both casts and are skipped.
    /// </summary>
    public void CheckVariables(object element, QuestStepDefinition stepDefinition, QuestObjectiveSetDefinition objectiveSetDefinition = null)
    {
        System.Reflection.PropertyInfo[] propertyInfoArray = element.GetType().GetProperties();

        for (int i = 0; i < propertyInfoArray.Length; i++)
        {
            object value = propertyInfoArray[i].GetValue(element, null);
            QuestInputArgument qia;
            QuestOutputArgument qoa;
            if ((qia = value as QuestInputArgument) != null)
            {
                bool valid = GetVariableDefinitionByName(qia.VarName, stepDefinition, objectiveSetDefinition) != null;
                if (!valid)
                    Quest.LogError("[Quests] in '{0}' '{1}': '{2}' is not a valid variable name", Name, element.GetType(), qia.VarName);
            }
            else if ((qoa = value as QuestOutputArgument) != null)
            {
                bool valid = GetVariableDefinitionByName(qoa.VarName, stepDefinition, objectiveSetDefinition) != null;
                if (!valid)
                    Quest.LogError("[Quests] in {0} {1}: '{2}' is not a valid variable name", Name, element.GetType(), qoa.VarName);
            }
        }
    }

    /// <summary>
    /// Zero in any field means that limit is not set, as IsAlwaysValid shows.
    /// </summary>
    public class RepetitionRules
    {
        [XmlAttribute("NumberOfOccurrencesPerGame")]
        [DefaultValue(0)]
        public int NumberOfOccurrencesPerGame { get; set; }

        [XmlAttribute("NumberOfOccurrencesPerEmpire")]
        [DefaultValue(0)]
        public int NumberOfOccurrencesPerEmpire { get; set; }

        [XmlAttribute("NumberOfConcurrentInstances")]
        [DefaultValue(0)]
        public int NumberOfConcurrentInstances { get; set; }

        [XmlAttribute("NumberOfConcurrentInstancesPerEmpire")]
        [DefaultValue(0)]
        public int NumberOfConcurrentInstancesPerEmpire { get; set; }

        [XmlAttribute("Cooldown")]
        [DefaultValue(0)]
        public int Cooldown { get; set; }

        /// <summary>
        /// True only when all five limits are zero. For example, a Cooldown of 3 alone makes it
        /// false, and that is enough to pass the BeginTurn check.
        /// </summary>
        public bool IsAlwaysValid()
        {
            return this.NumberOfOccurrencesPerGame == 0 && this.NumberOfConcurrentInstancesPerEmpire == 0 && this.NumberOfOccurrencesPerEmpire == 0 && this.NumberOfConcurrentInstances == 0 && this.Cooldown == 0;
        }
    }

    /// <summary>
    /// Limits shared across quests; GlobalCooldownLiability does not count toward IsAlwaysValid.
    /// </summary>
    public class GlobalRepetitionRules
    {
        [XmlAttribute]
        [DefaultValue(0)]
        public int GlobalCooldown { get; set; }

        [XmlAttribute]
        [DefaultValue(0)]
        public GlobalCooldownLiability GlobalCooldownLiability { get; set; }

        [XmlAttribute]
        [DefaultValue(0)]
        public int NumberOfGlobalQuestConcurrentInstances { get; set; }

        /// <summary>
        /// True when both the global cooldown and the global concurrent-instance limit are zero.
        /// </summary>
        public bool IsAlwaysValid()
        {
            return this.GlobalCooldown == 0 && this.NumberOfGlobalQuestConcurrentInstances == 0;
        }
    }
}

/// <summary>
/// A named GUI override for a quest, selected through its own prerequisites.
/// </summary>
public class QuestGuiElementOverrideDefinition
{
    [XmlIgnore]
    public virtual StaticString Name { get; protected set; }

    [XmlAttribute("Name")]
    public string XmlSerializableName { get { return this.Name; } set { this.Name = value; } }

    [XmlElement(ElementName = "Prerequisites", Type = typeof(QuestPrerequisitesDefinition))]
    public QuestPrerequisitesDefinition[] QuestPrerequisites { get; set; }

    /// <summary>
    /// Called by QuestDefinition.PostDeserialization; it reports a missing name and an absent or
    /// empty prerequisite list.
    /// </summary>
    public void PostDeserialization(QuestDefinition questDefinition)
    {
        if(StaticString.IsNullOrEmpty(Name))
            Quest.LogError("[Quests] xml parsing : in quest {0}, a {1} has no name!", questDefinition.Name, this.GetType().ToString());

        if (this.QuestPrerequisites == null || this.QuestPrerequisites.Length == 0)
            Quest.LogError("[Quests] xml parsing : in quest {0}, a {1} has no prerequisites!", questDefinition.Name, this.GetType().ToString());
    }
}
