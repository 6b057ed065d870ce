/*
 * Service that turns node positions into game nodes and 3D galaxy positions, checks that they are
 * valid, and gives a movement start position toward a goal.
 */
using Cyrotor.Unity.Framework;

public interface IPositioningService : IService
{
	GameNode GetGameNode(NodePosition position);

	GalaxyPosition Get3DPosition(NodePosition position);

	bool IsPositionValid(NodePosition position);

	GalaxyPosition GetMovementStartPosition(NodePosition start, NodePosition goal);
}
