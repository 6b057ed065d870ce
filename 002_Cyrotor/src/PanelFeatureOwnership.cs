/*
 * Lists every ownership of an IOwnershipsProvider target, one line per entry built from
 * OwnerLinePrefab. The table is emptied and rebuilt on each bind, so the line count matches the
 * current ownerships. A null or non-matching target fails and hides the panel, with "null" written
 * in the message for a missing target.
 */
using UnityEngine;

public class PanelFeatureOwnership : GuiPanelFeature
{
	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		IOwnershipsProvider ownershipsProvider = target as IOwnershipsProvider;
		if (ownershipsProvider == null)
		{
			this.FailAndHide("{0} is expecting a IOwnershipsProvider. Got a {1} instead.", new object[]
			{
				base.GetType(), 
				(target != null) ? target.GetType().ToString() : "null"
			});
			return;
		}
		this.OwnerLineTable.DestroyAllChildren();
		foreach (IOwnershipProvider ownershipProvider in ownershipsProvider.Ownerships)
		{
			AgeTransform ageTransform = this.OwnerLineTable.InstantiateChild(this.OwnerLinePrefab, "Child");
			// Each line prefab must carry a PanelFeatureOwnershipLineItem, which formats its own
			// text.
			PanelFeatureOwnershipLineItem component = ageTransform.GetComponent<PanelFeatureOwnershipLineItem>();
			Gui.AssertNotNull(component);
			component.Bind(ownershipProvider);
		}
		base.AgeTransform.ArrangeChildren(true);
	}

	public GameObject OwnerLinePrefab;

	public AgeTransform OwnerLineTable;
}
