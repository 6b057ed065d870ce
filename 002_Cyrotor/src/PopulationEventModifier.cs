/*
 * Base class for a live population event. It is created from a PopulationEventDefinition for one
 * population, counts down turns, owns cloned stopping conditions, and ends itself when its raising
 * context is removed from the game. OnStart registers it with the population and binds the
 * stopping conditions, OnEndTurn decrements the counter, and OnEnd unregisters it and calls
 * Release, which detaches handlers, unbinds the conditions and clears its references. After
 * deserialization, Load and then LoadGame restore the population, resolve the raising context,
 * rebuild the stopping conditions and subscribe again, because none of these are saved.
 */
using System;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

public abstract class PopulationEventModifier : ICategoryProvider, ISerializable, IComparable<PopulationEventModifier>
{
    /// <summary>
    /// Turns left. A Duration of 0 is stored as int.MaxValue, so such an event effectively never
    /// expires on its own.
    /// </summary>
    private int remainingTurns;

    /// <summary>
    /// Per-modifier clones of the definition's stopping conditions, bound to this modifier. The
    /// array is null until OnStart or LoadGame builds it, and becomes null again after Release.
    /// </summary>
    private PopulationEventModifierStoppingCondition[] stoppingConditions;

    /// <summary>
    /// Prevents subscribing twice. The flag is not serialized, so a loaded modifier starts with it
    /// false and LoadGame subscribes again.
    /// </summary>
    private bool subscribedToContextDestruction;

    protected PopulationEventModifier()
    {
    }

    /// <summary>
    /// Definition must be non-null here because SubscribeToContextDestructionIFN reads its Scale.
    /// For example, duration 3 gives RemainingTurns 3, and after three OnEndTurn calls IsFinished
    /// becomes true.
    /// </summary>
    protected PopulationEventModifier(PopulationEventDefinition definition, Population population, PopulationEventRaisingContext raisingContext, int duration)
    {
        this.remainingTurns = (duration == 0 ? int.MaxValue : duration);
        this.Duration = duration;
        this.Definition = definition;
        this.Population = population;
        this.RaisingContext = raisingContext;
        this.SubscribeToContextDestructionIFN();
    }
    
    public PopulationEventRaisingContext RaisingContext { get; private set; }

    public StaticString Category { get; set; }

    public StaticString SubCategory { get; set; }

    public Population Population { get; set; }

    public PopulationEventDefinition Definition { get; private set; }

    public int Duration { get; private set; }

    public int RemainingTurns
    {
        get
        {
            return this.remainingTurns;
        }
    }

    public bool IsFinished
    {
        get
        {
            return this.remainingTurns <= 0;
        }
    }

    public bool IsEnded { get; private set; }


    public void Load(Population population)
    {
        this.Population = population;
    }

    /// <summary>
    /// Does nothing unless a raising context was deserialized. It must follow Load, because
    /// RaisingContext.LoadGame copies this.Population.
    /// </summary>
    public void LoadGame(Game game)
    {
        if (this.RaisingContext != null)
        {
            this.RaisingContext.LoadGame(game, this);
            // Without a definition, neither the stopping conditions nor the subscriptions can be
            // rebuilt, so the modifier stays inert.
            if (this.Definition == null)
            {
                return;
            }

            // Stopping conditions are rebuilt only for modifiers that are neither ended nor
            // expired, so a finished modifier is not bound again.
            if (this.stoppingConditions == null && this.Definition.StoppingConditions != null && this.IsEnded == false && this.IsFinished == false)
            {
                this.stoppingConditions = new PopulationEventModifierStoppingCondition[this.Definition.StoppingConditions.Length];
                for (int i = 0; i < this.stoppingConditions.Length; i++)
                {
                    this.stoppingConditions[i] = (PopulationEventModifierStoppingCondition)this.Definition.StoppingConditions[i].Clone();
                    this.stoppingConditions[i].Bind(this, this.RaisingContext);
                }
            }

            this.SubscribeToContextDestructionIFN();
        }
    }

