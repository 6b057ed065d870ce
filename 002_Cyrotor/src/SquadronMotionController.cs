/*
 * Holds a private detailed Bezier path field and an empty constructor.
 */
using Cyrotor.Math;
using UnityEngine;

public class SquadronMotionController
{
	private BezierPathDetailed ownedPath;

	public SquadronMotionController()
	{
	}
}
