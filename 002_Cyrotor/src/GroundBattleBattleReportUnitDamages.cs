/*
 * Wraps the float damages one troop type dealt to each target troop type, so they serialize as an
 * element named Array.
 */
using System;
using Cyrotor.Serialization;

[Serializable]
public struct GroundBattleBattleReportUnitDamages : ISerializable
{
	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.Array = serializer.SerializeElement<float>("Array", this.Array);
	}

	public float[] Array;
}
