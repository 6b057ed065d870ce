/*
 * Animates the ship's formation offset alteration between zero and a given vector over a set
 * duration, after an optional delay, along a chosen easing curve. HandleEvent reads the positional
 * parameters, writes the starting value to the motion follower at once and activates the
 * animation. Each Update first uses up the delay, then advances the elapsed time. It maps the
 * elapsed ratio through the easing method, lerps and writes the result. It snaps to the target and
 * stops once the factor reaches 0.999. A new event restarts the animation from elapsed zero, even
 * if one is running.
 */
using Cyrotor;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Alteration_UpdateFormationOffset : Alteration
{
	/// <summary>
	/// Each curve maps 0 to 0 and 1 to 1 over the clamped ratio.
	/// </summary>
	public enum LerpFactorCalculationType
	{
		Linear,
		Square,
		Sinus
	}

	private delegate float LerpFactorCalculationDelegate(float durationRatio);

	/// <summary>
	/// Filled once by the static constructor and shared by every instance.
	/// </summary>
	private static Dictionary<Alteration_UpdateFormationOffset.LerpFactorCalculationType, Alteration_UpdateFormationOffset.LerpFactorCalculationDelegate> lerpCalculationMethods;

	private bool isActive;

	/// <summary>
	/// Reset to zero on each event; it is the base that the parameter offset is added to.
	/// </summary>
	private Vector3 initialOffsetAlteration;

	private float delay;

	private Vector3 offsetSource;

	private Vector3 offsetTarget;

	private Alteration_UpdateFormationOffset.LerpFactorCalculationType lerpCalculationType;

	private Alteration_UpdateFormationOffset.LerpFactorCalculationDelegate lerpCalculationMethod;

	private bool reversed;

	private float alterationDuration;

	/// <summary>
	/// Kept from the last event when parameter 1 is not a float, and 5 seconds before any event
	/// sets it.
	/// </summary>
	private float alterationDurationWanted = 5f;

	static Alteration_UpdateFormationOffset()
	{
		Alteration_UpdateFormationOffset.lerpCalculationMethods = new Dictionary<Alteration_UpdateFormationOffset.LerpFactorCalculationType, Alteration_UpdateFormationOffset.LerpFactorCalculationDelegate>();
		Alteration_UpdateFormationOffset.lerpCalculationMethods.Add(Alteration_UpdateFormationOffset.LerpFactorCalculationType.Linear, new Alteration_UpdateFormationOffset.LerpFactorCalculationDelegate(Alteration_UpdateFormationOffset.GetLerpFactor_Linear));
		Alteration_UpdateFormationOffset.lerpCalculationMethods.Add(Alteration_UpdateFormationOffset.LerpFactorCalculationType.Square, new Alteration_UpdateFormationOffset.LerpFactorCalculationDelegate(Alteration_UpdateFormationOffset.GetLerpFactor_Square));
		Alteration_UpdateFormationOffset.lerpCalculationMethods.Add(Alteration_UpdateFormationOffset.LerpFactorCalculationType.Sinus, new Alteration_UpdateFormationOffset.LerpFactorCalculationDelegate(Alteration_UpdateFormationOffset.GetLerpFactor_Sinus));
	}

	public GalaxyEncounterShip Ship
	{
		get;
		private set;
	}

	public static float GetLerpFactor_Linear(float durationRatio)
	{
		return durationRatio;
	}

	public static float GetLerpFactor_Square(float durationRatio)
	{
		// Starts slowly: a ratio of 0.5 gives 0.25.
		return durationRatio * durationRatio;
	}

	public static float GetLerpFactor_Sinus(float durationRatio)
	{
		// Starts fast and eases out: a ratio of 0.5 gives about 0.707.
		return Mathf.Sin(durationRatio * Mathf.PI / 2f);
	}

	public override IEnumerator Ignite(AlterationController alterationController)
	{
		yield return base.Ignite(alterationController);
		this.Ship = (Entity as GalaxyEncounterShip);
		Encounter.AssertNotNull(this.Ship);
	}

	public override Alteration.EventResponse HandleEvent(StaticString eventName, params object[] parameters)
	{
		// At least an offset and a duration slot are needed. Either way the event is returned as
		// Pass.
		if (eventName == AlterationController.Events.UpdateFormationOffset && parameters.Length >= 2)
		{
			this.initialOffsetAlteration = Vector3.zero;
			// b becomes the end offset: the parameter vector if one is given, otherwise zero,
			// which makes the animation a no-op.
			Vector3 b = this.initialOffsetAlteration;
			if (parameters[0] is Vector3)
			{
				Vector3 parameterOffset = (Vector3)parameters[0];
				b = this.initialOffsetAlteration + parameterOffset;
			}
			if (parameters[1] is float)
			{
				this.alterationDurationWanted = (float)parameters[1];
			}
			this.reversed = false;
			this.delay = 0f;
			// Defaults are restored on every event (not reversed, no delay, Square easing), so
			// optional values never carry over from an earlier call.
			this.lerpCalculationType = Alteration_UpdateFormationOffset.LerpFactorCalculationType.Square;
			// Optional parameters are positional. A wrong type at one slot keeps that default, but
			// later slots are still read.
			if (parameters.Length >= 3)
			{
				if (parameters[2] is bool)
				{
					this.reversed = (bool)parameters[2];
				}
				if (parameters.Length >= 4)
				{
					if (parameters[3] is float)
					{
						this.delay = (float)parameters[3];
					}
					if (parameters.Length >= 5 && parameters[4] is Alteration_UpdateFormationOffset.LerpFactorCalculationType)
					{
						this.lerpCalculationType = (Alteration_UpdateFormationOffset.LerpFactorCalculationType)parameters[4];
					}
				}
			}
			// Types missing from the table, such as an int cast to the enum, fall back to Linear.
			if (!Alteration_UpdateFormationOffset.lerpCalculationMethods.TryGetValue(this.lerpCalculationType, out this.lerpCalculationMethod))
			{
				this.lerpCalculationMethod = new Alteration_UpdateFormationOffset.LerpFactorCalculationDelegate(Alteration_UpdateFormationOffset.GetLerpFactor_Linear);
			}
			// Reversed runs from the given offset back to zero instead of from zero out to it.
			if (this.reversed)
			{
				this.offsetSource = b;
				this.offsetTarget = this.initialOffsetAlteration;
			}
			else
			{
				this.offsetSource = this.initialOffsetAlteration;
				this.offsetTarget = b;
			}
			// The start value is applied immediately, so the ship sits at the source during the
			// delay.
			this.Ship.MotionFollower.OffsetAlteration = this.offsetSource;
			this.isActive = true;
			this.alterationDuration = 0f;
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
		// The frame that ends the delay discards the overshoot. With a delay of 0.01 and a
		// deltaTime of 0.02, the delay is cleared and the full 0.02 is added to the elapsed time.
		if (this.delay > 0f)
		{
			this.delay -= deltaTime;
			if (this.delay > 0f)
			{
				return;
			}
			this.delay = 0f;
		}
		this.alterationDuration += deltaTime;
		// With a 5 s duration and 2.5 s elapsed, the ratio is 0.5, and Square gives a factor of
		// 0.25. A zero duration with positive elapsed time divides to infinity, which clamps to 1
		// and finishes at once.
		float durationRatio = Mathf.Clamp01(this.alterationDuration / this.alterationDurationWanted);
		float lerpRatio = this.lerpCalculationMethod(durationRatio);
		Vector3 offsetAlteration = Vector3.Lerp(this.offsetSource, this.offsetTarget, lerpRatio);
		this.Ship.MotionFollower.OffsetAlteration = offsetAlteration;
		// The threshold makes sure the exact target is written and the animation is switched off
		// rather than left at a float just short of 1.
		if (lerpRatio >= 0.999f)
		{
			this.Ship.MotionFollower.OffsetAlteration = this.offsetTarget;
			this.isActive = false;
		}
	}
}