    /// <summary>
    /// Detaches both repository handlers whenever the flag is set, although
    /// SubscribeToContextDestructionIFN attaches at most one of them. It then marks the modifier as
    /// ended and clears Definition and Population, so nothing may read them afterwards.
    /// </summary>
    public void Release()
    {
        if (this.subscribedToContextDestruction)
        {
            var colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
            Game.AssertNotNull(colonizedStarSystemRepositoryService);
            colonizedStarSystemRepositoryService.OnColonizedStarSystemCollectionChanged -= SystemRepositoryService_OnColonizedStarSystemCollectionChanged;

            var gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
            Game.AssertNotNull(gameEntityRepositoryService);
            gameEntityRepositoryService.GameEntityRepositoryChange -= EntityRepositoryService_GameEntityRepositoryChange;
        }

        if (this.stoppingConditions != null)
        {
            for (int i = 0; i < this.stoppingConditions.Length; i++)
            {
                this.stoppingConditions[i].Unbind();
            }
            this.stoppingConditions = null;
        }

        if (this.RaisingContext != null)
        {
            this.RaisingContext.Release();
            this.RaisingContext = null;
        }

        this.IsEnded = true;
        this.Definition = null;
        this.Population = null;
    }

    /// <summary>
    /// Registers with the population, then binds a fresh clone of each stopping condition, so
    /// modifiers created from the same definition never share bound state.
    /// </summary>
    public virtual void OnStart()
    {
        this.Population.RegisterActivePopulationEventModifier(this);

        if (this.Definition.StoppingConditions != null)
        {
            this.stoppingConditions = new PopulationEventModifierStoppingCondition[this.Definition.StoppingConditions.Length];
            for (int i = 0; i < this.stoppingConditions.Length; i++)
            {
                this.stoppingConditions[i] = (PopulationEventModifierStoppingCondition)Definition.StoppingConditions[i].Clone();
                this.stoppingConditions[i].Bind(this, this.RaisingContext);
            }
        }
    }

    /// <summary>
    /// Unregisters while Population is still set, then asserts that the modifier had not already
    /// ended before Release clears it.
    /// </summary>
    public virtual void OnEnd(bool noDecay = false)
    {
        this.Population.UnregisterActivePopulationEventModifier(this);
        Game.Assert(this.IsEnded == false);
        this.Release();
    }

    /// <summary>
    /// Only counts down. IsFinished becomes true at zero, but ending the modifier is left to
    /// whoever calls this.
    /// </summary>
    public virtual void OnEndTurn()
    {
        this.remainingTurns--;
    }

