namespace Cyrotor.Unity.Framework
{
	/// <summary>
	/// Something that keeps a score, as the score calculator does.
	/// </summary>
	public interface IScoreProvider
	{
	}
}
