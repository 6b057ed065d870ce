/*
 * Names twelve text anchor positions, three per row across four rows, plus upper-case aliases that
 * reuse existing members' values.
 */
using UnityEngine;

public enum AgeTextAnchor
{
	UpperLeft,
	UpperCenter,
	UpperRight,
	AscendMiddleLeft,
	AscendMiddleCenter,
	AscendMiddleRight,
	MiddleLeft,
	MiddleCenter,
	MiddleRight,
	LowerLeft,
	LowerCenter,
	LowerRight,
	MIDDLE_LEFT = MiddleLeft,
	CENTER_LEFT = MiddleLeft,
	MIDDLE_CENTER = MiddleCenter,
	CENTER_RIGHT = MiddleRight,
	TOP_CENTER = UpperCenter,
}
