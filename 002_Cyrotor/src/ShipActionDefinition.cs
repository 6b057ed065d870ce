/*
 * Restricts an entity action to Ship initiators; the base check is skipped for anything else.
 */
using System.Collections.Generic;

public abstract class ShipActionDefinition : EntityActionDefinition
{
	protected ShipActionDefinition()
	{
	}

	protected override bool CheckInitiator(IEntityActionInitiator initiator, List<FailureInfo> failureInfo = null)
	{
		return initiator is Ship && base.CheckInitiator(initiator, failureInfo);
	}
}
