/*
 * A Link joins two galaxy nodes and tracks, for each empire, how far it has been explored, based
 * on the exploration and visibility of its two extremity nodes. It keeps node indices for saving,
 * and Load resolves them into GameNode instances through the galaxy and subscribes to the nodes'
 * exploration and visibility events. A change on either extremity calls RefreshExplorationState
 * for that empire. When the link becomes Revealed, it reveals the area between its endpoints and,
 * with link vision, raises both nodes to at least Localized. Release drops these subscriptions.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using System;
using UnityEngine;

[SerializationVersion(1u)]
public abstract class Link : ISerializable, IGameEntity, IGalaxyEntityMappingOverride, IExplorableEntity
{
    /// <summary>
    /// Only the node index is stored here; it is what gets serialized, and Load turns it into
    /// ExtremityNode1.
    /// </summary>
    private NodePosition extremityPosition1;

    private NodePosition extremityPosition2;

    protected abstract StaticString MappingName { get; }

    /// <summary>
    /// ExtremityNode1 and ExtremityNode2 stay null until Load resolves the positions, so
    /// RevealCompletely and RefreshExplorationState depend on Load having run. A zero GUID fails
    /// the assertion.
    /// </summary>
    protected Link(GameEntityGUID guid, NodePosition extremityPosition1, NodePosition extremityPosition2)
    {
        Game.Assert(guid != GameEntityGUID.Zero);
        this.GUID = guid;
        this.extremityPosition1 = extremityPosition1;
        this.extremityPosition2 = extremityPosition2;
    }

    /// <summary>
    /// Positions are copied from the nodes so a later save writes matching indices; event
    /// subscriptions still happen only in Load.
    /// </summary>
    protected Link(GameEntityGUID guid, GameNode extremityNode1, GameNode extremityNode2)
    {
        Game.Assert(guid != GameEntityGUID.Zero);
        Game.AssertNotNull(extremityNode1);
        Game.AssertNotNull(extremityNode2);
        this.GUID = guid;
        this.extremityPosition1 = extremityNode1.NodePosition;
        this.extremityPosition2 = extremityNode2.NodePosition;
        this.ExtremityNode1 = extremityNode1;
        this.ExtremityNode2 = extremityNode2;
    }

    /// <summary>
    /// Leaves every field at its default, to be filled by SerializeAttributes, SerializeElements
    /// and then Load.
    /// </summary>
    protected Link()
    {
    }

    public event EventHandler<EntityExplorationStateChangedEventArgs> ExplorationStateChanged;

    public GameEntityGUID GUID { get; private set; }

    /// <summary>
    /// One method serves both saving and loading: each attribute call returns the value to keep, so
    /// the GUID and both positions are reassigned from what the serializer hands back.
    /// </summary>
    public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
        short nodeIndex = this.extremityPosition1.NodeIndex;
        nodeIndex = serializer.SerializeAttribute<short>("ExtremityIndex1", nodeIndex);
        this.extremityPosition1 = new NodePosition(nodeIndex);
        short nodeIndex2 = this.extremityPosition2.NodeIndex;
        nodeIndex2 = serializer.SerializeAttribute<short>("ExtremityIndex2", nodeIndex2);
        this.extremityPosition2 = new NodePosition(nodeIndex2);
    }

    public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        this.Exploration = serializer.SerializeElement<EntityExploration>("Exploration", this.Exploration);
        // Data stored under "Revealed" is stepped over rather than read.
        serializer.Skip("Revealed");
    }

    public GameNode ExtremityNode1 { get; private set; }

    public GameNode ExtremityNode2 { get; private set; }

    public EntityExploration Exploration { get; set; }

    /// <summary>
    /// Every empire starts at Revealed, with one slot per galaxy.EmpireCount; Exploration must
    /// exist, from here or from SerializeElements, before Load uses it.
    /// </summary>
    public virtual void Initialize(Galaxy galaxy)
    {
        if (galaxy == null)
        {
            throw new ArgumentNullException("galaxy");
        }
        this.Exploration = new EntityExploration(galaxy.EmpireCount, EntityExploration.State.Revealed);
    }

    /// <summary>
    /// After this, every exploration or visibility change on either node reaches the handlers,
    /// which drop events whose entity is neither extremity.
    /// </summary>
    public virtual void Load(Galaxy galaxy)
    {
        this.Exploration.Load(this);
        this.Exploration.OnStateChanged += new EventHandler<EntityExplorationStateChangedEventArgs>(this.Exploration_OnStateChanged);
        this.ExtremityNode1 = galaxy.GetGameNode(this.extremityPosition1);
        this.ExtremityNode2 = galaxy.GetGameNode(this.extremityPosition2);
        this.ExtremityNode1.Exploration.OnStateChanged += new EventHandler<EntityExplorationStateChangedEventArgs>(this.ExtremityExploration_OnStateChanged);
        this.ExtremityNode2.Exploration.OnStateChanged += new EventHandler<EntityExplorationStateChangedEventArgs>(this.ExtremityExploration_OnStateChanged);
        this.ExtremityNode1.Visibility.OnLayerChanged += this.ExtremityVisibility_OnLayerChanged;
        this.ExtremityNode2.Visibility.OnLayerChanged += this.ExtremityVisibility_OnLayerChanged;
    }

    /// <summary>
    /// The null checks let Release run on a link that was never loaded, but Exploration is used
    /// without a check, so it must be set.
    /// </summary>
    public virtual void Release()
    {
        if (this.ExtremityNode1 != null)
        {
            this.ExtremityNode1.Exploration.OnStateChanged -= new EventHandler<EntityExplorationStateChangedEventArgs>(this.ExtremityExploration_OnStateChanged);
            this.ExtremityNode1.Visibility.OnLayerChanged -= this.ExtremityVisibility_OnLayerChanged;
        }
        if (this.ExtremityNode2 != null)
        {
            this.ExtremityNode2.Exploration.OnStateChanged -= new EventHandler<EntityExplorationStateChangedEventArgs>(this.ExtremityExploration_OnStateChanged);
            this.ExtremityNode2.Visibility.OnLayerChanged -= this.ExtremityVisibility_OnLayerChanged;
        }
        this.ExtremityNode1 = null;
        this.ExtremityNode2 = null;
        this.Exploration.OnStateChanged -= new EventHandler<EntityExplorationStateChangedEventArgs>(this.Exploration_OnStateChanged);
        this.Exploration = null;
    }

    /// <summary>
    /// The reveal radius comes from the registry under GameNode.OmniscienceLinksVisionRadiusKey and
    /// spans the two nodes' galaxy positions.
    /// </summary>
    public void RevealCompletely(Empire empire)
    {
        IVisibilityService @service = Services.GetService<IVisibilityService>();
        @service.RevealBetween(this.ExtremityNode1.GalaxyPosition, this.ExtremityNode2.GalaxyPosition, Cyrotor.Unity.Runtime.Runtime.Registry.GetValue<float>(GameNode.OmniscienceLinksVisionRadiusKey), empire);
    }

    public override string ToString()
    {
        return "Link between " + this.ExtremityNode1 + " and " + this.ExtremityNode2;
    }

    /// <summary>
    /// Always succeeds, supplying the subclass's MappingName.
    /// </summary>
    bool IGalaxyEntityMappingOverride.TryResolve(out string mappingName)
    {
        mappingName = this.MappingName;
        return true;
    }

    /// <summary>
    /// Reports success with a null context.
    /// </summary>
    bool IGalaxyEntityMappingOverride.TryResolve(out InterpreterContext context)
    {
        context = null;
        return true;
    }

    /// <summary>
    /// Checks run in order and the first match wins: Revealed or higher stays as is; an invisible
    /// extremity stops everything; two Revealed nodes reveal the link; with link vision one
    /// Revealed node suffices; otherwise a node seen at Partial or higher gives PartiallyRevealed.
    /// Example: neither node invisible, node1 Revealed, node2 below Revealed but visible at
    /// Partial; with link vision the link becomes Revealed, without it PartiallyRevealed.
    /// </summary>
    public void RefreshExplorationState(Empire empire)
    {
        if (this.Exploration[empire] >= EntityExploration.State.Revealed)
        {
            return;
        }
        if (this.ExtremityNode1.Visibility.IsInvisible(empire) || this.ExtremityNode2.Visibility.IsInvisible(empire))
        {
            return;
        }
        if (this.ExtremityNode1.Exploration[empire] >= EntityExploration.State.Revealed && this.ExtremityNode2.Exploration[empire] >= EntityExploration.State.Revealed)
        {
            this.SetExplorationState(empire, EntityExploration.State.Revealed);
            return;
        }
        if (empire.HasLinkVision && (this.ExtremityNode1.Exploration[empire] >= EntityExploration.State.Revealed || this.ExtremityNode2.Exploration[empire] >= EntityExploration.State.Revealed))
        {
            this.SetExplorationState(empire, EntityExploration.State.Revealed);
            return;
        }
        if (this.ExtremityNode1.Visibility[empire] >= EntityVisibility.Layer.Partial || this.ExtremityNode2.Visibility[empire] >= EntityVisibility.Layer.Partial)
        {
            this.SetExplorationState(empire, EntityExploration.State.PartiallyRevealed);
        }
    }

    /// <summary>
    /// Every state change made by RefreshExplorationState passes through here, so a subclass
    /// override sees all of them.
    /// </summary>
    protected virtual void SetExplorationState(Empire empire, EntityExploration.State state)
    {
        this.Exploration.SetState(empire, state);
    }

    private void ExtremityExploration_OnStateChanged(object sender, EntityExplorationStateChangedEventArgs e)
    {
        // Both node handlers ignore events for entities other than the two extremities.
        if (e.GameEntity != this.ExtremityNode1 && e.GameEntity != this.ExtremityNode2)
        {
            return;
        }
        this.RefreshExplorationState(e.Empire);
    }

    private void ExtremityVisibility_OnLayerChanged(object sender, EntityVisibilityLayerChangedEventArgs e)
    {
        if (e.GameEntity != this.ExtremityNode1 && e.GameEntity != this.ExtremityNode2)
        {
            return;
        }
        this.RefreshExplorationState(e.MajorEmpire);
    }

    /// <summary>
    /// Every change is relayed to ExplorationStateChanged first, while the reveal below runs only
    /// when the state crosses from below Revealed to Revealed or higher, so later updates at or
    /// above Revealed do not reveal again.
    /// </summary>
    private void Exploration_OnStateChanged(object sender, EntityExplorationStateChangedEventArgs e)
    {
        if (this.ExplorationStateChanged != null)
        {
            this.ExplorationStateChanged(this, e);
        }
        bool becameRevealed = e.PreviousState < EntityExploration.State.Revealed && e.State >= EntityExploration.State.Revealed;
        if (!becameRevealed)
        {
            return;
        }
        Empire empire = e.Empire;
        this.RevealCompletely(empire);
        // Each node is only raised to Localized, never lowered, and only when it is below it.
        if (empire.HasLinkVision)
        {
            if (this.ExtremityNode1.Exploration[empire] < EntityExploration.State.Localized)
            {
                this.ExtremityNode1.Exploration.SetState(empire, EntityExploration.State.Localized);
            }
            if (this.ExtremityNode2.Exploration[empire] < EntityExploration.State.Localized)
            {
                this.ExtremityNode2.Exploration.SetState(empire, EntityExploration.State.Localized);
            }
        }
    }
}
