/*
 * Carries no data; GalaxyEntityCulling raises one shared instance on every update.
 */
using System;

public class GalaxyEntityCullingUpdateEventArgs : EventArgs
{
	// Constructors
	public GalaxyEntityCullingUpdateEventArgs()
		{
			return;
		}
}
