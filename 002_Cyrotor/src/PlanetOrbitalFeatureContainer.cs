using UnityEngine;

public class PlanetOrbitalFeatureContainer : GuiBehaviour
{
	public void Bind(AgeTransform host)
	{
		Rect globalPosition = base.AgeTransform.Parent.GetGlobalPosition();
		Rect globalPosition2 = host.Parent.GetGlobalPosition();
		// Moves this item's centre into the host parent's space by adding the offset between the
		// two parents' global positions.
		host.CenterX = globalPosition.x - globalPosition2.x + base.AgeTransform.CenterX;
		host.CenterY = globalPosition.y - globalPosition2.y + base.AgeTransform.CenterY;
	}
}
