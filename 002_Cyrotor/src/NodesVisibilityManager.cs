/*
 * Provides a service that walks every node of the current galaxy and has each node refresh its own
 * visibility against the game. It registers under INodesVisibilityManagementService after the base
 * bindings and removes itself on unbind.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Framework;
using System.Collections.Generic;

public class NodesVisibilityManager : GameAncillary, INodesVisibilityManagementService 
{
    public NodesVisibilityManager()
	{
	}

    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        yield return base.BindServices(serviceContainer);
        serviceContainer.AddService<INodesVisibilityManagementService>(this);
    }

    public override void UnbindServices(IServiceContainer serviceContainer)
    {
        base.UnbindServices(serviceContainer);
        serviceContainer.RemoveService<INodesVisibilityManagementService>();
    }

    /// <summary>
    /// Implemented explicitly, so it can only be called through the service interface.
    /// </summary>
    void INodesVisibilityManagementService.RefreshGameNodesVisibility()
    {
        Game game = this.Game;
        GameNode[] gameNodes = game.Galaxy.GameNodes;
        for (int i = 0; i < gameNodes.Length; i++)
        {
            gameNodes[i].RefreshVisibility(game);
        }
    }
}
