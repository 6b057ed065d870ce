/*
 * Keeps property records, found by name, and updates recording at a given time; a flag reports
 * whether it updates autonomously.
 */
using System.Collections.Generic;

public interface IEncounterStatisticsRecorder
{
	bool AutonomouslyUpdated { get; }
	List<EncounterPropertyRecords> PropertyRecords { get; }
	EncounterPropertyRecords GetPropertyRecords(Cyrotor.StaticString propertyName);
	void UpdateRecording(double time);
}
