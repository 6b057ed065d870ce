using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Achievement;
using Cyrotor.Unity.Framework;

/// <summary>
/// Passes when an achievement statistic lies within MinimumValue..MaximumValue, both inclusive. The
/// content is the statistic's name.
/// </summary>
public class StatisticPrerequisite : Prerequisite
{
    private string prerequisiteContent;

    public StatisticPrerequisite()
    {
        // DefaultValue does not assign the property, so the constructors set the bounds an absent
        // XML attribute leaves; the defaults accept any value.
        this.MinimumValue = float.MinValue;
        this.MaximumValue = float.MaxValue;
    }

    public StatisticPrerequisite(string statisticName, bool inverted, params string[] flags)
        : base(inverted, flags)
    {
        this.PrerequisiteContent = statisticName;
        this.MinimumValue = float.MinValue;
        this.MaximumValue = float.MaxValue;
    }

    [XmlAttribute(AttributeName = "MinimumValue", Type = typeof(float)), DefaultValue(float.MinValue)]
    public float MinimumValue { get; private set; }

    [XmlAttribute(AttributeName = "MaximumValue", Type = typeof(float)), DefaultValue(float.MaxValue)]
    public float MaximumValue { get; private set; }

    [XmlText]
    public override string PrerequisiteContent
    {
        get
        {
            return this.prerequisiteContent;
        }

        set
        {
            this.prerequisiteContent = value;
        }
    }

    public override bool Check(PrerequisiteContext context)
    {
        // An empty statistic name places no restriction.
        if (string.IsNullOrEmpty(this.PrerequisiteContent))
        {
            return true;
        }

        IAchievementService achievementservice = Services.GetService<IAchievementService>();
        Game.AssertNotNull(achievementservice);

        float statisticValue = achievementservice.GetStatisticValue(this.PrerequisiteContent);
        if (statisticValue < this.MinimumValue)
        {
            return false;
        }
        if (statisticValue > this.MaximumValue)
        {
            return false;
        }

        return true;
    }

    public override string ToString()
    {
        return string.Format("{0}: Min:{1} Max:{2}", this.PrerequisiteContent, this.MinimumValue, this.MaximumValue);
    }
}
