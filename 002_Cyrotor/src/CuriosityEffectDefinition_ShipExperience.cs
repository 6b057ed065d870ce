/*
 * Grants ship experience to an empire's fleets docked at the curiosity's node; if there are none,
 * it passes the curiosity to a chain of fallback effects. Apply returns an experience info when at
 * least one fleet matched. Otherwise it returns the first non-null result from the fallbacks, or
 * null. PostDeserialization logs an error when the XML gave no fallbacks.
 */
using System;
using System.Xml.Serialization;
using Cyrotor;

public class CuriosityEffectDefinition_ShipExperience : CuriosityEffectDefinition
{
	/// <summary>
	/// Each XML element name maps to one concrete fallback type, so the array can mix droplist,
	/// neighbour-reveal and curiosity-reveal effects in document order.
	/// </summary>
	[XmlElement(ElementName = "DroplistEffectFallback", Type = typeof(CuriosityEffectDefinition_Droplist))]
	[XmlElement(ElementName = "NeighboursRevealEffectFallback", Type = typeof(CuriosityEffectDefinition_RevealNeighbours))]
	[XmlElement(ElementName = "CuriositiesRevealEffectFallback", Type = typeof(CuriosityEffectDefinition_RevealCuriosities))]
	public CuriosityEffectDefinition[] Fallbacks { get; set; }

	[XmlAttribute("Value")]
	public float Value { get; set; }

	public CuriosityEffectDefinition_ShipExperience()
	{
	}

	public override CuriosityEffectInfo Apply(Empire empire, Curiosity curiosity, int applicationSeed, int effectIndex)
	{
		bool foundProcessableEffect = false;
		GameNode node = curiosity.GetNode();

		// Walks the docked fleets from last to first and does not stop at the first match, so
		// every matching fleet is served.
		for (int i = node.DockedEntities.Count - 1; i >= 0; --i)
		{
			Fleet fleet = node.DockedEntities[i];
			if (fleet.Empire == empire)
			{
				// Every fleet of this empire docked at the node gets the full Value, not a share
				// of it, its hero ship included, as the droppable gives it.
				fleet.AddExperienceToShips(this.Value, true);
				foundProcessableEffect = true;
			}
		}

		if (foundProcessableEffect)
		{
			return new CuriosityEffectInfo_ShipExperience(Value);
		}

		// Reached only when no fleet of the empire was docked. Fallbacks run in array order, and
		// the first non-null info ends the loop, so later fallbacks are not applied.
		for (int i = 0; i < Fallbacks.Length; ++i)
		{
			CuriosityEffectInfo curiosityEffectInfo = Fallbacks[i].Apply(empire, curiosity, applicationSeed, effectIndex);
			if (curiosityEffectInfo != null)
			{
				return curiosityEffectInfo;
			}
		}

		return null;
	}

	public override void PostDeserialization(StaticString curiosityName)
	{
		base.PostDeserialization(curiosityName);

		if (Fallbacks == null)
		{
			Data.LogError("Curiosity {0} has experience effects without fallbacks.", new object[]
			{
				curiosityName
			});
		}
	}
}
