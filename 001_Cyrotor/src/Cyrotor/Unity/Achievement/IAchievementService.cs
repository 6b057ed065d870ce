/*
 * A service over named float statistics and named achievements. The three statistic setters take a
 * commit flag that defaults to false, and Commit is a separate call, so several changes can be
 * made and then committed once; achievements are set, cleared and read back as booleans.
 */
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Achievement
{
	public interface IAchievementService : IService
	{
		void AddToStatistic(StaticString statisticName, float value, bool commit = false);
		void Commit();
		bool GetAchievement(StaticString achievementName);
		float GetStatisticValue(StaticString statisticName);
		void IncrementStatistic(StaticString statisticName, bool commit = false);
		void Load();
		void ResetAllStatistics();
		void SetAchievement(StaticString achievementName);
		void ClearAchievement(StaticString achievementName);
		void SetStatisticValue(StaticString statisticName, float value, bool commit = false);
	}
}
