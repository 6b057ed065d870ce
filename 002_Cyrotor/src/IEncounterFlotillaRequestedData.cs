/*
 * Per-flotilla encounter data: ship data, the flotilla definition and a validity flag.
 */
using System.Collections.Generic;

public interface IEncounterFlotillaRequestedData
{
	IEnumerable<IEncounterShipRequestedData> ShipsData { get; }
	EncounterFlotillaDefinition FlotillaDefinition { get; }
	bool IsFlotillaValid { get; }
}
