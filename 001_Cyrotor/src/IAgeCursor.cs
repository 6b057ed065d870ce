/*
 * Holds a screen point that can be copied or mapped into screen-local space.
 */
using UnityEngine;

public interface IAgeCursor
{
	Vector2 ScreenPoint { get; set; }

	void Copy(IAgeCursor ageCursor);

	Vector2 AgeScreenLocalPosition(IAgeScreen ageScreen);
}
