/*
 * Contract for a game entity that holds anomalies and is tied to a star system node. Anomalies is
 * a ReadOnlyCollection, so additions, removals and replacements go through the holder's methods
 * rather than through the collection. Lookup is by StaticString name, and the queries check for a
 * given quality or for any reduceable anomaly.
 */
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
public interface IAnomalyHolder : IGameEntity
{
	StarSystemNode StarSystemNode { get; }

	ReadOnlyCollection<Anomaly> Anomalies { get; }

	Anomaly GetAnomalyByName(StaticString anomalyName);

	void AddAnomaly(Anomaly anomaly);

	void RemoveAnomaly(Anomaly anomaly);

	/// <summary>
	/// Replacement takes the existing Anomaly and a new AnomalyDefinition, not a second Anomaly
	/// instance.
	/// </summary>
	void ReplaceAnomaly(Anomaly oldAnomaly, AnomalyDefinition newAnomalyDefinition);

	bool HasAnomaliesOfQuality(AnomalyDefinition.AnomalyQuality quality);

	bool HasAnyReduceableAnomaly();
}