    /// <summary>
    /// The same call writes or reads depending on the serializer mode, so each field takes the
    /// returned value.
    /// </summary>
    public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        Duration = serializer.SerializeAttribute<int>("Duration", Duration);
        remainingTurns = serializer.SerializeAttribute<int>("RemainingTurns", remainingTurns);
        IsEnded = serializer.SerializeAttribute<bool>("IsEnded", IsEnded);
    }

    public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        Category = serializer.SerializeElement<StaticString>("Category", Category);
        SubCategory = serializer.SerializeElement<StaticString>("SubCategory", SubCategory);

        // The definition is stored by name and resolved against the PopulationEventDefinition
        // database on read; Definition is null if that name is not found.
        var definitionSerializer = serializer.SerializeElement<DatabaseElementSerializer<PopulationEventDefinition>>("Definition", new DatabaseElementSerializer<PopulationEventDefinition>(Definition, Databases.GetDatabase<PopulationEventDefinition>(false)));
        Definition = definitionSerializer.Element;

        // In read mode this reports a missing database entry. In write mode it reports an empty
        // reference name, which could not be resolved on reload.
        if (serializer.Mode == Serializer.SerializationMode.Read)
        {
            if (Definition == null)
            {
                Game.LogError("Could not retrieve PopulationEventDefinition '{0}' from database (Category: {1}; SubCategory: {2}).", definitionSerializer.ReferenceName, Category, SubCategory);
            }
        }
        else
        {
            if (StaticString.IsNullOrEmpty(definitionSerializer.ReferenceName))
            {
                Game.LogError("Serialized a PopulationEventModifier with an invalid definition name (Category: {0}; SubCategory: {1}).", Category, SubCategory);
            }
        }

        // Only the context's empire indices and context GUID are saved; LoadGame turns them back
        // into objects.
        RaisingContext = serializer.SerializeElement<PopulationEventRaisingContext>("RaisingContext", RaisingContext);
    }

    /// <summary>
    /// A null other sorts after this, and a modifier without a definition sorts after one that has
    /// one. The remaining keys compare other against this, so definition names, categories,
    /// population names and remaining turns sort in descending order; for example, a modifier with
    /// 5 turns left comes before one with 2. Both populations must be set once the definitions are
    /// present.
    /// </summary>
    public virtual int CompareTo(PopulationEventModifier other)
    {
        if (other == null)
        {
            return -1;
        }

        if (other == this)
        {
            return 0;
        }

        if (Definition == null)
        {
            return 1;
        }

        if (other.Definition == null)
        {
            return -1;
        }

        var delta = string.Compare(other.Definition.Name, Definition.Name);
        if (delta != 0)
        {
            return delta;
        }

        delta = string.Compare(other.Category, Category);
        if (delta != 0)
        {
            return delta;
        }

        delta = string.Compare(other.SubCategory, SubCategory);
        if (delta != 0)
        {
            return delta;
        }

        delta = string.Compare(other.Population.Name, Population.Name);
        if (delta != 0)
        {
            return delta;
        }

        delta = other.remainingTurns.CompareTo(remainingTurns);
        if (delta != 0)
        {
            return delta;
        }

        delta = other.IsEnded.CompareTo(IsEnded);
        if (delta != 0)
        {
            return delta;
        }

        delta = other.IsFinished.CompareTo(IsFinished);
        if (delta != 0)
        {
            return delta;
        }

        return 0;
    }

    /// <summary>
    /// System-scale events end when their colonized star system is removed. Empire-scale events
    /// watch entity removals only when a stopping condition is context-based. The flag is set even
    /// when neither branch subscribes, so later calls return at once.
    /// </summary>
    private void SubscribeToContextDestructionIFN()
    {
        if (this.subscribedToContextDestruction)
        {
            return;
        }

        this.subscribedToContextDestruction = true;

        if (this.Definition.Scale == PopulationEventDefinition.PopulationEventScale.System)
        {
            var colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
            Game.AssertNotNull(colonizedStarSystemRepositoryService);
            colonizedStarSystemRepositoryService.OnColonizedStarSystemCollectionChanged += SystemRepositoryService_OnColonizedStarSystemCollectionChanged;
        }
        else
        {
            if (this.Definition.IsContextBased)
            {
                var gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
                Game.AssertNotNull(gameEntityRepositoryService);
                gameEntityRepositoryService.GameEntityRepositoryChange += this.EntityRepositoryService_GameEntityRepositoryChange;
            }
        }
    }

    /// <summary>
    /// Ends the modifier only for a removal whose GUID matches the raising context's entity.
    /// </summary>
    private void EntityRepositoryService_GameEntityRepositoryChange(object sender, GameEntityRepositoryChangeEventArgs e)
    {
        if (e.Action != GameEntityRepositoryChangeAction.Remove)
        {
            return;
        }

        if (this.RaisingContext == null || this.RaisingContext.Context == null || this.RaisingContext.Context.GUID != e.GameEntityGuid)
        {
            return;
        }

        this.OnEnd();
    }

    /// <summary>
    /// Compares the removed system by reference with the raising context's entity before ending the
    /// modifier.
    /// </summary>
    private void SystemRepositoryService_OnColonizedStarSystemCollectionChanged(object sender, System.ComponentModel.CollectionChangeEventArgs e)
    {
        if (e.Action != System.ComponentModel.CollectionChangeAction.Remove)
        {
            return;
        }

        var colonizedStarSystem = e.Element as ColonizedStarSystem;
        if (this.RaisingContext == null || this.RaisingContext.Context != colonizedStarSystem)
        {
            return;
        }

        this.OnEnd();
    }
}
