/*
 * Smooths the owner's position once Arrival has been seen. Each Update eases a private copy toward
 * the entity's current Position and writes it back, so sudden jumps play out over a short glide.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity;
using UnityEngine;

public class Alteration_PositionDamping : Alteration
{
	private Vector3 positionDampingVelocity;

	private Vector3 positionCurrent;

	private bool isActive;

	/// <summary>
	/// SmoothDamp smoothing time in seconds, roughly the time taken to close a jump.
	/// </summary>
	private float positionDampingDuration = 0.05f;

	public Alteration_PositionDamping()
	{
	}

	public override IEnumerator Ignite(AlterationController alterationController)
	{
		yield return base.Ignite(alterationController);
		this.isActive = false;
		yield break;
	}

	public override Alteration.EventResponse HandleEvent(StaticString eventName, params object[] parameters)
	{
		if (eventName == AlterationController.Events.Arrival)
		{
			// Starts from the position at arrival; the damping velocity is not reset here.
			this.positionCurrent = base.Entity.Position;
			this.isActive = true;
		}
		return Alteration.EventResponse.Pass;
	}

	public override void Update()
	{
		if (!this.isActive)
		{
			return;
		}
		base.Update();
		float deltaTime = Cyrotor.Unity.Time.SmoothDeltaTimeOrFixedFramerate * this.AlterationController.DeltaTimeScaleFactor;
		// The target is whatever Position holds when this runs, so damping only shows if other
		// code moves the entity between updates; otherwise it settles on itself.
		this.positionCurrent = Vector3.SmoothDamp(this.positionCurrent, base.Entity.Position, ref this.positionDampingVelocity, this.positionDampingDuration, float.PositiveInfinity, deltaTime);
		base.Entity.Position = this.positionCurrent;
	}
}
