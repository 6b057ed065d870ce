/*
 * Shows one system's name in a list, looked up by entity GUID, and forwards clicks to the client
 * with that system's game node.
 */
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Framework;
using UnityEngine;


public class LostRootsConnectivityNodeLine : GuiBehaviour 
{
	public AgePrimitiveLabel SystemName;
	
	GameObject Client { get; set; }	
	public GameNode GameNode { get; private set; }
	
	public LostRootsConnectivityNodeLine()
	{
	}
	
	public void Bind(GameObject client, GameEntityGUID systemID)
	{
        this.Client = client;

        var gameEntRepositorySvc = Services.GetService<IGameEntityRepositoryService>();
        IGameEntity gameEnt;

        // A GUID that is not in the repository, or an entity that is not a GameNode, hides the row
        // and leaves the name label unchanged.
        if(!gameEntRepositorySvc.TryGetValue(systemID, out gameEnt))
        {
            base.AgeTransform.Visible = false;
            return;
        }

        GameNode = gameEnt as GameNode;

        if (GameNode == null)
        {
            base.AgeTransform.Visible = false;
            return;
        }

        this.SystemName.Text = GameNode.LocalizedName;
	}
	
	public void Unbind()
	{
		this.GameNode = null;
		this.Client = null;
	}
	
	/// <summary>
	/// Sends nothing unless both client and node are set, so an unbound row ignores clicks.
	/// </summary>
	private void OnSelectSystemCb()
	{
		if (Client != null && GameNode != null)
		{
			Client.SendMessage("OnSelectSystemCb", GameNode);
		}
	}	
}
