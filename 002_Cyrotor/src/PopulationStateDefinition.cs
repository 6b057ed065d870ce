/*
 * Base for population states that, given an empire, a context entity and a population, may raise a
 * catch-up population event named by formatting EventName.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;

public abstract class PopulationStateDefinition : DatatableElement
{
    [XmlElement("EventName")]
    public string EventName { get; set; }

    public abstract void TryRaisePopulationEvent(Empire empire, IGameEntity context, Population population);

    /// <summary>
    /// A call with no arguments passes an empty array, not null, so EventName still goes through
    /// string.Format; a name with placeholders then throws and yields an empty string.
    /// </summary>
    protected string FormatEventName(params object[] args)
    {
        if (string.IsNullOrEmpty(EventName))
        {
            Diagnostics.LogError("EventName is null for element '{0}'.", Name);
            return string.Empty;
        }

        if (args == null)
        {
            return EventName;
        }

        try
        {
            return string.Format(EventName, args);
        }
        catch (Exception)
        {
            Game.LogError("Error while formating event name of '{0}'.", Name);
            return string.Empty;
        }
    }
}
