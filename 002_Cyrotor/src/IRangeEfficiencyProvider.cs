/*
 * Returns range efficiency values as floats keyed by StaticString name.
 */
using System.Collections.Generic;
using Cyrotor;
public interface IRangeEfficiencyProvider
{
    Dictionary<StaticString, float> GetRangeEfficiencies();
}
