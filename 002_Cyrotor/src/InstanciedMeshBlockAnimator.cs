/*
 * Base animator for a block: animators form a singly linked chain through NextAnimator, and the
 * virtual hooks here do nothing, for subclasses to override.
 */
using UnityEngine;
using Cyrotor;


public class InstanciedMeshBlockAnimator
{
	InstanciedMeshBlockAnimator nextAnimator;
	public InstanciedMeshBlockAnimator NextAnimator { get { return nextAnimator; } }
	
	public void SetNextAnimator(InstanciedMeshBlockAnimator animator)
	{
		nextAnimator = animator;
	}
	
	/// <summary>
	/// Returning 0 lets InstanciedMeshBlock.Animate end this animator at once for any unityTime of
	/// 0 or more.
	/// </summary>
	public virtual float Animate(InstanciedMeshBlock instanciedMeshBlock, float unityTime)
	{
		return 0.0f;
	}
	public virtual void OnAnimationStart(InstanciedMeshBlock instanciedMeshBlock, float unityTime)
	{
		
	}
	public virtual bool OnAnimationEnd(InstanciedMeshBlock instanciedMeshBlock)
	{
		return false;
	}
	public virtual void OnAnimatorInterrupted(InstanciedMeshBlock instanciedMeshBlock, float unityTime)
	{
		
	}
	public virtual void OnAnimatorForgotten(InstanciedMeshBlock instanciedMeshBlock)
	{
		
	}
}
