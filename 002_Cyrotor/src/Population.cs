/*
 * Wraps a simulation object that stands for one population and manages the aspirations, event
 * modifiers, assimilation descriptors and planet-score formula attached to it. The constructor
 * goes through BuildSimulationObject: the subclass creates the object, then it receives class and
 * definition descriptors and initial aspirations, and may be bound to a parent. After
 * serialization only the definition name is kept, so Load resolves the definition again, rebuilds
 * the prerequisite context and reloads aspirations and event modifiers. All aspiration checks
 * share one prerequisiteContext, which ResetPrerequisiteContext re-points at the current
 * simulation object before use. UpdatePlanetScoreFormula must run before ComputePlanetScore, which
 * executes the tokens it stores.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Simulation.Advanced;
using UnityEngine;
using Cyrotor.Unity.Session;

/// <summary>
/// Version 1 saves write the definition as a plain name; SerializeElements still reads the older
/// Definition element when the version number is below 1.
/// </summary>
[SerializationVersion(1)]
public abstract class Population : SimulationObjectWrapper, IPopulation
{
    public static readonly StaticString ParasitingPopulationTag = "PopulationParasiteActive";
    public static readonly StaticString MajorPopulationDescriptor = "PopulationMajor";
    public static readonly StaticString NonMajorPopulationDescriptor = "PopulationNonMajor";
    public static readonly string PoliticsEffectsPropertiesFormat = "{0}To{1}";

    protected static StaticString populationGenericSimulationClass = "ClassPopulation";

    private static readonly StaticString AssimilatedSimulationDescriptorName = "ClassPopulationAssimilated";
    /// <summary>
    /// RefreshAssimilation removes every descriptor of this type before deciding whether to add the
    /// assimilated descriptor again, so repeated refreshes do not stack it.
    /// </summary>
    private static readonly StaticString AssimilationEffectSimulationDescriptorType = "ClassPopulationAssimilated";
    protected PrerequisiteContext prerequisiteContext;

    /// <summary>
    /// Shared by all instances and filled lazily by AssimilatedSimulationDescriptor; if the
    /// database lookup fails it stays null and the lookup is retried on the next access.
    /// </summary>
    private static SimulationDescriptor assimilatedSimulationDescriptor = null;

    /// <summary>
    /// Null until SetAsMajorPopulation stores the faction's aspirations; RefreshActiveAspirations
    /// then checks them again on every refresh.
    /// </summary>
    private IEnumerable<PopulationAspirationDefinition> factionPopulationAspirations;

    /// <summary>
    /// Cleared and refilled on every ComputePlanetScore call under a lock, so concurrent calls on
    /// one population take turns using it.
    /// </summary>
    private InterpreterContext planetScoreInterpreterContext = new InterpreterContext();

    /// <summary>
    /// Reverse Polish tokens produced by UpdatePlanetScoreFormula; if tokenizing throws, the
    /// previous tokens stay in place.
    /// </summary>
    private object[] planetScoreFormulaTokens;

    private List<PopulationEventModifier> activePopulationEventModifiers = new List<PopulationEventModifier>();

    /// <summary>
    /// Read-only view over activePopulationEventModifiers, created on first access by
    /// ActivePopulationEventModifiers.
    /// </summary>
    private ReadOnlyCollection<PopulationEventModifier> readOnlyActivePopulationEventModifiers;

    /// <summary>
    /// Kept apart from PopulationDefinition because only this name is saved; Load uses it to look
    /// up the definition again.
    /// </summary>
    private StaticString populationDefinitionName;

    protected Population(SimulationObjectWrapper parentObject, PopulationDefinition populationDefinition, bool doBind = true)
    {
        this.PopulationDefinition = populationDefinition;
        populationDefinitionName = populationDefinition.Name;
        // This virtual call runs from the base constructor, so overrides of BuildSimulationObject,
        // CreateSimulationObject and DefaultSimulationClass execute before the body of any derived
        // constructor.
        this.BuildSimulationObject(parentObject, populationDefinition, doBind);
    }

    /// <summary>
    /// Leaves the definition and aspirations unset; Load expects SimulationObject to already exist
    /// and resolves the definition from populationDefinitionName.
    /// </summary>
    protected Population() { }

    #region IPopulation

    public string AffinityName
    {
        get
        {
            return PopulationDefinition.GetPopulationAffinityName();
        }
    }

    private bool IsUnmovable
    {
        get
        {
            return this.PopulationDefinition.IsUnmovable;
        }
    }

    private bool IsInvincible
    {
        get
        {
            return this.PopulationDefinition.IsInvincible;
        }
    }

    #endregion

    #region ISerializable

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);

        var v = versionProvider.GetVersionNumber();
        if (v >= 1)
        {
            // Only the name is stored; PopulationDefinition itself is resolved in Load.
            populationDefinitionName = serializer.SerializeElement("DefinitionName", populationDefinitionName);
        }
        else
        {
            // Older saves held the definition through a database reference serializer; only its
            // ReferenceName is kept, so both save formats end with populationDefinitionName set.
            var populationDefinitionSerializer = new DatabaseElementSerializer<PopulationDefinition>(this.PopulationDefinition, Databases.GetDatabase<PopulationDefinition>(false));
            populationDefinitionSerializer = serializer.SerializeElement("Definition", populationDefinitionSerializer);
            populationDefinitionName = populationDefinitionSerializer.ReferenceName;
        }

        this.ActiveAspirations = serializer.SerializeElement("ActiveAspirations", this.ActiveAspirations);
        // Type names are written so that derived modifier types come back as themselves, and null
        // entries are allowed; Load then drops any modifier whose Definition failed to resolve.
        this.activePopulationEventModifiers = serializer.SerializeElement("ActivePopulationEventModifiers", this.activePopulationEventModifiers, "PopulationEventModifier", SerializationOption.SerializeTypeName | SerializationOption.NullElement);
    }

    #endregion

    public static SimulationDescriptor AssimilatedSimulationDescriptor
    {
        get
        {
            if (Population.assimilatedSimulationDescriptor == null)
            {
                var descriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);

                if (!descriptorDatabase.TryGetValue(AssimilatedSimulationDescriptorName, out Population.assimilatedSimulationDescriptor))
                {
                    Diagnostics.LogError("Failed to retrieve descriptor '{0}'", AssimilatedSimulationDescriptorName);
                }
            }

            return Population.assimilatedSimulationDescriptor;
        }
    }

    public PrerequisiteContext PrerequisiteContext
    {
        get
        {
            return this.prerequisiteContext;
        }
    }

    public SimulationObjectWrapper ParentObject { get; private set; }

    public StaticString Affinity
    {
        get
        {
            // Returns Empty once Dispose has cleared the definition, or if the definition never
            // resolved.
            if (PopulationDefinition != null)
            {
                return this.PopulationDefinition.Name;
            }

            return StaticString.Empty;
        }
    }

    /// <summary>
    /// The amount of population units.
    /// </summary>
    public int Count
    {
        get
        {
            if (SimulationObject == null)
            {
                return 0;
            }

            // The count property is a float rounded to the nearest integer, with halves going to
            // the even neighbour: 3.5 gives 4 and 2.5 gives 2.
            return Mathf.RoundToInt(GetPropertyValue(SimulationProperties.Population.PopulationCount));
        }
    }

    /// <summary>
    /// Gets whether or not the population can be boosted.
    /// </summary>
    public bool CanBeBoosted
    {
        get
        {
            if (SimulationObject == null)
            {
                return false;
            }

            // Exact comparison: only a property value of exactly 1 means the population can be
            // boosted.
            return SimulationObject.GetPropertyValue(SimulationProperties.Population.CanBeBoosted) == 1f;
        }
    }

    public bool IsMajorPopulation
    {
        get
        {
            // Checks for a tag, so a population counts as major only while a descriptor with this
            // name is on its simulation object.
            return this.SimulationObject.Tags.Contains(Population.MajorPopulationDescriptor);
        }
    }

    public virtual StaticString DefaultSimulationClass
    {
        get
        {
            // With null, BuildSimulationObject and BuildActiveAspirations return early, so no
            // class descriptors or aspirations are added; subclasses override this to name their
            // class.
            return null;
        }
    }

    public PopulationDefinition PopulationDefinition { get; protected set; }

    public List<PopulationActiveAspiration> ActiveAspirations { get; protected set; }

    public bool Disposed
    {
        get
        {
            return this.disposed;
        }
    }

    public ReadOnlyCollection<PopulationEventModifier> ActivePopulationEventModifiers
    {
        get
        {
            return this.readOnlyActivePopulationEventModifiers ?? (this.readOnlyActivePopulationEventModifiers = this.activePopulationEventModifiers.AsReadOnly());
        }
    }

    public static List<Population> GetPopulationsSortedByCount(IPopulationOwner<Population> populationOwner)
    {
        List<Population> populations = new List<Population>();

        foreach (var population in populationOwner.PopulationsByAffinity.Values)
        {
            populations.Add(population);
        }

        // Sorts in descending order: counts 3, 7, 5 become 7, 5, 3. List.Sort is not stable, so
        // populations with equal counts can end up in either order.
        populations.Sort( (left, right) => { return -1 * left.Count.CompareTo(right.Count); } );

        return populations;
    }

    public void Bind(SimulationObjectWrapper parentObject, bool forceUnbind = true)
    {
        // Unbinding first ends every event modifier and detaches from the previous parent before
        // attaching to the new one.
        if (forceUnbind)
        {
            this.Unbind();
        }

        this.ParentObject = parentObject;
        if (this.ParentObject != null)
        {
            this.ParentObject.AddChild(this);
            // The parent is refreshed after AddChild so its values include this population right
            // away.
            this.ParentObject.Refresh(false);
        }
    }

    public void Unbind()
    {
        // Walks backwards so the loop stays valid even if an OnEnd call removes its own entry from
        // the list.
        for (int i = this.activePopulationEventModifiers.Count - 1; i >= 0; --i)
        {
            PopulationEventModifier populationEventModifier = this.activePopulationEventModifiers[i];
            populationEventModifier.OnEnd(false);
        }

        if (this.ParentObject != null)
        {
            // ParentObject itself is not cleared here; Bind overwrites it when the population is
            // attached again.
            this.ParentObject.RemoveChild(this);
            this.ParentObject.Refresh(false);
        }
    }

    public virtual void Load(SimulationObjectWrapper parentObject)
    {
        // Load expects the simulation object to have been restored already; it only reattaches and
        // rebuilds the state around it.
        Game.AssertNotNull(this.SimulationObject);
        this.ParentObject = parentObject;
        if (this.PopulationDefinition == null)
        {
            var populationDefinitionDatabase = Databases.GetDatabase<PopulationDefinition>(false);
            if (populationDefinitionDatabase != null)
            {
                PopulationDefinition populationDefinition;
                // If the name is not found, the error is logged and PopulationDefinition stays
                // null.
                if (!populationDefinitionDatabase.TryGetValue(populationDefinitionName, out populationDefinition))
                {
                    Game.LogError("Failed to load PopulationDefinition named {0}", populationDefinitionName);
                }
                else
                {
                    this.PopulationDefinition = populationDefinition;
                    // Saves made with an older definition may lack descriptors it now provides;
                    // the helper adds those that are missing by name.
                    PopulationSaveCompatibilityHack();
                }
            }

        }

        // The context is not saved, so it is recreated around the restored simulation object
        // before aspirations are reloaded.
        this.prerequisiteContext = new PrerequisiteContext(this.SimulationObject);

        if (this.ActiveAspirations != null)
        {
            for (int i = 0; i < this.ActiveAspirations.Count; i++)
            {
                this.ActiveAspirations[i].Load(this);
            }
        }

        // Iterates backwards so RemoveAt does not skip the entry after a dropped modifier.
        for (int i = this.activePopulationEventModifiers.Count - 1; i >= 0; --i)
        {
            if (this.activePopulationEventModifiers[i].Definition == null)
            {
                this.activePopulationEventModifiers.RemoveAt(i);
                continue;
            }

            PopulationEventModifier populationEventModifier = this.activePopulationEventModifiers[i];
            populationEventModifier.Load(this);
        }

        this.CheckForCustomAffinity();

        // A single refresh at the end covers every descriptor added during loading.
        this.Refresh(false);
    }

    public void RegisterActivePopulationEventModifier(PopulationEventModifier populationEventModifier)
    {
        // No duplicate check: registering the same modifier twice stores it twice, and Unregister
        // removes only the first match.
        this.activePopulationEventModifiers.Add(populationEventModifier);
    }

    public void UnregisterActivePopulationEventModifier(PopulationEventModifier populationEventModifier)
    {
        this.activePopulationEventModifiers.Remove(populationEventModifier);
    }

    public void ClearActivePopulationEventModifiers()
    {
        for (int i = 0; i < this.activePopulationEventModifiers.Count; ++i)
        {
            // Modifiers are released without OnEnd, unlike in Unbind.
            this.activePopulationEventModifiers[i].Release();
        }

        this.activePopulationEventModifiers.Clear();
    }

    public PopulationAspirationDefinition PickAvailableAspirationFromEnumerable(IEnumerable<PopulationAspirationDefinition> aspirations)
    {
        // Points the shared context at this population's current simulation object before any
        // activation condition is evaluated.
        this.ResetPrerequisiteContext(this.prerequisiteContext);

        List<PopulationAspirationDefinition> list = new List<PopulationAspirationDefinition>();

        foreach (var aspiration in aspirations)
        {
            if (aspiration.CheckActivationConditions(this.prerequisiteContext))
            {
                list.Add(aspiration);
            }
        }

        if (list.Count == 0)
        {
            return null;
        }

        // Picks uniformly among the candidates that pass; with 3 candidates the index is 0, 1 or
        // 2, because the upper bound is exclusive. Returns null when none pass.
        int index = UnityEngine.Random.Range(0, list.Count);
        return list[index];
    }

    public virtual PopulationActiveAspiration AddActiveAspiration(PopulationAspirationDefinition aspirationDefinition)
    {
        // Aspirations are matched by definition reference, so adding an already active definition
        // does nothing and returns null.
        if (this.IsAspirationActive(aspirationDefinition) == false)
        {
            PopulationActiveAspiration activeAspiration = new PopulationActiveAspiration(this, aspirationDefinition);
            this.ActiveAspirations.Add(activeAspiration);
            activeAspiration.InitAspirationEffects(false);

            return activeAspiration;
        }

        return null;
    }

    public virtual void CancelActiveAspirationsByType(PopulationAspirationDefinition.AspirationType aspirationType)
    {
        this.ResetPrerequisiteContext(this.prerequisiteContext);

        for (int i = this.ActiveAspirations.Count - 1; i >= 0; i--)
        {
            // Removes the effects before disposing each aspiration, and goes backwards so RemoveAt
            // keeps the remaining indices valid.
            if (this.ActiveAspirations[i].AspirationDefinition.Type == aspirationType)
            {
                this.ActiveAspirations[i].RemoveAspirationEffects(false);
                this.ActiveAspirations[i].Dispose();
                this.ActiveAspirations.RemoveAt(i);
            }
        }
    }

    public virtual void RefreshActiveAspirations()
    {
        // Three passes follow: drop aspirations whose conditions no longer hold, add any that are
        // now available, then recompute fulfillment for all of them.
        this.ResetPrerequisiteContext(this.prerequisiteContext);

        // remove unfulfilled aspirations if not needed anymore
        for (int i = this.ActiveAspirations.Count - 1; i >= 0; i--)
        {
            if (this.ActiveAspirations[i].AspirationDefinition == null)
            {
                continue;
            }

            // Only definitions flagged this way are cancelled when their conditions fail; other
            // aspirations stay active even when their conditions no longer hold.
            if (this.ActiveAspirations[i].AspirationDefinition.CancelledByInvalidActivationConditions)
            {
                if (this.ActiveAspirations[i].AspirationDefinition.CheckActivationConditions(this.prerequisiteContext) == false)
                {
                    this.ActiveAspirations[i].RemoveAspirationEffects(false);
                    this.ActiveAspirations[i].Dispose();
                    this.ActiveAspirations.RemoveAt(i);
                }
            }
        }

        // add missing aspirations
        var populationWills = this.PopulationDefinition.GetAvailablePopulationWillsForClass(this.DefaultSimulationClass, this.prerequisiteContext);
        foreach (var populationWill in populationWills)
        {
            // AddActiveAspiration skips definitions that are already active, so running this on
            // every refresh adds nothing twice.
            this.AddActiveAspiration(populationWill);
        }

        if (this.factionPopulationAspirations != null)
        {
            foreach (var aspiration in this.factionPopulationAspirations)
            {
                if (aspiration.CheckActivationConditions(this.prerequisiteContext))
                {
                    // Faction aspirations must also target this population's class, the same
                    // filter SetAsMajorPopulation uses.
                    if (aspiration.SimulationClass == this.DefaultSimulationClass)
                    {
                        this.AddActiveAspiration(aspiration);
                    }
                }
            }
        }

        // refresh
        for (int i = 0; i < this.ActiveAspirations.Count; i++)
        {
            // Entries whose definition is null are skipped in both the removal and refresh passes
            // rather than removed.
            if (this.ActiveAspirations[i].AspirationDefinition == null)
            {
                continue;
            }

            this.ActiveAspirations[i].RefreshAspirationFulfillment(this.prerequisiteContext);
        }

        this.Refresh(false);
    }

    public void SetAsMajorPopulation(bool asMajor, Faction faction)
    {
        if (asMajor)
        {
            Game.AssertNotNull(DepartmentOfTheInterior.MajorPopulationDescriptor);
            this.SwapDescriptor(DepartmentOfTheInterior.MajorPopulationDescriptor);
        }
        else
        {
            Game.AssertNotNull(DepartmentOfTheInterior.NonMajorPopulationDescriptor);
            this.SwapDescriptor(DepartmentOfTheInterior.NonMajorPopulationDescriptor);
        }

        // Trait aspirations are tied to major or non-major status, so they are cleared before the
        // new faction set is applied; this call also resets the context used just below.
        this.CancelActiveAspirationsByType(PopulationAspirationDefinition.AspirationType.Trait);

        // Stored so later calls to RefreshActiveAspirations keep evaluating the faction's
        // aspirations for this status.
        this.factionPopulationAspirations = faction.EnumerableAspirations(asMajor);
        foreach (var aspiration in this.factionPopulationAspirations)
        {
            if (aspiration.CheckActivationConditions(this.prerequisiteContext))
            {
                if (aspiration.SimulationClass == this.DefaultSimulationClass)
                {
                    this.AddActiveAspiration(aspiration);
                }
            }
        }

        var set = faction.EnumerablePopulationDescriptors(asMajor);
        foreach (var descriptor in set)
        {
            // Faction descriptors are added only when their name is not already a tag, so calling
            // this repeatedly does not stack them.
            if (this.SimulationObject.Tags.Contains(descriptor.Name) == false)
            {
                this.AddDescriptor(descriptor, false);
            }
        }

        // Runs the full refresh, which removes invalid aspirations, adds the definition's own
        // ones, recomputes fulfillment and refreshes the simulation object.
        this.RefreshActiveAspirations();
    }

    public void UpdatePlanetScoreFormula()
    {
        string planetScoreFormula = this.PopulationDefinition.GetPlanetScoreFormulaForPopulation(this);
        try
        {
            this.planetScoreFormulaTokens = Interpreter.TokenizeToReversePolishNotation(planetScoreFormula);
        }
        catch (Exception ex)
        {
            // A parse failure is only logged; ComputePlanetScore then runs the previous tokens.
            Diagnostics.LogWarning("An exception has been raised while parsing the PlanetScoreFormula : {0}", ex.ToString());
        }

        // Replaces the shared prerequisite context with a fresh one that has Population
        // registered.
        this.prerequisiteContext = new PrerequisiteContext(this.SimulationObject);
        this.prerequisiteContext.InterpreterContext.Register("Population", this.SimulationObject);
    }

    public float ComputePlanetScore(SimulationObject contextSimulationObject)
    {
        lock (this.planetScoreInterpreterContext)
        {
            // Only Planet is registered in this context, so the formula can refer to the planet
            // but not to names registered in prerequisiteContext.
            this.planetScoreInterpreterContext.Clear();
            this.planetScoreInterpreterContext.Register("Planet", contextSimulationObject);

            try
            {
                return (float)Interpreter.Execute(this.planetScoreFormulaTokens, this.planetScoreInterpreterContext);
            }
            catch (Exception ex)
            {
                // Any failure during execution is logged and the score falls back to 0.
                Diagnostics.LogWarning("An exception has been raised while executing the PlanetScoreFormula : {0}", ex.ToString());
            }

            return 0f;
        }
    }

    public void RefreshAssimilation(Empire empire)
    {
        // Starts from a clean state: earlier assimilation descriptors are removed before the
        // current set is added again.
        this.SimulationObject.RemoveDescriptorsByType(AssimilationEffectSimulationDescriptorType);

        var department = empire.GetAgency<DepartmentOfTheInterior>();
        if (department.AssimilatedPopulationAffinities.Contains(this.Affinity))
        {
            this.SimulationObject.AddDescriptor(AssimilatedSimulationDescriptor);
        }

        // Only the major population receives the descriptors of every population the empire has
        // assimilated.
        if (this.IsMajorPopulation)
        {
            for (int i = 0; i < department.AssimilatedPopulationAffinities.Count; i++)
            {
                var populationAffinity = department.AssimilatedPopulationAffinities[i];
                var population = department.GetPopulationByAffinity(populationAffinity);
                // ApplyAssimilationEffects returns without changes when no population matches the
                // affinity.
                this.ApplyAssimilationEffects(population);
            }
        }
    }

    public void CheckForCustomAffinity()
    {
        // Non-standard definitions get the custom affinity descriptor once; the tag check stops a
        // second copy from being added on later Loads.
        if (this.PopulationDefinition.IsStandard == false && this.SimulationObject.Tags.Contains(global::PopulationDefinition.CustomAffinityDescriptor.Name) == false)
        {
            this.SimulationObject.AddDescriptor(global::PopulationDefinition.CustomAffinityDescriptor);
        }
    }

    public void ApplyAssimilationEffects(Population assimilatedPopulation)
    {
        if (assimilatedPopulation == null || assimilatedPopulation.PopulationDefinition == null || this.SimulationObject == null)
        {
            return;
        }

        // Uses this population's class, not the assimilated population's, to choose which of that
        // definition's descriptors apply here.
        var set = assimilatedPopulation.PopulationDefinition.GetDescriptors(DefaultSimulationClass, true);
        if (set == null)
        {
            return;
        }

        foreach (var descriptor in set)
        {
            this.SimulationObject.AddDescriptor(descriptor);
        }

        // Refreshes once per call, so RefreshAssimilation refreshes once for each assimilated
        // affinity found.
        Refresh(false);
    }

    public void CheckForGuardianStatus(Empire empire)
    {
        // Only the guardian affinity inside a major empire updates guardian diplomacy; every other
        // case does nothing.
        if (this.Affinity == GuardiansManager.GuardianAffinityName)
        {
            MajorEmpire majorEmpire = empire as MajorEmpire;
            if (majorEmpire != null)
            {
                var guardianService = Services.GetService<IGuardiansService>();
                guardianService.UpdateGuardiansDiplomacyDescriptor(this, majorEmpire);
            }
        }
    }

    protected override void Dispose(bool disposing)
    {
        // The disposed flag belongs to the base wrapper; nothing is done unless disposing is true,
        // and base.Dispose is only called on that path.
        if (this.disposed == false)
        {
            if (disposing)
            {
                if (this.SimulationObject != null)
                {
                    this.SimulationObject.Dispose();
                }
                this.PopulationDefinition = null;

                // Modifiers are released without OnEnd, as in ClearActivePopulationEventModifiers.
                for (int i = 0; i < this.activePopulationEventModifiers.Count; ++i)
                {
                    PopulationEventModifier populationEventModifier = this.activePopulationEventModifiers[i];
                    populationEventModifier.Release();
                }
                this.activePopulationEventModifiers.Clear();

                for (int i = this.ActiveAspirations.Count - 1; i >= 0; i--)
                {
                    this.ActiveAspirations[i].Dispose();
                }
                this.ActiveAspirations.Clear();

                // Detaches the context from the simulation object and clears its registrations
                // before dropping the reference.
                if (this.prerequisiteContext != null)
                {
                    this.prerequisiteContext.SimulationObject = null;
                    this.prerequisiteContext.InterpreterContext.Clear();
                    this.prerequisiteContext = null;
                }

                base.Dispose(disposing);
            }
        }
    }

    protected virtual void BuildSimulationObject(SimulationObjectWrapper parentObject, PopulationDefinition populationDefinition, bool doBind = true)
    {
        this.CreateSimulationObject();

        // The context is created before the class check, so even a population without a default
        // class has one.
        this.prerequisiteContext = new PrerequisiteContext(this.SimulationObject);

        if (this.DefaultSimulationClass == null)
        {
            return;
        }

        var database = Databases.GetDatabase<SimulationDescriptor>(false);

        // Order of descriptors: the generic population class, then the subclass's class, then the
        // definition's descriptors for that class.
        this.SimulationObject.AddDescriptor(database.GetValue(populationGenericSimulationClass));
        this.SimulationObject.AddDescriptor(database.GetValue(this.DefaultSimulationClass));
        IEnumerable<SimulationDescriptor> descriptors = populationDefinition.GetDescriptors(this.DefaultSimulationClass, false);
        foreach (var descriptor in descriptors)
        {
            this.SimulationObject.AddDescriptor(descriptor);
        }

        // required for aspirations
        this.Refresh(true);

        // Relies on PopulationDefinition having been assigned by the constructor before this
        // method was called.
        this.BuildActiveAspirations(this.PopulationDefinition);

        if (doBind)
        {
            this.Bind(parentObject);
        }
    }

    protected abstract void CreateSimulationObject();

    protected virtual void BuildActiveAspirations(PopulationDefinition populationDefinition)
    {
        // Reuses the existing list when there is one, so repeated builds replace rather than
        // append.
        if (this.ActiveAspirations == null)
        {
            this.ActiveAspirations = new List<PopulationActiveAspiration>();
        }
        else
        {
            this.ActiveAspirations.Clear();
        }

        if (this.DefaultSimulationClass == null)
        {
            return;
        }

        this.ResetPrerequisiteContext(this.prerequisiteContext);
        // Conditions cannot be evaluated without a context, so no aspirations are added in that
        // case.
        if (this.prerequisiteContext == null)
        {
            return;
        }

        var populationWills = populationDefinition.GetAvailablePopulationWillsForClass(this.DefaultSimulationClass, this.prerequisiteContext);

        // Collect aspirations
        foreach (PopulationAspirationDefinition aspiration in populationWills)
        {
            PopulationActiveAspiration activeAspiration = new PopulationActiveAspiration(this, aspiration);
            this.ActiveAspirations.Add(activeAspiration);
            // Every available will becomes active without the duplicate check in
            // AddActiveAspiration, because the list was just cleared.
            activeAspiration.InitAspirationEffects(false);
        }

        this.Refresh(true);
    }

    protected bool IsAspirationActive(PopulationAspirationDefinition aspirationDefinition)
    {
        for (int i = 0; i < this.ActiveAspirations.Count; ++i)
        {
            // Reference comparison: two distinct definition objects with equal content count as
            // different aspirations.
            if (this.ActiveAspirations[i].AspirationDefinition == aspirationDefinition)
            {
                return true;
            }
        }

        return false;
    }

    protected virtual void ResetPrerequisiteContext(PrerequisiteContext prerequisiteContext)
    {
        if (prerequisiteContext != null && prerequisiteContext.InterpreterContext != null)
        {
            // Re-registers Population with the current simulation object so conditions read
            // up-to-date values; does nothing if the context or its interpreter context is null.
            prerequisiteContext.InterpreterContext.Register("Population", this.SimulationObject);
        }
    }

    protected virtual void ReleaseSimulationObject()
    {
        // Releasing the simulation object here only unbinds: event modifiers are ended and the
        // population is detached from its parent.
        this.Unbind();
    }

    private void PopulationSaveCompatibilityHack()
    {
        var descriptors = this.GetSimulationDescriptors();
        // Compares by descriptor name against what is already on the object and adds only the
        // missing ones; Load's final Refresh follows.
        IEnumerable<SimulationDescriptor> descriptorsToAdd = this.PopulationDefinition.GetDescriptors(this.DefaultSimulationClass, false, true);
        foreach (var descriptor in descriptorsToAdd)
        {
            bool found = false;
            for (int i = 0; !found && i < descriptors.Length; i++)
            {
                if (descriptor.Name == descriptors[i].Name)
                    found = true;
            }
            if (!found)
                AddDescriptor(descriptor, false);
        }
    }
}
