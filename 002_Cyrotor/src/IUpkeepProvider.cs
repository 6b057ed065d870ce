/*
 * Exposes upkeep as text, as a total value, and as float values keyed by StaticString.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation;
using System.Collections.Generic;
public interface IUpkeepProvider
{
    string Upkeep { get; }

    float UpkeepTotalValue { get; }

    Dictionary<StaticString, float> UpkeepValues { get; }
}
