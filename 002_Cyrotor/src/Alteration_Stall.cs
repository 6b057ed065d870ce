/*
 * Takes over a ship's motion once a destruction or deactivation event arrives, and carries it
 * through a falling, drifting, rolling drift to a final speed. Until that event, Update only
 * samples how far the ship moved each frame, so the fall starts from the speed the ship already
 * had. HandleEvent takes a snapshot of position and rotation. It reads the target speed and
 * damping times from ship properties and picks a drift direction from the ship's sideways place in
 * its formation. From then on, Update damps direction, speed and facing toward those targets and
 * writes position and rotation back to the ship each frame.
 */
using Cyrotor;
using System;
using System.Collections;
using UnityEngine;

public class Alteration_Stall : Alteration
{
	private Vector3 positionCurrent;

	private Vector3 directionCurrent;

	private Vector3 directionWanted;

	private Vector3 directionDampingVelocity;

	private float directionDampingDuration;

	private Vector3 facingDirectionCurrent;

	private Vector3 facingDirectionDampingVelocity;

	private float facingDampingDuration;

	private float speedCurrent;

	private float speedWanted;

	private float speedDampingVelocity;

	private float speedDampingDuration;

	private Quaternion rotationCurrent;

	/// <summary>
	/// False until HandleEvent starts the sequence; it decides whether Update only measures speed
	/// or drives the ship.
	/// </summary>
	private bool isActive;

	/// <summary>
	/// Set to the opposite sign of the formation place, so ships on either side of the formation
	/// roll in opposite directions.
	/// </summary>
	private float rollAngleSign = 1f;

	public GalaxyEncounterShip Ship
	{
		get;
		private set;
	}

	/// <summary>
	/// Ship must be set here before any event or Update, since both dereference it without checks.
	/// </summary>
	public override IEnumerator Ignite(AlterationController alterationController)
	{
		yield return base.Ignite(alterationController);
		this.Ship = (Entity as GalaxyEncounterShip);
		Encounter.AssertNotNull(this.Ship);
	}

	public override Alteration.EventResponse HandleEvent(StaticString eventName, params object[] parameters)
	{
		// Only Destruction or Deactivation start the sequence, and even then the event is returned
		// as Pass so other alterations still see it.
		if (!(eventName == AlterationController.Events.Destruction) && !(eventName == AlterationController.Events.Deactivation))
		{
			return Alteration.EventResponse.Pass;
		}
		// speedCurrent is left as measured by the inactive Update, so the speed damping starts
		// from the ship's real speed.
		this.isActive = true;
		this.positionCurrent = this.Ship.Position;
		this.rotationCurrent = this.Ship.Rotation;
		// The starting direction is the ship's nose, not its velocity.
		this.directionCurrent = this.rotationCurrent * Vector3.forward;
		this.facingDirectionCurrent = this.directionCurrent;
		this.speedWanted = this.Ship.EncounterShip.GetPropertyValue(SimulationProperties.EncounterShip.DestructionSequenceFinalSpeed);
		this.directionDampingDuration = this.Ship.EncounterShip.GetPropertyValue(SimulationProperties.EncounterShip.DestructionSequenceDriftDampingDuration);
		this.facingDampingDuration = this.Ship.EncounterShip.GetPropertyValue(SimulationProperties.EncounterShip.DestructionSequenceFacingDampingDuration);
		this.speedDampingDuration = this.Ship.EncounterShip.GetPropertyValue(SimulationProperties.EncounterShip.DestructionSequenceSpeedDampingDuration);
		Vector3 offset = this.Ship.MotionFollower.Offset;
		Vector3 formationBoundMin = this.Ship.GalaxyEncounterFlotilla.FormationBoundMin;
		Vector3 formationBoundMax = this.Ship.GalaxyEncounterFlotilla.FormationBoundMax;
		// formationPlace is the ship's horizontal place in its formation: -1 at the min bound, 0 at
		// the centre, 1 at the max bound. For example, bounds -10..10 with offset x 5 gives 0.5. A
		// zero-width formation leaves it at 0.
		float formationPlace = 0f;
		float formationWidth = formationBoundMax.x - formationBoundMin.x;
		if (formationWidth > 0f)
		{
			float halfWidth = formationWidth / 2f;
			float formationCenter = formationBoundMin.x + halfWidth;
			formationPlace = (offset.x - formationCenter) / halfWidth;
		}
		float horizontalDriftMin = this.Ship.EncounterShip.GetPropertyValue(SimulationProperties.EncounterShip.DestructionSequenceHorizontalDriftMin);
		float horizontalDriftMax = this.Ship.EncounterShip.GetPropertyValue(SimulationProperties.EncounterShip.DestructionSequenceHorizontalDriftMax);
		float verticalDriftMin = this.Ship.EncounterShip.GetPropertyValue(SimulationProperties.EncounterShip.DestructionSequenceVerticalDriftMin);
		float verticalDriftMax = this.Ship.EncounterShip.GetPropertyValue(SimulationProperties.EncounterShip.DestructionSequenceVerticalDriftMax);
		// Sideways drift grows with distance from the centre. With min 1 and max 3, a place of 0.5
		// gives 2 and -1 gives -3. Mathf.Sign(0) is 1, so a centred ship drifts by +min.
		float horizontalDrift = (horizontalDriftMax - horizontalDriftMin) * formationPlace + horizontalDriftMin * Mathf.Sign(formationPlace);
		// Vertical drift peaks at the centre and falls to min at either edge. With min 1 and max
		// 3, place 0 gives 3 and place 0.5 gives 2.
		float verticalDrift = (verticalDriftMax - verticalDriftMin) * (1f - Mathf.Abs(formationPlace)) + verticalDriftMin;
		// The drift is built in ship space (x sideways, negative y downward) and rotated into
		// world space.
		Vector3 drift = this.rotationCurrent * new Vector3(horizontalDrift, -verticalDrift, 0f);
		// The target is normalized, so speedCurrent alone sets how fast the ship moves.
		this.directionWanted = Vector3.Normalize(this.directionCurrent + drift);
		// Because Mathf.Sign(0) is 1, a centred ship gets -1.
		this.rollAngleSign = -Mathf.Sign(formationPlace);
		return Alteration.EventResponse.Pass;
	}

