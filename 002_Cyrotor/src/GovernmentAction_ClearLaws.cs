/*
 * Cancels the first active law until ActiveLaws is empty; the loop ends only if CancelLaw removes
 * each law from that list.
 */
using System;
using System.Xml.Serialization;

public class GovernmentAction_ClearLaws : GovernmentAction
{
	public override void Execute(Senate senate, ActiveGovernment activeGovernment)
	{
		if (senate == null)
		{
			throw new NullReferenceException("senate");
		}
		while (senate.ActiveLaws.Count > 0)
		{
			senate.CancelLaw(senate.ActiveLaws[0], false, true, false);
		}
	}
}
