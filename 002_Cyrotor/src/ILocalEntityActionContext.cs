/*
 * Context whose one call, GetGameNode, returns a game node.
 */
using Cyrotor.Unity.Gui;

public interface ILocalEntityActionContext
{
	GameNode GetGameNode();
}