	public override void Update()
	{
		// The controller's scale factor is applied, so a factor of 0 freezes both modes.
		float deltaTime = Cyrotor.Unity.Time.SmoothDeltaTimeOrFixedFramerate * this.AlterationController.DeltaTimeScaleFactor;
		if (!this.isActive)
		{
			// The zero check avoids dividing by zero. Moving 0.5 units in 0.02 s samples a speed
			// of 25.
			if (deltaTime > 0f)
			{
				float distance = Vector3.Distance(this.positionCurrent, this.Ship.Position);
				this.speedCurrent = distance / deltaTime;
			}
			// The position is refreshed even on zero-time frames, so the next sample measures one
			// frame of movement only.
			this.positionCurrent = this.Ship.Position;
			return;
		}
		base.Update();
		Vector3 previousPosition = this.positionCurrent;
		this.directionCurrent = Vector3.SmoothDamp(this.directionCurrent, this.directionWanted, ref this.directionDampingVelocity, this.directionDampingDuration, float.MaxValue, deltaTime);
		this.speedCurrent = Mathf.SmoothDamp(this.speedCurrent, this.speedWanted, ref this.speedDampingVelocity, this.speedDampingDuration, float.MaxValue, deltaTime);
		this.positionCurrent += this.directionCurrent * this.speedCurrent * deltaTime;
		// Facing damps toward the travel direction on its own time, so the nose turns after the
		// path bends.
		this.facingDirectionCurrent = Vector3.SmoothDamp(this.facingDirectionCurrent, this.directionCurrent, ref this.facingDirectionDampingVelocity, this.facingDampingDuration, float.MaxValue, deltaTime);
		// Up comes from the previous rotation, which keeps the accumulated roll from being lost
		// each frame.
		this.rotationCurrent = Quaternion.LookRotation(this.facingDirectionCurrent, this.rotationCurrent * Vector3.up);
		Vector3 displacement = this.positionCurrent - previousPosition;
		float rollSpeedMin = this.Ship.EncounterShip.GetPropertyValue(SimulationProperties.EncounterShip.DestructionSequenceRollSpeedMin);
		float rollSpeedMax = this.Ship.EncounterShip.GetPropertyValue(SimulationProperties.EncounterShip.DestructionSequenceRollSpeedMax);
		// Roll speed grows with this frame's sideways displacement: min + |lateral| * (max - min).
		// With min 10, max 50 and lateral 0.1, the result is 14.
		float rollSpeed = rollSpeedMin + Mathf.Abs(Vector3.Dot(displacement, this.rotationCurrent * Vector3.right)) * (rollSpeedMax - rollSpeedMin);
		float rollDelta = this.rollAngleSign * rollSpeed * deltaTime;
		Vector3 rollStep = new Vector3(0f, 0f, rollDelta);
		// Roll is applied by adding to the Euler z angle, which Quaternion.Euler reads in degrees,
		// and rebuilding the rotation.
		Vector3 euler = this.rotationCurrent.eulerAngles;
		euler += rollStep;
		this.rotationCurrent = Quaternion.Euler(euler);
		// The ship's transform is written only here, after all damping, so it never shows a
		// half-updated state.
		this.Ship.Position = this.positionCurrent;
		this.Ship.Rotation = this.rotationCurrent;
	}
}
