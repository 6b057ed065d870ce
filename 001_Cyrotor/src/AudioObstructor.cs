/*
 * Gives an object a sound obstruction amount from 0 to 1, which an emitter's occlusion ray adds
 * when it hits this object.
 */
using UnityEngine;

public class AudioObstructor : Cyrotor.Unity.Framework.Behaviour
{
	[SerializeField]
	[Range(0, 1)]
	public float SoundObstruction;
}
