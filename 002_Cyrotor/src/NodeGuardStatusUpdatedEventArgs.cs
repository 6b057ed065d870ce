/*
 * Carries the node whose guard status changed and the empire guarding it, both fixed at
 * construction.
 */
using System;

public class NodeGuardStatusUpdatedEventArgs : EventArgs
{
	#region Constructor
	public NodeGuardStatusUpdatedEventArgs(GameNode gameNode, Empire guardingEmpire)
	{
		this.GameNode = gameNode;
		this.GuardingEmpire = guardingEmpire;
	}
	#endregion

	#region Properties
	public GameNode GameNode { get; private set; }
	public Empire GuardingEmpire { get; private set; }
	#endregion

}
