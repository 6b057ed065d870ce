/*
 * Holds one opponent's damage rows, one per source troop type, each a nested damages struct,
 * serialized together as the element named Array.
 */
using System;
using Cyrotor.Serialization;

[Serializable]
public struct GroundBattleBattleReportUnitToUnitDamages : ISerializable
{
	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		this.Array = serializer.SerializeElement<GroundBattleBattleReportUnitDamages>("Array", this.Array);
	}

	public GroundBattleBattleReportUnitDamages[] Array;
}
