/*
 * Decides whether an empire has at least a required number of active heroes that pass optional
 * filters on assignment, level and location. The nodes are set up in three steps. The
 * serialization overrides read or write the inputs. Initialize rebinds each present input to the
 * current quest variable with the same name. Execute then reads the typed values, builds an
 * optional list of location entities, and counts the matching heroes in the empire's education
 * agency. The count is compared against the minimum amount, so an absent minimum amount makes any
 * valid setup succeed.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

[SerializationVersion(1)]
public class QuestExecutionTreeCondition_HasHeroes : QuestExecutionTreeCondition
{
    /// <summary>
    /// Selects which hero assignments count in Execute. DontCare has no case in the switch, so it
    /// skips the assignment check entirely. Fleet and System require the hero's role assignment to
    /// be a Fleet or a ColonizedStarSystem. Unassigned accepts heroes with no role, or with a role
    /// whose assignation is null.
    /// </summary>
    public enum HeroAssignationFilter : int
    {
        DontCare,
        Unassigned,
        Fleet,
        System
    }

    /// <summary>
    /// Defaults to DontCare, so a definition that omits the attribute counts heroes whatever their
    /// assignment.
    /// </summary>
    [XmlAttribute(AttributeName = "HeroAssignationFilter"), DefaultValue(HeroAssignationFilter.DontCare)]
    public HeroAssignationFilter AssignationFilter { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Empire")]
    public QuestInputArgument Empire { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumAmount")]
    public QuestInputArgument MinimumAmount { get; set; }

    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_MinimumLevel")]
    public QuestInputArgument MinimumLevel { get; set; }

    /// <summary>
    /// Optional list of location entities; when set, only heroes whose role assignation matches one
    /// of them are counted.
    /// </summary>
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_Locations"), DefaultValue(null)]
    public QuestInputArgument TargetLocations { get; set; }

    /// <summary>
    /// Optional list of raw GUIDs that are resolved to entities at execution time; if both location
    /// inputs are set, this one decides the filter.
    /// </summary>
    [XmlElement(Type = typeof(QuestInputArgument), ElementName = "Input_LocationGUIDs"), DefaultValue(null)]
    public QuestInputArgument TargetLocationGUIDs { get; set; }

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        this.AssignationFilter = serializer.SerializeAttribute<HeroAssignationFilter>("AssignationFilter", this.AssignationFilter);
    }

    /// <summary>
    /// The three core inputs are always read or written. The two location inputs depend on the
    /// stream's version, so older data without them can still be read.
    /// </summary>
    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.Empire = serializer.SerializeElement<QuestInputArgument>("InputFleet", this.Empire);
        this.MinimumAmount = serializer.SerializeElement<QuestInputArgument>("InputHeroGUID", this.MinimumAmount);
        this.MinimumLevel = serializer.SerializeElement<QuestInputArgument>("InputHeroMinLevel", this.MinimumLevel);

        // Version 0 streams stop here, which leaves TargetLocations and TargetLocationGUIDs at
        // whatever they held before, normally null.
        uint versionNumber = versionProvider.GetVersionNumber();
        if (versionNumber >= 1u)
        {
            this.TargetLocations = serializer.SerializeElement<QuestInputArgument>("TargetLocations", this.TargetLocations);
            this.TargetLocationGUIDs = serializer.SerializeElement<QuestInputArgument>("TargetLocationGUIDs", this.TargetLocationGUIDs);
        }
    }

    /// <summary>
    /// Empire is required and is dereferenced without a null check. The optional inputs are rebound
    /// only when the definition supplied them. Any rebound input that is not valid makes
    /// initialization fail right away, without checking the rest.
    /// </summary>
    public override bool Initialize(IQuestInitializationContext context)
    {
        if (!base.Initialize(context))
        {
            return false;
        }

        this.Empire = new QuestInputArgument(this.Empire.VarName, context.RetrieveQuestVariableByName(this.Empire.VarName));
        if (!this.Empire.IsValid)
        {
            return false;
        }
        if (this.MinimumAmount != null)
        {
            this.MinimumAmount = new QuestInputArgument(this.MinimumAmount.VarName, context.RetrieveQuestVariableByName(this.MinimumAmount.VarName));
            if (!this.MinimumAmount.IsValid)
            {
                return false;
            }
        }
        if (this.MinimumLevel != null)
        {
            this.MinimumLevel = new QuestInputArgument(this.MinimumLevel.VarName, context.RetrieveQuestVariableByName(this.MinimumLevel.VarName));
            if (!this.MinimumLevel.IsValid)
            {
                return false;
            }
        }
        if (this.TargetLocations != null)
        {
            this.TargetLocations = new QuestInputArgument(this.TargetLocations.VarName, context.RetrieveQuestVariableByName(this.TargetLocations.VarName));
            if (!this.TargetLocations.IsValid)
            {
                return false;
            }
        }
        if (this.TargetLocationGUIDs != null)
        {
            this.TargetLocationGUIDs = new QuestInputArgument(this.TargetLocationGUIDs.VarName, context.RetrieveQuestVariableByName(this.TargetLocationGUIDs.VarName));
            if (!this.TargetLocationGUIDs.IsValid)
            {
                return false;
            }
        }
        return true;
    }

    public override QuestExecutionState Execute(IQuestExecutionContext context, Cyrotor.Unity.Event.GameEvent e)
    {
        Empire empire;
        // Both stay 0 when their input is absent, so the level check is skipped and the amount
        // check at the end passes for any count.
        int requiredAmount = 0;
        int requiredLevel = 0;

        if (!this.Empire.TryGetValue<Empire>(out empire))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Empire !", new object[] { context.QuestDefinition.Name, base.GetType().ToString() });
            return QuestExecutionState.Failure;
        }

        if (this.MinimumAmount != null && !this.MinimumAmount.TryGetValue<int>(out requiredAmount))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid MinimumAmount !", new object[] { context.QuestDefinition.Name, base.GetType().ToString() });
            return QuestExecutionState.Failure;
        }

        if (this.MinimumLevel != null && !this.MinimumLevel.TryGetValue<int>(out requiredLevel))
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid MinimumLevel!", new object[] { context.QuestDefinition.Name, base.GetType().ToString() });
            return QuestExecutionState.Failure;
        }

        var departmentOfEducation = empire.GetAgency<DepartmentOfEducation>();
        if (departmentOfEducation == null)
        {
            Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Empire ! (no DepartmentOfEducation)", new object[] { context.QuestDefinition.Name, base.GetType().ToString() });
            return QuestExecutionState.Failure;
        }

        // Stays null when neither location input is set; a null list means no location filter,
        // while an empty list rejects every hero.
        List<IGameEntity> systemFilter = null;
        if (this.TargetLocations != null)
        {
            IEnumerable<IGameEntity> args;
            if (!this.TargetLocations.TryGetEnumerableValue<IGameEntity>(out args))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_Locations !", new object[] { context.QuestDefinition.Name, base.GetType().ToString() });
                return QuestExecutionState.Failure;
            }
            else
            {
                systemFilter = new List<IGameEntity>(args);
            }
        }

        // Builds a fresh list, so a list built from TargetLocations just above is discarded. GUIDs
        // with no entity in the repository are silently dropped.
        if (this.TargetLocationGUIDs != null)
        {
            IEnumerable<ulong> args;
            if (!this.TargetLocationGUIDs.TryGetEnumerableValue<ulong>(out args))
            {
                Quest.LogError("[Quests] in quest {0}, a {1} node has an invalid Input_LocationGUIDs !", new object[] { context.QuestDefinition.Name, base.GetType().ToString() });
                return QuestExecutionState.Failure;
            }
            else
            {
                systemFilter = new List<IGameEntity>();
                IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
                // With no repository service the list stays empty but non-null, so no hero can
                // pass the location filter and only a required amount of 0 or less succeeds.
                if (gameEntityRepositoryService != null)
                {
                    IGameEntity ent;
                    foreach (ulong guid in args)
                    {
                        if (gameEntityRepositoryService.TryGetValue((GameEntityGUID)guid, out ent))
                        {
                            systemFilter.Add(ent);
                        }
                    }
                }
            }
        }

        int numFilteredHeroes = 0;
        for (int i = 0; i < departmentOfEducation.ActiveHeroes.Count; i++)
        {
            Hero hero = departmentOfEducation.ActiveHeroes[i];
            Game.AssertNotNull(hero);

            // A failed filter uses continue to skip to the next hero. The break statements only
            // leave the switch, which lets the hero go on to the level and location checks.
            switch (this.AssignationFilter)
            {
                case HeroAssignationFilter.Fleet :
                    if (hero.Role == null || !(hero.Role.Assignation is Fleet))
                    {
                        continue;
                    }
                    break;
                case HeroAssignationFilter.System :
                    if (hero.Role == null || !(hero.Role.Assignation is ColonizedStarSystem))
                    {
                        continue;
                    }
                    break;
                case HeroAssignationFilter.Unassigned :
                    // The hero is rejected only when it has both a role and an assignation; a
                    // missing role counts as unassigned.
                    if (hero.Role != null && hero.Role.Assignation != null)
                    {
                        continue;
                    }
                    break;


            }
            if (this.MinimumLevel != null && hero.Level < requiredLevel)
            {
                continue;
            }
            // Heroes without a role are rejected here, because location is read from the role's
            // assignation.
            if (systemFilter != null)
            {
                if (hero.Role == null)
                {
                    continue;
                }
                bool validLocation = false;
                ColonizedStarSystem playerNode = hero.Role.Assignation as ColonizedStarSystem;
                for (int j = 0; j < systemFilter.Count; j++)
                {
                    IGameEntity filterEnt = systemFilter[j];
                    // A hero matches if its assignation itself is in the list, or if the
                    // assignation is a colonized system whose Node is in the list. This lets
                    // callers pass either colonized systems or star system nodes. For example, a
                    // hero in a system whose Node is listed passes.
                    if (filterEnt == hero.Role.Assignation || (playerNode != null && filterEnt == playerNode.Node))
                    {
                        validLocation = true;
                        break;
                    }
                }
                if (!validLocation)
                {
                    continue;
                }
            }
        numFilteredHeroes++;
        }
        
        // For example, with requiredAmount 3 and two matching heroes this returns Failure; with
        // three or more it returns Success.
        if (numFilteredHeroes < requiredAmount)
        {
            return QuestExecutionState.Failure;
        }

        return QuestExecutionState.Success;
    }
}
