/*
 * Wraps one row of per-troop-type integer counts so that the Cyrotor serializer can save it as an
 * element named Array.
 */
using System;
using Cyrotor.Serialization;

[Serializable]
public struct GroundBattleBattleReportUnitCounts : ISerializable
{
	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.Array = serializer.SerializeElement<int>("Array", this.Array);
	}

	public int[] Array;
}
