namespace Cyrotor.Unity.Debug
{
	/// <summary>
	/// One queued debug drawing, drawn by the debug manager in its drawing pass.
	/// </summary>
	public interface IDebugDisplayer
	{
		void DrawDebug();
	}
}
