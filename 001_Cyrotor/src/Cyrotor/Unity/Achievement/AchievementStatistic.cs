/*
 * Holds one achievement statistic whose value is stored as an int or a float according to its
 * definition. Every mutator branches on Type and writes only the matching field, and Value reads
 * that field back as a float.
 */
namespace Cyrotor.Unity.Achievement
{
    public class AchievementStatistic
    {
        public enum StatisticType
        {
            Int,
            Float,
        }

        public StaticString Name;
        public StatisticType Type;
        public int IntValue;
        public float FloatValue;

        /// <summary>
        /// Type is set before SetValue because SetValue uses Type to decide which field to write.
        /// </summary>
        public AchievementStatistic(AchievementStatisticDefinition statisticDefinition, float value)
        {
            this.Type = statisticDefinition.StatisticType;
            this.Name = statisticDefinition.Name;
            this.SetValue(value);
        }

        public float Value
        {
            get
            {
                if (this.Type == StatisticType.Float)
                {
                    return this.FloatValue;
                }
                else if (this.Type == StatisticType.Int)
                {
                    return this.IntValue;
                }

                // Returned only when Type holds a value outside the two enum members.
                return -1;
            }
        }

        public void SetValue(float value)
        {
            if (this.Type == StatisticType.Float)
            {
                this.FloatValue = value;
            }
            else if (this.Type == StatisticType.Int)
            {
                // The cast truncates toward zero, so 2.7 becomes 2 and -2.7 becomes -2.
                this.IntValue = (int)value;
            }
        }

        public void AddToStat(float value)
        {
            if (this.Type == StatisticType.Float)
            {
                this.FloatValue += value;
            }
            else if (this.Type == StatisticType.Int)
            {
                // Each added amount is truncated before it is added, so adding 0.5 twice leaves
                // IntValue unchanged.
                this.IntValue += (int)value;
            }
        }

        public void Increment()
        {
            if (this.Type == StatisticType.Float)
            {
                this.FloatValue += 1;
            }
            else if (this.Type == StatisticType.Int)
            {
                this.IntValue += 1;
            }
        }
    }
}
