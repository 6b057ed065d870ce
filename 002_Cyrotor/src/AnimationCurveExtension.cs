/*
 * Adds a keyframe to the curve, logs and returns -1 when the key is rejected, and otherwise can
 * smooth the new key's tangents with zero weight.
 */
using UnityEngine;

public static class AnimationCurveExtension
{
	public static int AddKey(this AnimationCurve animationCurve, Keyframe keyframe, bool autoSmooth)
	{
		int result = animationCurve.AddKey(keyframe);
		if (result == -1)
		{
			View.LogError("Failed to add AnimationCurve key.");
			return result;
		}
		if (autoSmooth)
		{
			animationCurve.SmoothTangents(result, 0f);
		}
		return result;
	}
}
