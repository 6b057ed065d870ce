/*
 * Keeps a local table of achievement unlock flags and statistic values and registers itself as the
 * IAchievementService once the base services are bound. Load fills both tables from the definition
 * databases, using values that the subclass reads from the network. Every change is applied to the
 * local tables first and then, unless IsDisabled, pushed through the abstract network members.
 * Achievement changes commit at once, while statistic changes commit only when the caller asks.
 * Load must run before statistics can change, because the statistic methods ignore names the table
 * does not hold.
 */
namespace Cyrotor.Unity.Achievement
{
    using System.Collections;
    using System.Collections.Generic;
    using Cyrotor.Unity.Framework;

    /// <summary>
    /// The achievements and statistics that the datatables define, held here and kept in step with
    /// a network service (Steam) through the overrides. A disabled manager keeps its values and
    /// sends nothing.
    /// </summary>
    public abstract class NetworkAchievementManager : Manager, IAchievementService
    {
        /// <summary>
        /// Unlock flag per achievement name, filled by LoadAchievements; SetAchievement and
        /// ClearAchievement can also add names that no definition lists.
        /// </summary>
        private readonly Dictionary<StaticString, bool> achievements = new Dictionary<StaticString, bool>();

        /// <summary>
        /// Statistics by name, built only by LoadStatistics; a name missing here makes the
        /// statistic setters do nothing, with nothing sent.
        /// </summary>
        private readonly Dictionary<StaticString, AchievementStatistic> statistics = new Dictionary<StaticString, AchievementStatistic>();

        public bool IsDisabled { get; protected set; }

        public override IEnumerator BindServices()
        {
            yield return base.BindServices();

            Services.AddService<IAchievementService>(this);
        }

        public virtual void Load()
        {
            // Both loaders clear their table first, so calling Load again replaces every value
            // with what the network reports now.
            this.LoadAchievements();
            this.LoadStatistics();
        }

        public void AddToStatistic(StaticString statisticName, float value, bool commit = false)
        {
            AchievementStatistic statistic;
            if (this.statistics.TryGetValue(statisticName, out statistic))
            {
                statistic.AddToStat(value);
                this.SendStatistic(statistic, commit);
            }
        }

        public void ClearAchievement(StaticString achievementName)
        {
            // The local flag is cleared even while disabled, so GetAchievement reports false
            // afterwards either way.
            this.achievements[achievementName] = false;
            if (!this.IsDisabled)
            {
                this.ClearNetworkAchievement(achievementName);
                this.NetworkCommit();
            }
        }

        public void Commit()
        {
            if (!this.IsDisabled)
            {
                this.NetworkCommit();
            }
        }

        public bool GetAchievement(StaticString achievementName)
        {
            bool unlocked;
            // An unknown name reads as locked, the same as a known achievement that isn't
            // unlocked.
            return this.achievements.TryGetValue(achievementName, out unlocked) && unlocked;
        }

        public float GetStatisticValue(StaticString statisticName)
        {
            AchievementStatistic statistic;
            // -1 is returned for a name missing from the table, so it can't be told apart from a
            // loaded statistic whose value is -1.
            return this.statistics.TryGetValue(statisticName, out statistic) ? statistic.Value : -1f;
        }

        public void IncrementStatistic(StaticString statisticName, bool commit = false)
        {
            AchievementStatistic statistic;
            if (this.statistics.TryGetValue(statisticName, out statistic))
            {
                statistic.Increment();
                this.SendStatistic(statistic, commit);
            }
        }

        public void ResetAllStatistics()
        {
            foreach (AchievementStatistic statistic in this.statistics.Values)
            {
                // Every local value becomes 0 even while disabled; the network reset below is
                // requested without a NetworkCommit call here.
                statistic.SetValue(0f);
            }

            if (!this.IsDisabled)
            {
                this.ResetNetworkStatistics();
            }
        }

        public void SetAchievement(StaticString achievementName)
        {
            // Already unlocked: returning early avoids sending and committing the same unlock
            // again.
            if (this.GetAchievement(achievementName))
            {
                return;
            }

            this.achievements[achievementName] = true;
            if (!this.IsDisabled)
            {
                this.SetNetworkAchievement(achievementName);
                this.NetworkCommit();
            }
        }

        public void SetStatisticValue(StaticString statisticName, float value, bool commit = false)
        {
            AchievementStatistic statistic;
            if (this.statistics.TryGetValue(statisticName, out statistic))
            {
                statistic.SetValue(value);
                this.SendStatistic(statistic, commit);
            }
        }

        protected abstract void ClearNetworkAchievement(string achievementName);

        protected abstract bool GetNetworkAchievement(string achievementName);

        protected abstract float GetNetworkStatisticFloat(StaticString statisticName);

        protected abstract int GetNetworkStatisticInteger(StaticString statisticName);

        protected virtual void LoadAchievements()
        {
            this.achievements.Clear();
            // The network is read for every definition, whether or not the manager is disabled.
            foreach (AchievementDefinition definition in Databases.GetDatabase<AchievementDefinition>(true))
            {
                this.achievements[definition.Name] = this.GetNetworkAchievement(definition.Name);
            }
        }

        protected virtual void LoadStatistics()
        {
            this.statistics.Clear();
            foreach (AchievementStatisticDefinition definition in Databases.GetDatabase<AchievementStatisticDefinition>(true))
            {
                // The definition's type picks the network reader; an integer result is stored as a
                // float.
                float value = definition.StatisticType == AchievementStatistic.StatisticType.Float ? this.GetNetworkStatisticFloat(definition.Name) : this.GetNetworkStatisticInteger(definition.Name);
                this.statistics[definition.Name] = new AchievementStatistic(definition, value);
            }
        }

        protected abstract void NetworkCommit();

        protected abstract void ResetNetworkStatistics();

        protected abstract void SetNetworkAchievement(string achievementName);

        protected abstract bool SetNetworkStatisticFloat(StaticString statisticName, float value);

        protected abstract bool SetNetworkStatisticInteger(StaticString statisticName, int value);

        /// <summary>
        /// Shared by the three statistic setters. The stored value is sent as a float or an int
        /// according to the statistic's type, and NetworkCommit runs only when the caller asked for
        /// it. The bool results of the network setters are not used.
        /// </summary>
        private void SendStatistic(AchievementStatistic statistic, bool commit)
        {
            if (this.IsDisabled)
            {
                return;
            }

            if (statistic.Type == AchievementStatistic.StatisticType.Float)
            {
                this.SetNetworkStatisticFloat(statistic.Name, statistic.FloatValue);
            }
            else
            {
                this.SetNetworkStatisticInteger(statistic.Name, statistic.IntValue);
            }

            if (commit)
            {
                this.NetworkCommit();
            }
        }
    }
}
