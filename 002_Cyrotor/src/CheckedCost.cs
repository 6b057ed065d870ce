/*
 * Accumulates extra costs keyed by a location and a resource name, so that several checks against
 * the same pair add up. Combine then adds the accumulated amount to a base cost, and ToICostArray
 * turns the entries into construction costs.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Simulation;

public class CheckedCost
{
	public SimulationObject Location { get; private set; }
	public StaticString ResourceName { get; private set; }
	public float Value { get; set; }

	public CheckedCost(SimulationObject location, StaticString resourceName, float value)
	{
		this.Location = location;
		this.ResourceName = resourceName;
		this.Value = value;
	}

	/// <summary>
	/// A null list is ignored. A matching pair has its value increased, and any other pair gets a
	/// new entry. For example, adding 10 and then 5 money at one location leaves a single entry of
	/// 15.
	/// </summary>
	public static void Add(SimulationObject location, StaticString resourceName, float value, List<CheckedCost> checkedCosts)
	{
		if (checkedCosts == null)
		{
			return;
		}
		for (int i = 0; i < checkedCosts.Count; i++)
		{
			if (checkedCosts[i].Location == location && checkedCosts[i].ResourceName == resourceName)
			{
				checkedCosts[i].Value += value;
				return;
			}
		}
		checkedCosts.Add(new CheckedCost(location, resourceName, value));
	}

	/// <summary>
	/// Returns the base cost plus the first matching entry's value, or the base cost alone when
	/// nothing matches or the list is null. With an entry of 15, a base of 100 gives 115.
	/// </summary>
	public static float Combine(SimulationObject location, StaticString resourceName, float baseCost, List<CheckedCost> checkedCosts)
	{
		if (checkedCosts == null)
		{
			return baseCost;
		}
		for (int i = 0; i < checkedCosts.Count; i++)
		{
			if (checkedCosts[i].Location == location && checkedCosts[i].ResourceName == resourceName)
			{
				return baseCost + checkedCosts[i].Value;
			}
		}
		return baseCost;
	}

	/// <summary>
	/// Unlike Add and Combine, this needs a non-null list. Each entry becomes a ConstructionCost
	/// with the same resource name and value.
	/// </summary>
	public static ICost[] ToICostArray(List<CheckedCost> costs)
	{
		ICost[] array = new ICost[costs.Count];
		for (int i = 0; i < array.Length; i++)
		{
			CheckedCost checkedCost = costs[i];
			array[i] = new ConstructionCost(checkedCost.ResourceName, checkedCost.Value, true, false);
		}
		return array;
	}
}
