/*
 * Represents a wrecked mothership placed on a game node, holding the mothership, its node position
 * and two progress flags. Serialization writes the GUID as an attribute and the mothership,
 * position and flags as elements; the node itself is not written, so Load must run after
 * deserialization to resolve the node from the saved position, load the mothership and its
 * council, and register the mothership. Release disposes the mothership and clears the node.
 * Changing the in-progress flag raises StateChanged.
 */
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

public class WreckedMothership : ISerializable, IGameEntity
{
    private Mothership privateMothership;
    private GameNode privateGameNode = null;
    private NodePosition nodePosition;

    public event System.EventHandler StateChanged;

    public WreckedMothership(GameEntityGUID guid, Mothership mothership, GameNode node)
    {
        this.GUID = guid;
        this.Mothership = mothership;
        this.GameNode = node;
    }

    protected WreckedMothership()
    {
    }

    public void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        this.GUID = serializer.SerializeAttribute<GameEntityGUID>("GUID", this.GUID);
        // The GUID is read before this check, so a save that yields an invalid GUID stops loading
        // here with an exception.
        if (!GUID.IsValid)
        {
            throw new System.Exception("This save is incompatible with this version, due to WreckedMothership updates.");
        }
    }

    public void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        this.Mothership = serializer.SerializeElement<Mothership>("Mothership", this.Mothership);
        nodePosition = serializer.SerializeElement<NodePosition>("NodePosition", nodePosition);
        IsInProgress = serializer.SerializeElement<bool>("IsInProgress", IsInProgress);
        IsCompleted = serializer.SerializeElement<bool>("IsCompleted", IsCompleted);
    }

    public GameEntityGUID GUID { get; private set; }
    public Mothership Mothership
    {
        get { return privateMothership; }
        private set { privateMothership = value; }
    }
    public GameNode GameNode
    {
        get { return this.privateGameNode; }
        // Setting the node also caches its position, or NodePosition.Invalid for null, so after
        // Release the position reads as invalid.
        private set { privateGameNode = value; nodePosition = value != null ? value.NodePosition : global::NodePosition.Invalid; }
    }

    public NodePosition NodePosition
    {
        get { return nodePosition; }
    }

    public bool IsInProgress
    {
        get;
        private set;
    }

    public bool IsCompleted
    {
        get;
        private set;
    }

    public void Load()
    {
        IPositioningService positioningService = Services.GetService<IPositioningService>();
        Game.AssertNotNull(positioningService);
        // Writes the backing field directly rather than the property, so the position read from
        // the save is kept as it is.
        this.privateGameNode = positioningService.GetGameNode(nodePosition);
        Game.AssertNotNull(this.privateGameNode);

        IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
        Game.AssertNotNull(gameEntityRepositoryService);

        Mothership.Load();
        Mothership.LoadCouncil();

        gameEntityRepositoryService.Register(Mothership);
    }

    public void Release()
    {
        if (this.Mothership != null)
        {
            this.Mothership.Dispose();
            this.Mothership = null;
        }
        this.GameNode = null;
    }

    public void MarkAsInProgress()
    {
        IsInProgress = true;
        this.OnStateChanged();
    }

    public void MarkAsCompleted()
    {
        // Unlike the in-progress markers, this does not raise StateChanged.
        IsCompleted = true;
    }

    public void MarkAsNoLongerInProgress()
    {
        IsInProgress = false;
        this.OnStateChanged();
    }

    private void OnStateChanged()
    {
        if (StateChanged != null)
        {
            // Subscribers receive null as the event arguments.
            StateChanged(this, null);
        }
    }
}
