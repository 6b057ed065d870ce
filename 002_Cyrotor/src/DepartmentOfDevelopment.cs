/*
 * Keeps an empire's running temporary effects and the names of its unlocked empire improvements,
 * and manages when effects start and end. An effect is started from an order or a direct call,
 * which builds a TemporaryEffect from a database definition, applies its descriptors to its
 * targets and raises notifications. An effect ends when its turn counter runs out at turn end,
 * when its context entity is removed from the repository, or on an explicit call. OnInitialize
 * must run before any effect starts or ends, because it fetches the definition database, the event
 * service and the entity repository that those paths use. The effect list and the improvement
 * names are saved through SerializeElements, and OnLoadGame reconnects each saved effect to live
 * objects.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Path;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using Cyrotor.Xml;
using Cyrotor.Xml.Serialization;
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Xml.Schema;
using System.Xml.Serialization;

/// <summary>
/// Version 1 is the first version that writes the EmpireImprovements element; SerializeElements
/// reads that element only at version 1 or later.
/// </summary>
[SerializationVersion(1u)]
[OrderProcessor(typeof(OrderStartTemporaryEffect), "StartTemporaryEffect")]
public class DepartmentOfDevelopment : Agency
{
  /// <summary>
  /// Assigned in OnInitialize, and every lookup of a definition by name goes through it, so
  /// initialization has to come first.
  /// </summary>
  private Cyrotor.Unity.Framework.IDatabase<TemporaryEffectDefinition> temporaryEffectDefinitionsDatabase;
  /// <summary>
  /// Names of improvements already applied; TryUnlockEmpireImprovement checks it to refuse a second
  /// unlock, and it is saved from version 1 onwards.
  /// </summary>
  private List<StaticString> unlockedEmpireImprovements = new List<StaticString>();

  /// <summary>
  /// Effects currently applied, in start order. Each loop that removes entries walks it backwards,
  /// so removing the current entry does not shift an entry that has not been visited yet.
  /// </summary>
  private List<TemporaryEffect> temporaryEffects = new List<TemporaryEffect>();

  /// <summary>
  /// Read-only wrapper built on the first access to ActiveTemporaryEffects and reused on later
  /// accesses.
  /// </summary>
  private ReadOnlyCollection<TemporaryEffect> readOnlyTemporaryEffetcs;

  /// <summary>
  /// Set in OnInitialize; used to resolve order targets and to learn when entities are removed.
  /// </summary>
  private IGameEntityRepositoryService gameEntityRepositoryService;

  public DepartmentOfDevelopment(Empire owner)
    : base(owner)
  {
  }

  /// <summary>
  /// Weak reference to the event service; notifications are sent through its Target.
  /// </summary>
  private Cyrotor.WeakReference<IEventService> EventService { get; set; }

  /// <summary>
  /// Applies an improvement at most once. It returns false when the name is already recorded or the
  /// empire fails the prerequisites. Otherwise it adds each descriptor without a refresh, refreshes
  /// the empire once, and records the name. The name is recorded only on success, so an unlock that
  /// failed its prerequisites can be tried again later.
  /// </summary>
  public bool TryUnlockEmpireImprovement(EmpireImprovementDefinition empireImprovement)
  {
    if (this.unlockedEmpireImprovements.Contains(empireImprovement.Name))
      return false;
    if (!PrerequisiteHelper.CheckPrerequisites((SimulationObject) this.empire, empireImprovement))
      return false;
    foreach (SimulationDescriptor descriptor in empireImprovement.GetDescriptors())
      this.empire.AddDescriptor(descriptor, false);
    this.empire.Refresh(false);
    this.unlockedEmpireImprovements.Add(empireImprovement.Name);
    return true;
  }

  /// <summary>
  /// Raised with Add or Remove for every start, for every end at turn end, and for every end not
  /// called with silent set, whether or not the definition is Silent.
  /// </summary>
  public event CollectionChangeEventHandler OnTemporaryEffectCollectionChanged;

  public ReadOnlyCollection<TemporaryEffect> ActiveTemporaryEffects
  {
    get
    {
      return this.readOnlyTemporaryEffetcs ?? (this.readOnlyTemporaryEffetcs = this.temporaryEffects.AsReadOnly());
    }
  }

  /// <summary>
  /// Writes a header and then one line per effect: its index, its definition name padded to 40
  /// columns, elapsed/total turns, and its target names. Elapsed is the scaled duration minus
  /// RemainingTurns. For example, duration 10 at multiplier 1.5 gives 15, and 4 remaining turns
  /// prints 11/15. With no effects, only the base output is written.
  /// </summary>
  public override void DumpAsText(StringBuilder content, string indent)
  {
    base.DumpAsText(content, indent);
    if (this.ActiveTemporaryEffects.Count <= 0)
      return;
    content.AppendFormat("{0}[ActiveTemporaryEffects]\r\n", indent);
    for (int index = 0; index < this.ActiveTemporaryEffects.Count; ++index)
    {
      TemporaryEffect activeTemporaryEffect = this.ActiveTemporaryEffects[index];
      string str = string.Empty;
      // Joins the target names with ", ", with no separator before the first name.
      for (int i = 0; i < activeTemporaryEffect.Targets.Length; ++i)
        str = str + (i == 0 ? string.Empty : ", ") + (string) activeTemporaryEffect.Targets[i].Name;
      content.AppendFormat("{0} [{5}] {1,-40} {2}/{3} ({4})\r\n", indent, activeTemporaryEffect.Definition.Name, activeTemporaryEffect.Definition.GetDuration(this.empire) - activeTemporaryEffect.RemainingTurns, activeTemporaryEffect.Definition.GetDuration(this.empire), str, index);
    }
  }

  /// <summary>
  /// After the base bytes, writes for each effect its index, definition name, remaining turns and
  /// scaled duration, followed by each target name.
  /// </summary>
  public override byte[] DumpAsBytes()
  {
    MemoryStream output = new MemoryStream();
    using (BinaryWriter binaryWriter = new BinaryWriter(output))
    {
      // Write(byte[]) writes the raw base bytes with no length prefix.
      binaryWriter.Write(base.DumpAsBytes());
      if (this.ActiveTemporaryEffects.Count > 0)
      {
        for (int index = 0; index < this.ActiveTemporaryEffects.Count; ++index)
        {
          TemporaryEffect activeTemporaryEffect = this.ActiveTemporaryEffects[index];
          binaryWriter.Write(index);
          binaryWriter.Write((string) activeTemporaryEffect.Definition.Name);
          binaryWriter.Write(activeTemporaryEffect.RemainingTurns);
          binaryWriter.Write(activeTemporaryEffect.Definition.GetDuration(this.empire));
          for (int i = 0; i < activeTemporaryEffect.Targets.Length; ++i)
            binaryWriter.Write((string) activeTemporaryEffect.Targets[i].Name);
        }
      }
    }
    // MemoryStream.ToArray still works after disposing the writer has closed the stream.
    byte[] array = output.ToArray();
    output.Close();
    return array;
  }

  public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
  {
    base.SerializeAttributes(serializer, versionProvider);
  }

  /// <summary>
  /// The effect list is handled at every version. The improvement list is handled only from version
  /// 1, so an older save leaves it as the empty list it was initialized to.
  /// </summary>
  public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
  {
    base.SerializeElements(serializer, versionProvider);
    // Assigned back because, when loading, the serializer returns the list it read.
    this.temporaryEffects = serializer.SerializeElement<TemporaryEffect>("TemporaryEffects", this.temporaryEffects, "TemporaryEffect", SerializationOption.Dynamic);
    if (versionProvider.GetVersionNumber() < 1u)
      return;
    this.unlockedEmpireImprovements = serializer.SerializeElement<StaticString>("EmpireImprovements", this.unlockedEmpireImprovements, "EmpireImprovement");
  }

  /// <summary>
  /// Checks an order before it is processed. The definition name must exist in the database, and
  /// the target GUID must resolve to an entity that is a SimulationObjectWrapper. Each failure logs
  /// a warning and returns false.
  /// </summary>
  private bool StartTemporaryEffectPreprocessor(OrderStartTemporaryEffect order)
  {
    TemporaryEffectDefinition temporaryEffectDefinition;
    if (!this.temporaryEffectDefinitionsDatabase.TryGetValue(order.DefinitionName, out temporaryEffectDefinition))
    {
      Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve TemporaryEffectDefinition '{2}'", this.empire, order.GetType(), order.DefinitionName);
      return false;
    }
    IGameEntity gameEntity;
    if (!this.gameEntityRepositoryService.TryGetValue(order.TargetGUID, out gameEntity))
    {
      Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: Could not retrieve entity #{2}", this.empire, order.GetType(), order.TargetGUID);
      return false;
    }
    if (!(gameEntity is SimulationObjectWrapper))
    {
      Diagnostics.LogWarning(Order.LogFlags, "[{0}] {1} preprocessor failed: {2} is not a SimulationObjectWrapper.", this.empire, order.GetType(), gameEntity);
      return false;
    }
    return true;
  }

  /// <summary>
  /// Repeats the entity lookup and the type check, logging errors instead of warnings, and then
  /// starts the effect by name on that entity. The iterator finishes in one step without yielding a
  /// value.
  /// </summary>
  private IEnumerator StartTemporaryEffectProcessor(OrderStartTemporaryEffect order)
  {
    Game.AssertNotNull((object) order);
    order.Log();
    IGameEntity gameEntity;
    if (!this.gameEntityRepositoryService.TryGetValue(order.TargetGUID, out gameEntity))
    {
      Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: Could not retrieve entity #{2}", this.empire, order.GetType(), order.TargetGUID);
    }
    else
    {
      SimulationObjectWrapper context = gameEntity as SimulationObjectWrapper;
      if (context == null)
        Diagnostics.LogError(Order.LogFlags, "[{0}] {1} processor failed: {2} is not a SimulationObjectWrapper.", this.empire, order.GetType(), gameEntity);
      else
        this.StartTemporaryEffect(order.DefinitionName, context);
    }
    yield break;
  }

  /// <summary>
  /// Entry point by name. An empty name throws NullReferenceException and an unknown name throws
  /// KeyNotFoundException. The order path avoids the second throw because its preprocessor checks
  /// the name first.
  /// </summary>
  public void StartTemporaryEffect(StaticString definitionName, SimulationObjectWrapper context, params object[] parameters)
  {
    if (StaticString.IsNullOrEmpty(definitionName))
      throw new NullReferenceException("definitionName");
    TemporaryEffectDefinition definition;
    if (!this.temporaryEffectDefinitionsDatabase.TryGetValue(definitionName, out definition))
      throw new KeyNotFoundException((string) definitionName);
    this.StartTemporaryEffect(definition, context, parameters);
  }

  /// <summary>
  /// Builds the effect through the definition, so a definition subclass can return its own effect
  /// type. The empire's game speed multiplier is passed as the duration scale, and the extra
  /// parameters are passed on unchanged.
  /// </summary>
  public void StartTemporaryEffect(TemporaryEffectDefinition definition, SimulationObjectWrapper context, params object[] parameters)
  {
    if (definition == null)
      throw new NullReferenceException("definition");
    if (context == null)
      throw new ArgumentException("context");
    TemporaryEffect temporaryEffect = definition.CreateTemporaryEffect(context, this.empire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier), parameters);
    this.StartTemporaryEffect(temporaryEffect);
  }

  /// <summary>
  /// The effect is added to the list before its descriptors are applied and before listeners are
  /// told, so listeners already find it in ActiveTemporaryEffects. SetActive here refreshes each
  /// target.
  /// </summary>
  public void StartTemporaryEffect(TemporaryEffect temporaryEffect)
  {
    this.temporaryEffects.Add(temporaryEffect);
    temporaryEffect.SetActive(true, true);
    this.NotifyTemporaryEffectCollectionChange(temporaryEffect, CollectionChangeAction.Add);
  }

  /// <summary>
  /// Ends every effect whose definition name matches and whose Targets contain the given object,
  /// compared with ==. With silent set, these effects are removed without notifications.
  /// </summary>
  public void EndTemporaryEffectsAffectingTarget(StaticString effectName, SimulationObject target, bool silent = false)
  {
    for (int index = this.temporaryEffects.Count - 1; index >= 0; --index)
    {
      TemporaryEffect temporaryEffect = this.temporaryEffects[index];
      // The double negation means the inner block runs only when the names are equal.
      if (!(temporaryEffect.Definition.Name != effectName))
      {
        bool isTarget = false;
        for (int i = 0; i < temporaryEffect.Targets.Length; ++i)
        {
          if (temporaryEffect.Targets[i] == target)
          {
            isTarget = true;
            break;
          }
        }
        if (isTarget)
        {
          temporaryEffect.SetActive(false, true);
          this.temporaryEffects.Remove(temporaryEffect);
          if (!silent)
            this.NotifyTemporaryEffectCollectionChange(temporaryEffect, CollectionChangeAction.Remove);
        }
      }
    }
  }

  /// <summary>
  /// Removes the descriptors and refreshes each target, drops the effect from the list, and
  /// notifies unless silent is set.
  /// </summary>
  public void EndTemporaryEffect(TemporaryEffect effect, bool silent = false)
  {
    effect.SetActive(false, true);
    this.temporaryEffects.Remove(effect);
    if (silent)
      return;
    this.NotifyTemporaryEffectCollectionChange(effect, CollectionChangeAction.Remove);
  }

  /// <summary>
  /// Ends, with notification, every effect that is a TemporaryEffectRelation and leaves all other
  /// effects running.
  /// </summary>
  public void OnEmpireIntegrated()
  {
    for (int index = this.temporaryEffects.Count - 1; index >= 0; --index)
    {
      TemporaryEffectRelation temporaryEffect = this.temporaryEffects[index] as TemporaryEffectRelation;
      if (temporaryEffect != null)
        this.EndTemporaryEffect(temporaryEffect, false);
    }
  }

  /// <summary>
  /// Calls the database's GetValue directly, so what happens for a missing name depends on that
  /// method.
  /// </summary>
  public TemporaryEffectDefinition GetTemporaryEffectDefinition(StaticString definitionName)
  {
    TemporaryEffectDefinition effectDefinition = this.temporaryEffectDefinitionsDatabase.GetValue(definitionName);
    return effectDefinition;
  }

  /// <summary>
  /// Returns a new list of the effects that are non-null, not Hidden, and have the given object
  /// among their Targets.
  /// </summary>
  public List<TemporaryEffect> GetVisibleTemporaryEffectsOnSimulationObject(SimulationObject simulationObject)
  {
    List<TemporaryEffect> temporaryEffectList = new List<TemporaryEffect>();
    for (int index = 0; index < this.ActiveTemporaryEffects.Count; ++index)
    {
      TemporaryEffect activeTemporaryEffect = this.ActiveTemporaryEffects[index];
      if (activeTemporaryEffect != null && ((IEnumerable<SimulationObject>) activeTemporaryEffect.Targets).Contains<SimulationObject>(simulationObject) && !activeTemporaryEffect.Definition.Hidden)
        temporaryEffectList.Add(activeTemporaryEffect);
    }
    return temporaryEffectList;
  }

  /// <summary>
  /// Base initialization runs first. Then come the definition database and event service, then
  /// registration of the turn-end step, then the repository subscription.
  /// </summary>
  protected override IEnumerator OnInitialize()
  {
    yield return base.OnInitialize();
    this.temporaryEffectDefinitionsDatabase = Databases.GetDatabase<TemporaryEffectDefinition>(false);
    this.EventService = Services.GetServiceWeakRef<IEventService>();
    Game.Assert(this.EventService.Target != null && this.EventService.IsAlive);
    // Runs the turn countdown as the UpdateTemporaryActions step of the GameClientState_Turn_End
    // pass; the string array names another step of that pass, UpdateMinorRelationsSimulation.
    this.empire.RegisterPass("GameClientState_Turn_End", "UpdateTemporaryActions", new Cyrotor.Unity.Game.Agency.Action(this.GameClientState_Turn_End_UpdateTemporaryActions), new string[1]
    {
      "UpdateMinorRelationsSimulation"
    });
    this.gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
    Game.AssertNotNull((object) this.gameEntityRepositoryService);
    // Lets effects end when their context entity is removed; OnRelease removes this handler.
    this.gameEntityRepositoryService.GameEntityRepositoryChange += new EventHandler<GameEntityRepositoryChangeEventArgs>(this.GameEntityRepositoryService_GameEntityRepositoryChange);
  }

  /// <summary>
  /// The effect list is cleared and then set to null without deactivating any effect.
  /// </summary>
  protected override void OnRelease()
  {
    base.OnRelease();
    this.EventService = null;
    if (this.temporaryEffects != null)
    {
      this.temporaryEffects.Clear();
      this.temporaryEffects = null;
    }
    if (this.gameEntityRepositoryService == null)
      return;
    this.gameEntityRepositoryService.GameEntityRepositoryChange -= new EventHandler<GameEntityRepositoryChangeEventArgs>(this.GameEntityRepositoryService_GameEntityRepositoryChange);
    this.gameEntityRepositoryService = null;
  }

  /// <summary>
  /// After the base load, each saved effect rebinds its context and targets. Any effect that
  /// reports failure is removed from the list.
  /// </summary>
  protected override IEnumerator OnLoadGame(Cyrotor.Unity.Game.Game game)
  {
    yield return base.OnLoadGame(game);
    for (int index = this.temporaryEffects.Count - 1; index >= 0; --index)
    {
      if (!this.temporaryEffects[index].OnLoadGame((Game) game, this.empire))
        this.temporaryEffects.RemoveAt(index);
    }
  }

  /// <summary>
  /// Counts every effect down by one turn. An effect that reaches zero or less has its descriptors
  /// removed, is taken off the list, and triggers a notification. If any effect ended, the empire
  /// is refreshed once. For example, 1 remaining turn becomes 0 and the effect ends this turn, and
  /// an effect overridden to 0 becomes -1 and ends as well.
  /// </summary>
  private IEnumerator GameClientState_Turn_End_UpdateTemporaryActions(string context, string name)
  {
    bool anyEffectEnded = false;
    for (int index = this.temporaryEffects.Count - 1; index >= 0; --index)
    {
      TemporaryEffect temporaryEffect = this.temporaryEffects[index];
      --temporaryEffect.RemainingTurns;
      if (temporaryEffect.RemainingTurns <= 0)
      {
        // false skips the refresh of each target; only the empire refresh after the loop follows.
        temporaryEffect.SetActive(false, false);
        this.temporaryEffects.Remove(temporaryEffect);
        this.NotifyTemporaryEffectCollectionChange(temporaryEffect, CollectionChangeAction.Remove);
        anyEffectEnded = true;
      }
    }
    if (anyEffectEnded)
      this.empire.Refresh(false);
    yield break;
  }

  /// <summary>
  /// Silent definitions skip the event service notification but still raise
  /// OnTemporaryEffectCollectionChanged. Only Add and Remove produce events.
  /// </summary>
  private void NotifyTemporaryEffectCollectionChange(TemporaryEffect element, CollectionChangeAction action)
  {
    if (!element.Definition.Silent)
    {
      switch (action)
      {
        case CollectionChangeAction.Add:
          this.EventService.Target.Notify(new EventTemporaryEffectStarted(this.empire, element));
          break;
        case CollectionChangeAction.Remove:
          this.EventService.Target.Notify(new EventTemporaryEffectEnded(this.empire, element));
          break;
      }
    }
    if (this.OnTemporaryEffectCollectionChanged == null)
      return;
    this.OnTemporaryEffectCollectionChanged(this, new CollectionChangeEventArgs(action, element));
  }

  /// <summary>
  /// When an entity is removed, silently ends every effect whose Context is that entity, matched by
  /// GUID. Effects that only target the entity are not matched, and other repository actions are
  /// ignored.
  /// </summary>
  private void GameEntityRepositoryService_GameEntityRepositoryChange(object sender, GameEntityRepositoryChangeEventArgs e)
  {
    if (e.Action != GameEntityRepositoryChangeAction.Remove)
      return;
    for (int index = this.temporaryEffects.Count - 1; index >= 0; --index)
    {
      TemporaryEffect temporaryEffect = this.temporaryEffects[index];
      if (temporaryEffect != null)
      {
        IGameEntity context = temporaryEffect.Context as IGameEntity;
        if (context != null && context.GUID == (GameEntityGUID) e.GameEntityGuid)
          this.EndTemporaryEffect(temporaryEffect, true);
      }
    }
  }
}
