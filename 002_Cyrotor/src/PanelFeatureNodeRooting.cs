/*
 * Shows the rooting progress of a node's roots, only to the empire that owns them; without roots,
 * or for any other empire, the panel hides. A description line tells whether rooting or unrooting
 * is under way. The rooting value is floored to a whole percent, e.g. 0.456 gives "45%". The
 * remaining turns come from the first docked fleet tagged FleetActionRooting.
 */
using UnityEngine;

public class PanelFeatureNodeRooting : GuiPanelFeature
{
	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		INodeRootsProvider nodeRootsProvider = target as INodeRootsProvider;
		if (nodeRootsProvider == null)
		{
			this.FailAndHide("Target is not INodeRootsProvider.", new object[0]);
			return;
		}
		if (nodeRootsProvider.Roots == null || nodeRootsProvider.Roots.Owner != Gui.PlayerEmpire)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		// Rooting takes precedence when both states hold; the unrooting flag is read from the
		// provider, not from the roots.
		if (nodeRootsProvider.Roots.IsBeingRooted)
		{
			this.Description.Visible = true;
			this.Description.Text = Gui.Localize("%StarSystemLabelRootingDescription");
		}
		else if (nodeRootsProvider.IsBeingUnrooted)
		{
			this.Description.Visible = true;
			this.Description.Text = Gui.Localize("%StarSystemLabelUnrootingDescription");
		}
		else
		{
			this.Description.Visible = false;
		}
		this.RootingValueLabel.Text = Mathf.Floor(nodeRootsProvider.Roots.RootingValue * 100f).ToString() + "%";
		this.RemainingTurnsLine.Visible = false;
		foreach (IGameEntity gameEntity in nodeRootsProvider.Roots.Node.GetDockedEntities())
		{
			Fleet fleet = gameEntity as Fleet;
			if (fleet != null && fleet.GetTags().Contains("FleetActionRooting"))
			{
				float rootingIncreasePerTurn = fleet.GetPropertyValue(SimulationProperties.Fleet.RootingIncreasePerTurn);
				// For example, a value of 0.4 with 0.25 per turn gives 0.6 / 0.25 = 2.4, rounded
				// up to 3. The line stays hidden when no such fleet is docked.
				float remainingTurns = (1f - nodeRootsProvider.Roots.RootingValue) / rootingIncreasePerTurn;
				remainingTurns = Mathf.CeilToInt(remainingTurns);
				this.RemainingTurnsLabel.Text = remainingTurns.ToString() + "[turn]";
				this.RemainingTurnsLine.Visible = true;
				break;
			}
		}
		base.AgeTransform.ArrangeChildren(false);
	}

	public AgePrimitiveLabel Description;

	public AgePrimitiveLabel RootingValueLabel;

	public AgeTransform RemainingTurnsLine;

	public AgePrimitiveLabel RemainingTurnsLabel;
}
