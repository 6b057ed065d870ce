namespace Cyrotor.Interop.Wwise
{
	/// <summary>
	/// Speakers is 0; headphones take an explicit value of 1.
	/// </summary>
	public enum AkPanningRule : int
	{
		AkPanningRule_Speakers = 0,
		AkPanningRule_Headphones = 1,
	}
}
