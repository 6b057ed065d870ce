/*
 * Represents one running instance of a definition. It holds the remaining turn count, the context
 * object it was started on, and the simulation objects that the definition's path selects from
 * that context. SetActive adds or removes the definition's descriptors on those targets. A save
 * keeps only the turn count, the context's entity GUID and a reference to the definition, so
 * OnLoadGame must run after loading to restore the context and recompute the targets.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Serialization;
using System;

public class TemporaryEffect : ISerializable
{
  /// <summary>
  /// Written during a save from the context's GUID, or Zero when the context is not a game entity.
  /// After loading, OnLoadGame uses it to find the context when it is valid and falls back to the
  /// empire otherwise.
  /// </summary>
  private GameEntityGUID contextGuid = GameEntityGUID.Zero;

  /// <summary>
  /// The duration is scaled and rounded up: Duration 5 with multiplier 1.5 gives 7.5, stored as 8.
  /// Targets stays null when the definition has no path, and SetActive then does nothing.
  /// </summary>
  public TemporaryEffect(TemporaryEffectDefinition definition, SimulationObjectWrapper context, float durationMultiplier)
  {
    this.Definition = definition;
    this.RemainingTurns = (int) Math.Ceiling((double) (definition.Duration * durationMultiplier));
    this.Context = context;
    if (this.Definition.Path == null)
      return;
    this.Targets = this.Definition.Path.GetValidatedObjects(context.SimulationObject);
  }

  /// <summary>
  /// Leaves every property unset; the serialize methods and OnLoadGame fill them in.
  /// </summary>
  protected TemporaryEffect()
  {
  }

  public TemporaryEffectDefinition Definition { get; private set; }

  public SimulationObject[] Targets { get; private set; }

  /// <summary>
  /// The setter is protected so a subclass can assign the context before the base OnLoadGame runs,
  /// and the base then keeps it.
  /// </summary>
  public SimulationObjectWrapper Context { get; protected set; }

  /// <summary>
  /// Counted down by the turn-end step; OverrideRemainingTurns sets this same value.
  /// </summary>
  public int RemainingTurns { get; set; }

  internal bool DisplayInDebugUI { get; set; }

  public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
  {
    // The same call returns the stored value when writing and the read value when loading.
    this.RemainingTurns = serializer.SerializeAttribute<int>("RemainingTurns", this.RemainingTurns);
    IGameEntity context = this.Context as IGameEntity;
    this.contextGuid = serializer.SerializeAttribute<GameEntityGUID>("ContextGUID", context != null ? context.GUID : GameEntityGUID.Zero);
  }

  public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
  {
    // Stores the definition as a database reference; on load, the returned wrapper is cast back to
    // the definition.
    DatabaseElementSerializer<TemporaryEffectDefinition> temporaryEffectSerializer = new DatabaseElementSerializer<TemporaryEffectDefinition>(this.Definition, Databases.GetDatabase<TemporaryEffectDefinition>(false));
    this.Definition = (TemporaryEffectDefinition) serializer.SerializeElement<DatabaseElementSerializer<TemporaryEffectDefinition>>("TemporaryEffectDefinition", temporaryEffectSerializer);
  }

  /// <summary>
  /// Restores Context only when it is missing. A valid saved GUID is looked up in the repository,
  /// and otherwise the empire is used; an error is logged if Context is still null. Targets is then
  /// recomputed from the definition path. The method returns false, with Targets null, when there
  /// is no path or no context, and DepartmentOfDevelopment then drops the effect.
  /// </summary>
  public virtual bool OnLoadGame(Game game, Empire empire)
  {
    if (this.Context == null)
    {
      if (this.contextGuid.IsValid)
      {
        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        IGameEntity gameEntity;
        if (gameEntityRepositoryService.TryGetValue(this.contextGuid, out gameEntity))
        {
          this.Context = gameEntity as SimulationObjectWrapper;
          Game.Assert(this.Context != null, "Context is not of type SimulationObjectWrapper.");
        }
      }
      else
        this.Context = empire;
      if (this.Context == null)
        Game.LogError("[TemporaryEffect] missing context for temporaryEffect {0} (context guid:{1})", this.Definition, this.contextGuid);
    }
    if (this.Definition.Path != null && this.Context != null)
    {
      this.Targets = this.Definition.Path.GetValidatedObjects(this.Context.SimulationObject);
      return true;
    }
    this.Targets = null;
    return false;
  }

  /// <summary>
  /// Adds or removes every descriptor of the definition on every target, refreshing each target
  /// after its change when refreshContext is set. Does nothing when Targets is null.
  /// </summary>
  public void SetActive(bool active, bool refreshContext = true)
  {
    if (this.Targets == null)
      return;
    for (int index = 0; index < this.Targets.Length; ++index)
    {
      SimulationObject target = this.Targets[index];
      if (active)
      {
        for (int i = 0; i < this.Definition.Descriptors.Length; ++i)
          target.AddDescriptor(this.Definition.Descriptors[i]);
      }
      else
      {
        for (int i = 0; i < this.Definition.Descriptors.Length; ++i)
          target.RemoveDescriptor(this.Definition.Descriptors[i]);
      }
      if (refreshContext)
        target.Refresh();
    }
  }

  public void OverrideRemainingTurns(int remainingTurns)
  {
    this.RemainingTurns = remainingTurns;
  }
}
