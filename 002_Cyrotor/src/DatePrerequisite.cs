/*
 * Gates a prerequisite on the local clock. The XML text '<StartDate>;<EndDate>' is split into two
 * bounds, and Check passes only while the current time is not before the start and not after the
 * end. An empty bound leaves that side open, and empty content always passes.
 */
using System;
using System.Globalization;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class DatePrerequisite : Prerequisite
{
    private static readonly CultureInfo cultureInfo = new CultureInfo("en-US");
    /// <summary>
    /// The tt token takes the en-US AM/PM designator, so hh is read on a twelve-hour clock.
    /// </summary>
    private static readonly string dateFormat = "MM/dd/yyyy hh:mm:ss tt";
    /// <summary>
    /// This format is tried second; with no year in the text the parsed date falls in the current
    /// year, so the window recurs every year.
    /// </summary>
    private static readonly string noYearDateFormat = "MM/dd hh:mm:ss tt";
    private string prerequisiteContent;

    public DatePrerequisite()
    {

    }

    public DatePrerequisite(string startDate, string endDate, bool inverted, params string[] flags)
        : base(inverted, flags)
    {
        PrerequisiteContent = string.Format("{0};{1}", startDate, endDate);
    }

    [XmlIgnore]
    public StaticString StartDate { get; private set; }

    [XmlIgnore]
    public StaticString EndDate { get; private set; }

    [XmlText]
    public override string PrerequisiteContent
    {
        get
        {
            return this.prerequisiteContent;
        }

        set
        { 
            // Both bounds are reset first, so rejected content leaves them null and Check then
            // treats both sides as open.
            this.prerequisiteContent = value;
            this.StartDate = null;
            this.EndDate = null;

            if (this.prerequisiteContent != null)
            {
                // Exactly one ';' is required; text with two separators splits into three parts
                // and is rejected whole.
                string[] splitted = this.prerequisiteContent.Split(';');
                if (splitted.Length != 2)
                {
                    Game.LogError("Invalid DatePrerequisite Content '{0}'. It should be '<StartDate>;<EndDate>'", value);
                }
                else
                {
                    this.StartDate = splitted[0];
                    this.EndDate = splitted[1];
                }
            }
        }
    }

    public override bool Check(PrerequisiteContext context)
    {
        if (string.IsNullOrEmpty(this.PrerequisiteContent))
        {
            return true;
        }

        // Local time, matching AssumeLocal on the parsed bounds.
        DateTime now = DateTime.Now;
        if (!string.IsNullOrEmpty(this.StartDate))
        {
            DateTime startDate;
            // If neither format parses, the error is only logged and startDate stays
            // DateTime.MinValue, so this bound passes.
            if (!DateTime.TryParseExact(this.StartDate, DatePrerequisite.dateFormat, DatePrerequisite.cultureInfo, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.AssumeLocal, out startDate)
                && !DateTime.TryParseExact(this.StartDate, DatePrerequisite.noYearDateFormat, DatePrerequisite.cultureInfo, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.AssumeLocal, out startDate))
            {
                Game.LogError("Error while evaluating date prerequisite : the string {0} is not a valid start date! Expected format is \"{1}\" or \"{2}\".", this.StartDate, DatePrerequisite.dateFormat, DatePrerequisite.noYearDateFormat);
            }


            // Strict comparison makes the start inclusive: a start equal to now passes.
            if (startDate > now)
            {
                return false;
            }
        }

        if (!string.IsNullOrEmpty(this.EndDate))
        {
            DateTime endDate;
            // A failed parse here leaves endDate at DateTime.MinValue, which is before now, so the
            // check fails.
            if (!DateTime.TryParseExact(this.EndDate, DatePrerequisite.dateFormat, DatePrerequisite.cultureInfo, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.AssumeLocal, out endDate)
                && !DateTime.TryParseExact(this.EndDate, DatePrerequisite.noYearDateFormat, DatePrerequisite.cultureInfo, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.AssumeLocal, out endDate))
            {
                Game.LogError("Error while evaluating date prerequisite : the string {0} is not a valid end date! Expected format is \"{1}\" or \"{2}\".", this.EndDate, DatePrerequisite.dateFormat, DatePrerequisite.noYearDateFormat);
            }
            if (endDate < now)
            {
                return false;
            }
        }

        return true;
    }

    public override string ToString()
    {
        return this.PrerequisiteContent;
    }
}
