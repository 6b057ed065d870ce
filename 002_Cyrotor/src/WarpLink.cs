/*
 * A link between two nodes, given either by positions or by game nodes, which differs from its
 * base Link only by reporting "WarpLink" as its mapping name.
 */
using Cyrotor;

public class WarpLink : Link, IGalaxyEntityMappingOverride
{
    public static readonly StaticString WarpLinkMappingName = (StaticString)"WarpLink";

    public WarpLink(GameEntityGUID guid, NodePosition extremityPosition1, NodePosition extremityPosition2)
      : base(guid, extremityPosition1, extremityPosition2)
    { }

    public WarpLink(GameEntityGUID guid, GameNode extremityNode1, GameNode extremityNode2)
      : base(guid, extremityNode1, extremityNode2)
    { }

    protected WarpLink()
    { }

    protected override StaticString MappingName
    {
        get
        {
            return WarpLink.WarpLinkMappingName;
        }
    }
}
