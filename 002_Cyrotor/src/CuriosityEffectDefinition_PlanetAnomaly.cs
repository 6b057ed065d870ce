/*
 * Curiosity effect that adds one anomaly, chosen from the configured list by the application seed,
 * to the curiosity's controller, which must be an anomaly holder.
 */
using Cyrotor;
using Cyrotor.Unity.Xml;
using System;
using System.Xml.Serialization;


public class CuriosityEffectDefinition_PlanetAnomaly : CuriosityEffectDefinition
{
	/// <summary>
	/// Shared by all instances but reseeded on every Apply, so the chosen anomaly depends only on
	/// the seed and the list.
	/// </summary>
	private static Cyrotor.Utilities.Random random;

	private AnomalyDefinition[] anomalies;

	public CuriosityEffectDefinition_PlanetAnomaly()
	{
	}

	[XmlIgnore]
	public AnomalyDefinition[] Anomalies
	{
		// Resolved from the XML references on first read and cached in the field.
		get { return this.anomalies ?? XmlNamedReference.GetInstancesFromXmlReferences<AnomalyDefinition>(this.XmlSerializableAnomalies, ref this.anomalies); }
	}

	[XmlElement("Anomaly")]
	public XmlNamedReference[] XmlSerializableAnomalies { get; set; }

	public override CuriosityEffectInfo Apply(Empire empire, Curiosity curiosity, int applicationSeed, int effectIndex)
	{
		Game.AssertNotNull(empire);
		Game.AssertNotNull(curiosity);
		CuriosityEffectDefinition_PlanetAnomaly.random = new Cyrotor.Utilities.Random(applicationSeed);
		Anomaly anomaly = new Anomaly(this.Anomalies[CuriosityEffectDefinition_PlanetAnomaly.random.Next(0, this.Anomalies.Length)]);
		IAnomalyHolder anomalyHolder = curiosity.CuriosityController as IAnomalyHolder;
		Game.AssertNotNull(anomalyHolder);
		anomalyHolder.AddAnomaly(anomaly);
		return new CuriosityEffectInfo_PlanetAnomaly(anomaly.AnomalyName);
	}
}
