using UnityEngine;

// -- AgeControlDragAreaRadial ---------------------
/// <summary>
/// AgeControlDragAreaRadial is an specialized version of the AgeControlDragArea which monitors the mouse interactions with a radial shape.
/// </summary>
[ExecuteInEditMode]
public class AgeControlDragAreaRadial : AgeControlDragArea 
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
		// There is no rectangle pre-test here. The cursor is passed to the sector unchanged, so
		// the sector's test works in this control's local space.
		if (ReferenceSector != null)
		{
			return ReferenceSector.Contains(localCursorPos);		
		}
		else
		{
			// With no sector bound, the hit test is the control's own rectangle.
			return AgeTransform.Position.Contains(localCursorPos);
		}
	}	
};
