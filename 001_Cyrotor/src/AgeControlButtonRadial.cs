/*
 * Narrows the button's hit test to a sector shape. A cursor counts only if the base test accepts
 * it. With a reference sector set, the sector's own test must also accept the cursor after it is
 * shifted by the sector's ancestor positions. Without a sector, the test falls back to this
 * control's rectangle.
 */
using UnityEngine;

// -- AgeControlButtonRadial ---------------------
/// <summary>
/// AgeControlButtonRadial is an specialized version of the AgeControlButton which monitors the mouse interactions with a radial shape.
/// </summary>
[ExecuteInEditMode]
public class AgeControlButtonRadial : AgeControlButton 
{		
	// ----------------------------------------------------------------
	// Members
	// ----------------------------------------------------------------
	[SerializeField]
	private AgePrimitiveSector referenceSector;	
	//
	// ----------------------------------------------------------------
	// Properties
	// ----------------------------------------------------------------
	public AgePrimitiveSector ReferenceSector
	{
		get { return referenceSector; }
		set
		{
			if (referenceSector != value)
			{
				referenceSector = value;
			}
		}
	}
	//
	// ----------------------------------------------------------------
	// Methodes
	// ----------------------------------------------------------------
	public override bool Contains(Vector2 localCursorPos)
	{
		if (base.Contains(localCursorPos))
		{
			if (ReferenceSector != null)
			{
				Vector2 offset = new Vector2();
				AgeTransform child = ReferenceSector.AgeTransform;
				// Example: with the sector as a direct child of this control, one step reaches
				// AgeTransform, so offset becomes this control's X and Y. Each deeper level adds
				// one more ancestor's position.
				while (child != null && child != AgeTransform)
				{
					child = child.Parent;
					if (child == null)
					{
						break;
					}
					offset += new Vector2(child.X, child.Y);
				}
				return ReferenceSector.Contains(localCursorPos - offset);		
			}
			else
			{
				return AgeTransform.Position.Contains(localCursorPos);
			}
		}
		return false;
	}
};
