/*
 * Exposes the Unity Animator components it handles as a list.
 */
using System.Collections.Generic;
using UnityEngine;
public interface IAnimatorsHandler
{
	List<Animator> Animators { get; }
}
