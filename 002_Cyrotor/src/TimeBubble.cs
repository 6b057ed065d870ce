/*
 * A timed entity placed on a game node by an empire, which adds its definition's simulation
 * descriptors to the node's star system node, the colonized systems at that position and the
 * docked fleets. The constructor fixes the node position and the remaining turns, but Empire and
 * GameNode are only set in Load, so Load must run before OnBubbleCreated. After that, node and
 * repository events add or remove descriptors as fleets dock or leave and as systems appear or
 * vanish at the position. Release unsubscribes, and it saves and restores the GUID, position,
 * vision flag, turns, definition reference and visibility.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class TimeBubble : SimulationObjectWrapper, IGameEntityWithVision, IVisibleEntity, IGalaxyEntityMappingOverride, IGameEntityWithGalaxyPosition, IVisionEntity, IFogOfWarProviderEntity, IGameEntity, IEmpireProvider
{
    /// <summary>
    /// The base name combines the definition name and node GUID. TurnRemaining rounds the scaled
    /// duration up; for example, duration 3 with a speed multiplier of 1.5 gives 4.5, which becomes
    /// 5.
    /// </summary>
    public TimeBubble(GameEntityGUID guid, TimeBubbleDefinition definition, Empire empire, GameNode node) : base(string.Format("{0}#{1}", definition.Name, node.GUID))
    {
        this.GUID = guid;
        this.Definition = definition;
        this.NodePosition = node.NodePosition;
        this.TurnRemaining = Mathf.CeilToInt(definition.Duration * empire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier));
        SetVisionActive(true, true);
        var gameService = Services.GetService<IGameService>();
        Game game = gameService.Game as Game;
        Visibility = new EntityVisibility(game.EmpiresCount);
        BuildSimulationObject();
    }

    protected TimeBubble()
    {
    }

    /// <summary>
    /// The serializer returns the value on both read and write, so each property is assigned back
    /// to restore it on load.
    /// </summary>
    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        GUID = serializer.SerializeAttribute("GUID", GUID);
        NodePosition = serializer.SerializeAttribute("NodePosition", NodePosition);
        VisionActive = serializer.SerializeAttribute("VisionActive", VisionActive);
        TurnRemaining = serializer.SerializeAttribute("TurnRemaining", TurnRemaining);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        // The definition is stored as a reference into the TimeBubbleDefinition database rather
        // than inline.
        DatabaseElementSerializer<TimeBubbleDefinition> element = new DatabaseElementSerializer<TimeBubbleDefinition>(Definition, Databases.GetDatabase<TimeBubbleDefinition>(false));
        Definition = (TimeBubbleDefinition)serializer.SerializeElement("ModuleReference", element);
        Visibility = serializer.SerializeElement("Visibility", Visibility);
    }

    public GalaxyPosition GalaxyPosition
    {
        get
        {
            return GameNode.GalaxyPosition;
        }
    }

    public bool VisionActive { get; set; }

    public bool VisionDirty { get; set; }

    public float VisionRange
    {
        get
        {
            return GetPropertyValue(SimulationProperties.TimeBubble.VisionRadius);
        }
    }

    public bool FogOfWarActive { get; set; }

    public bool FogOfWarDirty { get; set; }

    public float FogOfWarRadius
    {
        get
        {
            return GetPropertyValue(SimulationProperties.TimeBubble.FogOfWarRadius);
        }
    }

    public VisibilityController.FogOfWarDiff FogOfWarDiffData { get; private set; }

    public EntityVisibility Visibility { get; set; }

    public bool VisibilityDirty { get; set; }

    public float VisibilityRadius
    {
        get
        {
            return GameNode.VisibilityRadius;
        }
    }

    public void SetVisionActive(bool visionActive, bool fogOfWarProviderActive)
    {
        VisionActive = visionActive;
        FogOfWarActive = fogOfWarProviderActive;
    }

    public void SetVisionAndFogOfWarDirty()
    {
        VisionDirty = true;
        SetFogOfWarDirty();
    }

    public void SetFogOfWarDirty(VisibilityController.FogOfWarDiff fogOfWarDiff)
    {
        FogOfWarDiffData = fogOfWarDiff;
        FogOfWarDirty = true;
    }

    /// <summary>
    /// The previous diff's new radius and position become the old values, so successive calls chain
    /// from the last recorded state.
    /// </summary>
    public void SetFogOfWarDirty(float newRadius, GalaxyPosition newGalaxyPosition)
    {
        FogOfWarDiffData = new VisibilityController.FogOfWarDiff(FogOfWarDiffData.NewFogOfWarRadius, newRadius, FogOfWarDiffData.NewGalaxyPosition, newGalaxyPosition);
        FogOfWarDirty = true;
    }

    public void SetFogOfWarDirty()
    {
        SetFogOfWarDirty(FogOfWarRadius, GalaxyPosition);
    }

    public void OnServerSeeEntity(IVisibleEntity entity, bool canSendOrders)
    {
    }

    public GameEntityGUID GUID { get; private set; }

    public TimeBubbleDefinition Definition { get; set; }

    public Empire Empire { get; private set; }

    public GameNode GameNode { get; set; }

    public StarSystemNode StarSystemNode
    {
        get
        {
            return GameNode as StarSystemNode;
        }
    }

    public NodePosition NodePosition { get; private set; }

    public int TurnRemaining { get; set; }

    /// <summary>
    /// Builds the list in this order: the star system node (only when GameNode is a
    /// StarSystemNode), then the colonized systems at NodePosition, then the docked fleets. It
    /// reads GameNode, so Load must have run.
    /// </summary>
    public List<SimulationObject> GetTimeBubbleDescriptorTargets()
    {
        var colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        var values = colonizedStarSystemRepositoryService.GetValues(NodePosition);
        var list = new List<SimulationObject>();
        if (StarSystemNode != null)
        {
            list.Add(StarSystemNode.SimulationObject);
        }
        foreach (ColonizedStarSystem colonizedStarSystem in values)
        {
            Game.AssertNotNull(colonizedStarSystem.SimulationObject);
            list.Add(colonizedStarSystem);
        }
        foreach (Fleet fleet in GameNode.DockedEntities)
        {
            list.Add(fleet.SimulationObject);
        }
        return list;
    }

    /// <summary>
    /// GameNode is resolved here from NodePosition, since the constructor does not keep the node.
    /// </summary>
    public virtual void Load(Empire empire)
    {
        Visibility.Load(this);
        Empire = empire;
        empire.AddChild(this);
        empire.Refresh(false);
        IPositioningService positioningService = Services.GetService<IPositioningService>();
        Game.AssertNotNull(positioningService);
        GameNode = positioningService.GetGameNode(NodePosition);
        GameNode.OnDockedEntitiesCollectionChanged += Node_OnDockedEntitiesCollectionChanged;
        IColonizedStarSystemRepositoryService starSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        Game.AssertNotNull(starSystemRepositoryService);
        starSystemRepositoryService.OnColonizedStarSystemCollectionChanged += ColonizedStarSystemRepositoryService_OnColonizedStarSystemCollectionChanged;
        SetVisionAndFogOfWarDirty();
    }

    public virtual void OnBubbleCreated()
    {
        // Reveals the bubble to its own empire before the descriptors are applied.
        Visibility.SetLayer(Empire, EntityVisibility.Layer.Revealed, false);
        Definition.OnBubbleCreated(this);
        var timeBubbleDescriptorTargets = GetTimeBubbleDescriptorTargets();
        for (int i = 0; i < timeBubbleDescriptorTargets.Count; i++)
        {
            ApplySimulationEffects(timeBubbleDescriptorTargets[i], CollectionChangeAction.Add);
        }
        if (Empire == Gui.PlayerEmpire)
        {
            Gui.PlaySound(3311459218U);
        }
    }

    public virtual void OnBubbleDestroyed()
    {
        Definition.OnBubbleDestroyed(this);
        if (Empire == Gui.PlayerEmpire)
        {
            Gui.PlaySound(2825401778U);
        }
        var timeBubbleDescriptorTargets = GetTimeBubbleDescriptorTargets();
        for (int i = 0; i < timeBubbleDescriptorTargets.Count; i++)
        {
            ApplySimulationEffects(timeBubbleDescriptorTargets[i], CollectionChangeAction.Remove);
        }
    }

    /// <summary>
    /// NodePosition and Definition are kept, so overrides can still query the node's systems after
    /// calling this.
    /// </summary>
    public virtual void Release()
    {
        var colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
        if (colonizedStarSystemRepositoryService != null)
        {
            colonizedStarSystemRepositoryService.OnColonizedStarSystemCollectionChanged -= ColonizedStarSystemRepositoryService_OnColonizedStarSystemCollectionChanged;
        }
        if (GameNode != null)
        {
            GameNode.OnDockedEntitiesCollectionChanged -= Node_OnDockedEntitiesCollectionChanged;
            GameNode = null;
        }
        Empire = null;
    }

    bool IGalaxyEntityMappingOverride.TryResolve(out string mappingName)
    {
        mappingName = "ClassTimeBubble";
        return true;
    }

    /// <summary>
    /// Exposes the definition name minus its required "TimeBubble" prefix, so a name of
    /// "TimeBubbleFastForward" registers "FastForward".
    /// </summary>
    bool IGalaxyEntityMappingOverride.TryResolve(out Cyrotor.Unity.Framework.InterpreterContext context)
    {
        context = new Cyrotor.Unity.Framework.InterpreterContext();
        context.Register("GUID", GUID);
        string definitionName = (string)Definition.Name;
        string str = "TimeBubble";
        Data.Assert(definitionName.StartsWith(str));
        string value = definitionName.Substring(str.Length);
        context.Register("Name", value);
        return true;
    }

    /// <summary>
    /// Add skips descriptors whose name is already a tag on the target, so applying twice does not
    /// stack. Remove removes every descriptor. The target is refreshed for any action.
    /// </summary>
    protected void ApplySimulationEffects(SimulationObject targetSimulationObject, CollectionChangeAction action)
    {
        for (int i = 0; i < Definition.Descriptors.Length; i++)
        {
            SimulationDescriptor simulationDescriptor = Definition.Descriptors[i];
            if (action == CollectionChangeAction.Add && !targetSimulationObject.Tags.Contains(simulationDescriptor.Name))
            {
                targetSimulationObject.AddDescriptor(simulationDescriptor);
            }
            else if (action == CollectionChangeAction.Remove)
            {
                targetSimulationObject.RemoveDescriptor(simulationDescriptor);
            }
        }
        targetSimulationObject.Refresh();
    }

    /// <summary>
    /// Refresh and Reset actions are ignored, so only arrivals and departures change descriptors.
    /// </summary>
    protected void Node_OnDockedEntitiesCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        if (e.Action == CollectionChangeAction.Add || e.Action == CollectionChangeAction.Remove)
        {
            var simulationObject = e.Element as SimulationObjectWrapper;
            Game.AssertNotNull(simulationObject);
            ApplySimulationEffects(simulationObject, e.Action);
        }
    }

    protected virtual void ColonizedStarSystemRepositoryService_OnColonizedStarSystemCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        var colonizedStarSystem = e.Element as ColonizedStarSystem;
        if (colonizedStarSystem.Destroyed)
        {
            return;
        }
        if (colonizedStarSystem.NodePosition != NodePosition)
        {
            return;
        }
        ApplySimulationEffects(colonizedStarSystem, e.Action);
    }

    /// <summary>
    /// Adds the generic class descriptor and then the one named after the runtime type, so a
    /// FastForwardTimeBubble also picks up the descriptor named "FastForwardTimeBubble".
    /// </summary>
    private void BuildSimulationObject()
    {
        var database = Databases.GetDatabase<SimulationDescriptor>(false);
        SimulationDescriptor genericDescriptor = database.GetValue(TimeBubbleGenericSimulationClass);
        AddDescriptor(genericDescriptor, false);
        var name = GetType().ToString();
        SimulationDescriptor typeDescriptor = database.GetValue(name);
        AddDescriptor(typeDescriptor, false);
        Refresh(false);
    }

    public static readonly StaticString UpkeepMultiplierPropertyName = "EmpireMoneyUpkeepMultiplierPerTurn";

    private static readonly StaticString TimeBubbleGenericSimulationClass = "ClassTimeBubble";
}
