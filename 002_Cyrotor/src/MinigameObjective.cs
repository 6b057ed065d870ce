/*
 * Base for a minigame's objectives. Each objective is tied to one galaxy node through NodePosition
 * and stores in Winner the name of the team that secured it, empty while open. Load resolves the
 * GameNode and sets the owning minigame, and Release clears both. Subclasses decide how an
 * objective is won, through their Load overrides and ClientEndTurn.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

public abstract class MinigameObjective : ISerializable
{
    private Minigame minigame;

    public GameNode GameNode { get; private set; }

    public Minigame Minigame
    {
        get
        {
            return this.minigame;
        }
        private set
        {
            // Keeps MinigameGUID in step with the minigame, using GameEntityGUID.Zero when it is
            // cleared.
            this.minigame = value;
            if (value != null)
            {
                this.MinigameGUID = value.GUID;
            }
            else
            {
                this.MinigameGUID = GameEntityGUID.Zero;
            }
        }
    }

    public NodePosition NodePosition { get; private set; }

    public GameEntityGUID MinigameGUID { get; private set; }

    public MinigameDefinition Definition
    {
        get
        {
            // Throws a NullReferenceException before Load or after Release, while Minigame is
            // null.
            return this.Minigame.MinigameDefinition;
        }
    }
    public StaticString Winner { get; protected set; }

    public MinigameObjective(NodePosition nodePosition, MinigameDefinition.Team[] teams)
    {
        this.NodePosition = nodePosition;
        this.Winner = StaticString.Empty;
    }

    public MinigameObjective()
    {
    }

    public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        this.NodePosition = serializer.SerializeAttribute<NodePosition>("NodePosition", this.NodePosition);
        this.Winner = serializer.SerializeAttribute<StaticString>("Winner", this.Winner);
    }

    public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
    }

    public virtual void Load(Minigame minigame)
    {
        // The node is looked up once; later calls to Load keep the node already found.
        if (this.GameNode == null)
        {
            IPositioningService positioningService = Services.GetService<IPositioningService>();
            Game.AssertNotNull(positioningService);
            this.GameNode = positioningService.GetGameNode(this.NodePosition);
            Game.AssertNotNull(this.GameNode);
        }
        this.Minigame = minigame;
    }

    public virtual void Release()
    {
        this.minigame = null;
        this.GameNode = null;
    }

    public virtual void ClientEndTurn()
    {
    }

    public override string ToString()
    {
        // The trailing space lets subclasses append their own text.
        return this.GameNode.LocalizedName + " ";
    }
}
