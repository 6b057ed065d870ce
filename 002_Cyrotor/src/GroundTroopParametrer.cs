/*
 * Base for troop widgets that remember the troop type given to Bind; subclasses override Bind and
 * call this one, as GroundTroopDescription does.
 */
using Cyrotor.Unity.Gui;

public class GroundTroopParametrer : GuiBehaviour
{
	public GroundBattleTroopType TroopType { get; private set; }

	public virtual void Bind(GroundBattleTroopType troopType)
	{
		this.TroopType = troopType;
	}
}
