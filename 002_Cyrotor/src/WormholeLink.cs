/*
 * A link between two nodes, given by positions or game nodes, that reports "WormholeLink" as its
 * mapping name and only records exploration for empires with wormhole technology.
 */
using Cyrotor;

public class WormholeLink : Link
{
    public static readonly StaticString WormholeLinkMappingName = (StaticString)"WormholeLink";

    public WormholeLink(GameEntityGUID guid, NodePosition extremityPosition1, NodePosition extremityPosition2)
      : base(guid, extremityPosition1, extremityPosition2)
    { }

    public WormholeLink(GameEntityGUID guid, GameNode extremityNode1, GameNode extremityNode2)
      : base(guid, extremityNode1, extremityNode2)
    { }

    protected WormholeLink()
    { }

    protected override StaticString MappingName
    {
        get
        {
            return WormholeLink.WormholeLinkMappingName;
        }
    }

    /// <summary>
    /// For an empire without wormhole technology the state change is dropped, so this link's
    /// exploration state stays unchanged for that empire.
    /// </summary>
    protected override void SetExplorationState(Empire empire, EntityExploration.State state)
    {
        if (!empire.HasWormholeTechnology)
            return;
        base.SetExplorationState(empire, state);
    }
}
