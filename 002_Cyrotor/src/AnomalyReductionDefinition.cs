/*
 * Defines a constructible that swaps one named anomaly on a planet for another.
 * IsAvailableOnContext offers it only on colonized planets whose planet currently carries the
 * source anomaly. ReduceAnomaly then performs the swap on any IAnomalyHolder. Both anomalies are
 * XML references read from the BaseAnomaly and ResultAnomaly elements.
 */
using Cyrotor;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Xml;
using System;
using System.Xml.Serialization;

public class AnomalyReductionDefinition : ConstructibleElement
{
    [XmlElement(ElementName = "BaseAnomaly", Type = typeof(XmlNamedReference))]
    public XmlNamedReference SourceAnomalyReference { get; set; }

    [XmlElement(ElementName = "ResultAnomaly", Type = typeof(XmlNamedReference))]
    public XmlNamedReference ResultAnomalyReference { get; set; }

    public AnomalyReductionDefinition()
    {
        // Every instance starts in the anomaly-reduction category with the planet class, taken
        // from the shared static strings declared below.
        base.Category = AnomalyReductionDefinition.ReadOnlyCategory;
        this.DefaultClass = AnomalyReductionDefinition.ReadOnlyDefaultClass;
    }

    public override Tags IgnoreContextTags
    {
        get
        {
            // Returns the same shared static Tags instance on every call, holding ClassPlanet and
            // ClassColonizedPlanet.
            return AnomalyReductionDefinition.ReadOnlyIgnoreContextTags;
        }
    }


    public void ReduceAnomaly(IAnomalyHolder anomalyHolder)
    {
        Anomaly anomalyByName = anomalyHolder.GetAnomalyByName(this.SourceAnomalyReference);
        // A holder without the source anomaly is left untouched: nothing is resolved, logged or
        // replaced.
        if (anomalyByName == null)
        {
            return;
        }
        AnomalyDefinition anomalyDefinition = null;
        XmlNamedReference.GetInstanceFromXmlReference<AnomalyDefinition>(this.ResultAnomalyReference, ref anomalyDefinition);
        // When the result reference does not resolve, an error is logged and execution still
        // continues to the replace call with a null definition.
        if (anomalyDefinition == null)
        {
            Game.LogError("Could not retrieve AnomalyDefinition '{0}'", this.ResultAnomalyReference, null, null);
        }
        anomalyHolder.ReplaceAnomaly(anomalyByName, anomalyDefinition);
    }

    public override bool IsAvailableOnContext(Empire empire, IGameEntity context)
    {
        ColonizedPlanet colonizedPlanet = context as ColonizedPlanet;
        // Any context that is not a ColonizedPlanet, including null, yields false; the anomaly is
        // looked up on the colonized planet's underlying Planet.
        return !(colonizedPlanet == null) && colonizedPlanet.Planet.GetAnomalyByName(this.SourceAnomalyReference) != null;
    }

    public static readonly string ReadOnlyCategory = "CategoryAnomalyReduction";

    public static readonly string ReadOnlyDefaultClass = "ClassPlanet";

    public static readonly Tags ReadOnlyIgnoreContextTags = new Tags(new object[]
    {
        "ClassPlanet",
        "ClassColonizedPlanet"
    });
}
