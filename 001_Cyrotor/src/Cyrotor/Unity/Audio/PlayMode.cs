namespace Cyrotor.Unity.Audio
{
	public enum PlayMode : int
	{
		/// <summary>
		/// Queue is the zero value, but PlayMusic defaults to Insert (1).
		/// </summary>
		Queue = 0,
		Insert = 1,
		Force = 2,
		Discard = 3,
		// The names the game's music module gives to a forced play.
		Immediate = Force,
		Replace = Force,
	}
}
