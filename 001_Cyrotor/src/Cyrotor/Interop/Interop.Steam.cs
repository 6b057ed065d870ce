/*
 * Lists the Steam leaderboard score upload modes: none, keep best, force update.
 */
namespace Cyrotor.Interop
{
	public enum ELeaderboardUploadScoreMethod
	{
		k_ELeaderboardUploadScoreMethodNone,
		k_ELeaderboardUploadScoreMethodKeepBest,
		k_ELeaderboardUploadScoreMethodForceUpdate
	}
}
