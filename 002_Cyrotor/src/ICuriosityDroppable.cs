/*
 * Droppable with reward allocation that also yields curiosity effect info for an empire at a star
 * system node.
 */
using Cyrotor.Unity.Framework;

public interface ICuriosityDroppable : IDroppableWithRewardAllocation
{
	CuriosityEffectInfo GetCuriosityEffectInfo(Empire empire, StarSystemNode starSystemNode);
}
