using UnityEngine;

/// <summary>
/// Values are implicit; the prefix names the side of the target and the suffix the alignment along
/// that side.
/// </summary>
public enum AgeTooltipAnchorMode
{
	FREE,
	TOP_FREE,
	TOP_LEFT,
	TOP_CENTER,
	TOP_RIGHT,
	LEFT_FREE,
	LEFT_TOP,
	LEFT_CENTER,
	LEFT_BOTTOM,
	RIGHT_FREE,
	RIGHT_TOP,
	RIGHT_CENTER,
	RIGHT_BOTTOM,
	BOTTOM_FREE,
	BOTTOM_LEFT,
	BOTTOM_CENTER,
	BOTTOM_RIGHT
}
