/*
 * Returns anomalies as an enumerable sequence.
 */
using System.Collections.Generic;
public interface IAnomaliesProvider
{
	IEnumerable<Anomaly> GetAnomalies();
}
