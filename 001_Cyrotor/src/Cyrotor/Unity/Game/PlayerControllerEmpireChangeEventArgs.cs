/*
 * Event arguments that carry one Empire, set at construction and read-only afterward.
 */
using System;

namespace Cyrotor.Unity.Game
{
	public class PlayerControllerEmpireChangeEventArgs : EventArgs
	{
		public PlayerControllerEmpireChangeEventArgs(Empire empire)
		{
			this.Empire = empire;
		}

		public Empire Empire { get; private set; }
	}
}
