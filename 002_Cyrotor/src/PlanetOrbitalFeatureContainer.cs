/*
 * Centres the host transform over this item, turning this item's centre into the host parent's
 * coordinates with the difference between the two parents' global positions.
 */
using UnityEngine;

public class PlanetOrbitalFeatureContainer : GuiBehaviour
{
	public void Bind(AgeTransform host)
	{
		Rect parentPosition = base.AgeTransform.Parent.GetGlobalPosition();
		Rect hostParentPosition = host.Parent.GetGlobalPosition();
		host.CenterX = parentPosition.x - hostParentPosition.x + base.AgeTransform.CenterX;
		host.CenterY = parentPosition.y - hostParentPosition.y + base.AgeTransform.CenterY;
	}
}
