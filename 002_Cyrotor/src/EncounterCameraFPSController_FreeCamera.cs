/*
 * Drives a free encounter camera that either orbits a selected ship or flies freely through the
 * arena, reading mouse and keyboard input each frame. Update first lets a left click pick or clear
 * a target through UpdateTarget. It then eases the look point toward a newly chosen target over a
 * short recentering window, and turns right-drag and keyboard input into smoothed rotation, zoom
 * and movement. With a target, keys orbit it and vertical input and the wheel change a clamped
 * orbit distance; without one, keys fly the camera and the wheel pushes it along the mouse ray.
 * The result is clamped to the arena box and copied to every arena camera.
 */
using System;
using UnityEngine;
using Input = UnityEngine.Input;
using AnimationCurve = UnityEngine.AnimationCurve;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Input;

public class EncounterCameraFPSController_FreeCamera : EncounterCameraFPSController
{
    /// <summary>
    /// Raised by both SetTarget overloads whenever the target actually changes, including when it
    /// is cleared to null.
    /// </summary>
    public event EventHandler<EncounterFreeCameraTargetSetEventArgs> TargetSet;

    /// <summary>
    /// A repeat of the current target is ignored. Otherwise the previous ship is unselected, the
    /// base stores the new target, and the distance state is seeded from the camera's present
    /// distance so zoom smoothing starts at rest. Recentering then begins from the point the camera
    /// is looking at. Clearing the target stops any recentering. Listeners are notified in both
    /// cases.
    /// </summary>
    public override void SetTarget(ICameraTarget target)
    {
        if(target == this.target)
        {
            return;
        }

        if(this.target != null)
        {
            // Selection highlighting lives on GalaxyEncounterShip, so the previous target is cast
            // to that type before being unselected.
            GalaxyEncounterShip oldGalaxyShip = this.target as GalaxyEncounterShip;
            oldGalaxyShip.SetSelected(false);
        }

        base.SetTarget(target);

        if (this.target != null)
        {
            // Wanted and current distance are set equal so the SmoothDamp in Update has nothing to
            // chase on the first frame.
            this.distanceFromTargetCurrent = Vector3.Distance(this.target.Position, this.CameraPosition);
            this.distanceFromTargetWanted = this.distanceFromTargetCurrent;

            // The lerp starts one unit in front of the camera, where it currently looks, so the
            // view turns gradually toward the target instead of snapping.
            this.recenteringStartingPosition = this.CameraPosition + this.CameraRotation * Vector3.forward;
            this.isRecentering = true;
            this.targetPositionRecenteringElapsedTime = 0;

            GalaxyEncounterShip galaxyShip = this.target as GalaxyEncounterShip;
            galaxyShip.SetSelected(true);            
        }
        else
        {
            this.isRecentering = false;
        }

        if(this.TargetSet != null)
        {
            this.TargetSet(this, new EncounterFreeCameraTargetSetEventArgs(this.target));
        }

    }

    /// <summary>
    /// Same flow as the single-argument overload, but the offset is passed to the base and ship
    /// selection state is left untouched.
    /// </summary>
    public override void SetTarget(ICameraTarget target, Vector3 offset)
    {
        if(target == this.target)
        {
            return;
        }

        base.SetTarget(target, offset);

        if (this.target != null)
        {
            this.distanceFromTargetCurrent = Vector3.Distance(this.target.Position, this.CameraPosition);
            this.distanceFromTargetWanted = this.distanceFromTargetCurrent;

            this.recenteringStartingPosition = this.CameraPosition + this.CameraRotation * Vector3.forward;
            this.isRecentering = true;
            this.targetPositionRecenteringElapsedTime = 0;
        }
        else
        {
            this.isRecentering = false;
        }

        if(this.TargetSet != null)
        {
            this.TargetSet(this, new EncounterFreeCameraTargetSetEventArgs(this.target));
        }
    }

    #region Target position

    /// <summary>
    /// Seconds the look point takes to travel from the old view point to the target after a target
    /// change.
    /// </summary>
    [SerializeField]
    private float targetPositionRecenteringDuration = 0.25f;

    /// <summary>
    /// Maps the clamped 0..1 elapsed ratio to the blend between the recentering start point and the
    /// target position.
    /// </summary>
    [SerializeField] private AnimationCurve targetPositionRecenteringLerpCurve;

    /// <summary>
    /// Point the camera looks at and orbits around; it follows TargetPosition directly once
    /// recentering has finished.
    /// </summary>
    private Vector3 targetPositionCurrent = Vector3.zero;

    private float targetPositionRecenteringElapsedTime;

    private Vector3 recenteringStartingPosition;

    #endregion

    /// <summary>
    /// World-space displacement from no-target wheel zooming that has not been applied yet; Update
    /// drains it over several frames.
    /// </summary>
    private Vector3 mouseWheelMoveToDo = Vector3.zero;
    
    /// <summary>
    /// SmoothDamp velocity for draining mouseWheelMoveToDo; zeroed whenever a target exists.
    /// </summary>
    private float mouseWheelMoveToDoDampingVelocity;


    /// <summary>
    /// The order is fixed: target picking, look point, input, rotation, position, bounds clamp,
    /// then pushing the pose to the cameras. Later steps read values the earlier ones just wrote.
    /// Nothing runs while the controller is inactive.
    /// </summary>
    protected override void Update()
    {
        if(!this.IsActive)
        {
            return;
        }

        this.UpdateTarget();


        if(this.isRecentering)
        {
            this.targetPositionRecenteringElapsedTime += Cyrotor.Unity.Time.SmoothDeltaTimeOrFixedFramerate;
            // With a duration of 0.25 and 0.1 s elapsed the ratio is 0.4; the clamp holds it at 1
            // once time runs past the duration.
            float lerpRatio = Mathf.Clamp01(this.targetPositionRecenteringElapsedTime / targetPositionRecenteringDuration);
            float curveRatio = this.targetPositionRecenteringLerpCurve.Evaluate(lerpRatio);
            this.targetPositionCurrent = Vector3.Lerp(this.recenteringStartingPosition, this.TargetPosition, curveRatio);

            // Set the distance to keep to its current value so in case thank for another physics update we don't 
            // start accelerating
            this.distanceFromTargetDampingVelocity = 0;
            // Distance is re-measured to the moving look point each recentering frame, so zoom
            // smoothing stays idle while the view slides.
            this.distanceFromTargetCurrent = Vector3.Distance(this.targetPositionCurrent, this.CameraPosition);
            this.distanceFromTargetWanted = this.distanceFromTargetCurrent;

            // On the last recentering frame the camera's offset from the look point is stored in
            // the target's local frame, so offset-keeping orbiting starts from where the camera
            // really is.
            if(this.targetPositionRecenteringElapsedTime >= this.targetPositionRecenteringDuration)
            {
                Vector3 direction = this.CameraPosition - this.targetPositionCurrent;
                this.TargetToFollowOffset = Quaternion.Inverse(target.Rotation) * direction;
                isRecentering = false;
            }
        }
        else
        {
            this.targetPositionCurrent = this.TargetPosition;
        }

        if(this.target != null)
        {
            // While a target exists the camera always faces the look point plus the target's
            // rotated offset, before any input is applied.
            Vector3 targetPosition = this.targetPositionCurrent + this.TargetRotation * this.TargetOffset;

            Vector3 lookingDirection = Vector3.Normalize(targetPosition - CameraPosition);
            this.CameraRotation = Quaternion.LookRotation(lookingDirection);
        }

        // START INPUTS HANDLING

        // Right Click dragging to rotate: called on next lines

        if (Input.GetMouseButtonDown(1 /*BUTTON_RIGHT*/))
        {
            // Rotation state persists from right-button press to release; lastMousePosition is
            // taken on press so the first delta starts from the click point.
            this.isRotating = true;
            this.lastMousePosition = Input.mousePosition;
        }
        else if(Input.GetMouseButtonUp(1 /*BUTTON_RIGHT*/))
        {
            this.isRotating = false;
        }

        Vector3 mousePositionDelta = Vector3.zero;
        if (this.isRotating)
        {
            Vector3 mousePosition = Input.mousePosition;
            mousePositionDelta = mousePosition - this.lastMousePosition;
            this.lastMousePosition = mousePosition;
        }

        // The raw drag delta is smoothed; when not rotating its goal is zero, so the turn eases
        // out after release.
        this.mousePositionDeltaCurrent = Vector3.SmoothDamp(this.mousePositionDeltaCurrent, mousePositionDelta, ref this.mouseDampingVelocity, this.mouseDampingDuration);

        float inputFPSHorizontal = 0f;
        float inputFPSVeritcal = 0f;
        float inputFPSElevation = 0f;

        float speedMultiplier = 1;
        float rotationDeltaHorizontal = 0.0f;
        float rotationDeltaVertical = 0.0f;

        // Right Click Dragging
        if (this.mousePositionDeltaCurrent.sqrMagnitude > 0.0001f)
        {
            rotationDeltaHorizontal = this.mousePositionDeltaCurrent.x;
            rotationDeltaVertical = -this.mousePositionDeltaCurrent.y;
        }
        else
        {
            // Below the threshold the smoothed delta and its velocity are zeroed so the drift
            // stops instead of decaying forever.
            this.mouseDampingVelocity = Vector3.zero;
            this.mousePositionDeltaCurrent = Vector3.zero;
        }

        Camera[] inputCameras = this.arena.ArenaCameras;
        if (this.CanMove)
        {
            // Until the input service is available, the legacy Horizontal, Vertical and Elevation
            // axes drive movement. After that, each configured binding adds or subtracts one, so
            // opposite keys held together cancel to zero.
            if (!this.InitializedInputs())
            {
                inputFPSHorizontal += Input.GetAxisRaw("Horizontal");
                inputFPSVeritcal += Input.GetAxisRaw("Vertical");
                inputFPSElevation += Input.GetAxisRaw("Elevation");
            }
            else
            {
                if(this.IsInputPressed(this.inputBindingsUp))
                {
                    inputFPSVeritcal++;
                }
                if(this.IsInputPressed(this.inputBindingsDown))
                {
                    inputFPSVeritcal--;
                }
                if (this.IsInputPressed(this.inputBindingsLeft))
                {
                    inputFPSHorizontal--;
                }
                if (this.IsInputPressed(this.inputBindingsRight))
                {
                    inputFPSHorizontal++;
                }
                if (this.IsInputPressed(this.inputBindingsElevationUp))
                {
                    inputFPSElevation++;
                }
                if (this.IsInputPressed(this.inputBindingsElevationDown))
                {
                    inputFPSElevation--;
                }
                if (this.IsInputPressed(this.inputBindingsSpeedUp))
                {
                    // Holding speed-up swaps the local multiplier of 1 for the serialized
                    // speedMultiplier (10 by default), scaling flight speed and key-driven zoom.
                    speedMultiplier = this.speedMultiplier;
                }
            }

            float inputTPSHorizontal = 0;
            float inputTPSVertical = 0;
            // With a target, horizontal and elevation keys become orbit rotation; the FPS values
            // are zeroed afterwards so the camera does not also translate.
            if (target != null)
            {
                inputTPSHorizontal = inputFPSHorizontal * this.horizontalRotationSpeedKeyboard;
                inputTPSVertical = inputFPSElevation * this.verticalRotationSpeedKeyboard;
                if(this.keyboardInputTPSFactorFromTargetDistanceRatio != null)
                {
                    // Normalizes the current distance into the min..max range: with min 2 and max
                    // 10000, a distance of 5001 gives 0.5, which the curve turns into a speed
                    // factor for orbit keys.
                    float curveRatio = (this.distanceFromTargetCurrent - this.distanceFromTargetMin) / (this.distanceFromTargetMax - this.distanceFromTargetMin);
                    float factor = this.keyboardInputTPSFactorFromTargetDistanceRatio.Evaluate(curveRatio);

                    inputTPSHorizontal *= factor;
                    inputTPSVertical *= factor;
                }

                inputFPSHorizontal = 0;
                inputFPSElevation = 0;

                float scrollWheelSpeedFactor = 1;

                // When enabled, vertical keys act like wheel ticks. With a factor of 0.1, one key
                // press gives 0.1, and that magnitude becomes the strength scaling the zoom step
                // below.
                if(this.useKeyboardAsWheelForZooming)
                {
                    // keyboard will be handled as a mouse wheel emul
                    inputFPSVeritcal *= this.keyboardZoomingSpeedFactor;
                    if(Mathf.Abs(inputFPSVeritcal) > 0.0001f)
                    {
                        scrollWheelSpeedFactor = Mathf.Abs(inputFPSVeritcal);
                    }
                }
                else
                {
                    // Otherwise vertical keys change the wanted distance linearly over time and
                    // are cleared so they do not count as wheel input.
                    this.distanceFromTargetWanted -= inputFPSVeritcal * this.verticalSpeed * speedMultiplier * Cyrotor.Unity.Time.SmoothDeltaTimeOrFixedFramerate;
                    inputFPSVeritcal = 0;
                }

                // The wheel value is added to any key-driven value; only the sign of the sum picks
                // zoom direction, and the key part sets strength.
                inputFPSVeritcal += Input.GetAxisRaw("Mouse ScrollWheel");
            
                if(Mathf.Abs(inputFPSVeritcal) > 0.0001f)
                {
                     if (inputFPSVeritcal > 0)
                     {
                        // Zooming in removes a fixed share of the wanted distance: with ratio 0.35
                        // and strength 1, 100 becomes 65.
                        this.distanceFromTargetWanted -= this.distanceFromTargetWanted * this.zoomInDistanceRatio * scrollWheelSpeedFactor;
                     }
                     else
                     {
                        // Zooming out is the inverse step so in and out cancel: from 65, 65 / (1 -
                        // 0.35) is 100, an increase of 35.
                        float increasing = this.distanceFromTargetWanted * (1 / (1 - this.zoomInDistanceRatio)) - this.distanceFromTargetWanted;
                        this.distanceFromTargetWanted += increasing * scrollWheelSpeedFactor;
                     } 
                }

                this.distanceFromTargetWanted = Mathf.Clamp(this.distanceFromTargetWanted, this.distanceFromTargetMin, this.distanceFromTargetMax);
                inputFPSVeritcal = 0;

                // The actual distance follows the clamped wanted distance smoothly over
                // distanceFromTargetDampingDuration.
                this.distanceFromTargetCurrent = Mathf.SmoothDamp(this.distanceFromTargetCurrent, this.distanceFromTargetWanted, ref this.distanceFromTargetDampingVelocity, this.distanceFromTargetDampingDuration);
                if(!this.isRecentering && this.keepPositionOffsetAroundTarget)
                {
                    // In offset-keeping mode the stored offset keeps its direction and takes the
                    // smoothed distance as its length.
                    this.TargetToFollowOffset = Vector3.Normalize(this.TargetToFollowOffset) * this.distanceFromTargetCurrent;
                }
            }
            else
            {
                // Without a target, the vertical keys are also counted as wheel input, scaled by
                // keyboardZoomingSpeedFactor, when keyboard zooming is enabled.
                float scrollWheel = Input.GetAxisRaw("Mouse ScrollWheel");
                if(this.useKeyboardAsWheelForZooming)
                {
                    scrollWheel += inputFPSVeritcal * keyboardZoomingSpeedFactor;
                }

                if(Mathf.Abs(scrollWheel) > 0.0001f && inputCameras != null && inputCameras.Length > 0)
                {
                    Camera firstArenaCamera = inputCameras[0];
                    // The loop keeps the lowest layer bit set in the camera's culling mask, so the
                    // raycast tests only that one layer; with an empty mask it ends on bit 31.
                    int layerMask = 0;
                    for(int i = 0; i < 32; i++)
                    {
                        layerMask = 1 << i;
                        if((layerMask & firstArenaCamera.cullingMask) != 0)
                        {
                            break;
                        }
                    }

                    Vector3 racastHitPointWorld = Vector3.zero;
                    Vector3 racastHitNormalWorld = Vector3.zero;
                    GameObject raycastGO = null;

                    Ray ray = firstArenaCamera.ScreenPointToRay(Input.mousePosition);

                    // If the mouse ray hits something, zoom moves along the ray by a share of the
                    // distance to the hit point, using the same in/out ratios as target zoom.
                    if(this.RayCast(firstArenaCamera, ray, layerMask, ref raycastGO, ref racastHitPointWorld, ref racastHitNormalWorld))
                    {
                        float cameraToHitDistance = (firstArenaCamera.transform.position - racastHitPointWorld).magnitude;
                        if(scrollWheel > 0)
                        {
                            // A hit 200 units away with ratio 0.35 queues 70 units of movement
                            // along the ray.
                            this.mouseWheelMoveToDo += this.zoomInDistanceRatio * cameraToHitDistance * ray.direction;
                        }
                        else
                        {
                            // A hit 130 units away queues 130 / 0.65 - 130 = 70 units backwards,
                            // undoing one zoom-in step.
                            this.mouseWheelMoveToDo -= (cameraToHitDistance / (1 - this.zoomInDistanceRatio) - cameraToHitDistance) * ray.direction;
                        }
                    }
                    else
                    {
                        // With nothing under the cursor the step length comes from altitude: |y|
                        // over zoomDistanceWithNoTargetAltitudeMax, capped at 1, e.g. y 100 and
                        // max 200 give 0.5, is fed through the curve.
                        float ratio = (float)Math.Min(1, Math.Abs(this.CameraPosition.y) / this.zoomDistanceWithNoTargetAltitudeMax);

                        // The curve value is scaled by the max distance and floored at 1, then
                        // multiplied by zoomWithNoTargetSpeedFactor below.
                        float distance = (float)Math.Max(1, this.zoomDistanceWithNoTargetFromAltitude.Evaluate(ratio) * this.zoomDistanceWithNoTargetMax);

                        this.mouseWheelMoveToDo += distance * ray.direction * (scrollWheel > 0 ? 1 : -1) * this.zoomWithNoTargetSpeedFactor;
                    }
                }
            }

            if(this.target != null)
            {
                // With a target the orbit distance owns zooming, so queued free-zoom movement is
                // dropped.
                this.mouseWheelMoveToDo = Vector3.zero;
                mouseWheelMoveToDoDampingVelocity = 0;
            }
            else
            {
                // Each frame the remaining move shrinks toward zero through SmoothDamp and the
                // consumed part is applied: 10 remaining damped to 8 moves the camera 2 and keeps
                // 8. Remainders under 0.01 are left unapplied.
                float distanceToDo = this.mouseWheelMoveToDo.magnitude;
                if(distanceToDo >= 0.01f)
                {
                    float deltaDistanceToDo = Mathf.SmoothDamp(distanceToDo, 0, ref this.mouseWheelMoveToDoDampingVelocity, this.distanceFromTargetDampingDuration);
                    Vector3 deltaMoveToDo = this.mouseWheelMoveToDo * deltaDistanceToDo / distanceToDo;
                    this.CameraPosition += this.mouseWheelMoveToDo - deltaMoveToDo;
                    this.mouseWheelMoveToDo = deltaMoveToDo;
                }
            }

            // Orbit key input is smoothed and folded into the rotation deltas; its horizontal sign
            // is inverted relative to mouse drag.
            this.horizontalInputTPS = Mathf.SmoothDamp(this.horizontalInputTPS, inputTPSHorizontal, ref this.horizontalInputTPSDampingVelocity, this.keyboardInputTPSDampingDuration);
            this.verticalInputTPS = Mathf.SmoothDamp(this.verticalInputTPS, inputTPSVertical, ref this.verticalInputTPSDampingVelocity, this.keyboardInputTPSDampingDuration);
            rotationDeltaHorizontal -= this.horizontalInputTPS;
            rotationDeltaVertical += this.verticalInputTPS;

            // Flight input is smoothed too; with a target these goals are zero, so any leftover
            // flight input decays.
            this.horizontalInputFPS = Mathf.SmoothDamp(this.horizontalInputFPS, inputFPSHorizontal, ref this.horizontalInputFPSDampingVelocity, this.keyboardInputFPSDampingDuration);
            this.verticalInputFPS = Mathf.SmoothDamp(this.verticalInputFPS, inputFPSVeritcal, ref this.verticalInputFPSDampingVelocity, this.keyboardInputFPSDampingDuration);
            this.elevationInputFPS = Mathf.SmoothDamp(this.elevationInputFPS, inputFPSElevation, ref this.elevationInputFPSDampingVelocity, this.keyboardInputFPSDampingDuration);
            
            #region Rotation

            // Rotation is skipped entirely when both deltas are negligible.
            if(Mathf.Abs(rotationDeltaHorizontal) >= 0.0001f || Mathf.Abs(rotationDeltaVertical) >= 0.0001f)
            {
                float verticalRotationSpeed = rotationDeltaVertical * this.verticalRotationSpeed;
                float horizontalRotationSpeed = rotationDeltaHorizontal * this.horizontalRotationSpeed;

                float rotationAngleX = verticalRotationSpeed * Cyrotor.Unity.Time.SmoothDeltaTimeOrFixedFramerate;
                float rotationAngleY = horizontalRotationSpeed * Cyrotor.Unity.Time.SmoothDeltaTimeOrFixedFramerate;

                // SmoothDamp from zero shortens each frame's step, and rotationDampingVelocity
                // carries between frames.
                Vector3 angleDelta = Vector3.SmoothDamp(Vector3.zero, new Vector3(rotationAngleX, rotationAngleY, 0), ref this.rotationDampingVelocity, this.rotationDampingDuration);

                // vertical limitation
                Vector3 angles = this.CameraRotation.eulerAngles;
                angles += angleDelta;

                float rotationAngleVertical = angles.x;
                // Euler x is reported in 0..360, so values above 180 are shifted negative, e.g.
                // 350 becomes -10, making the -85..85 clamp meaningful.
                if(rotationAngleVertical > 180)
                {
                    rotationAngleVertical = rotationAngleVertical - 360;
                }

                rotationAngleVertical = Mathf.Clamp(rotationAngleVertical, this.verticalRotationAngleMin, this.verticalRotationAngleMax);

                angles = new Vector3(rotationAngleVertical, angles.y, angles.z);
                this.CameraRotation = Quaternion.Euler(angles);

                // In offset-keeping mode the orbit offset is rebuilt from the new rotation and
                // stored in target-local space so it turns with the target.
                if(this.target != null && !this.isRecentering && this.keepPositionOffsetAroundTarget)
                {
                    Vector3 unscaledFollowPosition = this.targetPositionCurrent + (this.CameraRotation * Vector3.forward * -this.distanceFromTargetCurrent);
                    Vector3 newWorldOffset = unscaledFollowPosition - this.targetPositionCurrent;

                    this.TargetToFollowOffset = Quaternion.Inverse(target.Rotation) * newWorldOffset;
                }
            }
            #endregion
            if(this.target != null)
            {
                // Offset mode places the camera at the stored local offset rotated by the target;
                // otherwise it sits behind the look point along its own view at the current
                // distance.
                if(!this.isRecentering && this.keepPositionOffsetAroundTarget)
                {
                    this.CameraPosition = targetPositionCurrent + (this.target.Rotation * this.TargetToFollowOffset);
                }
                else
                {
                    this.CameraPosition = targetPositionCurrent + (this.CameraRotation * Vector3.forward * -this.distanceFromTargetCurrent);
                }
            }
            else
            {
                // Desired flight velocity in camera-local axes: x sideways, y elevation, z
                // forward.
                Vector3 wantedVelocity = new Vector3(this.horizontalInputFPS * this.horizontalSpeed, this.elevationInputFPS * this.elevationSpeed, this.verticalInputFPS * this.verticalSpeed);
                wantedVelocity *= speedMultiplier;

                float velocityDampingDuration = this.velocityDampingDuration;
                // While input is held the damping time is multiplied (3 by default), so speeding
                // up takes longer than coming to a stop.
                if (wantedVelocity.sqrMagnitude >= 0.0001f)
                {
                    velocityDampingDuration *= this.accelerationDampingDurationFactor;
                }

                this.velocityCurrent = Vector3.SmoothDamp(this.velocityCurrent, wantedVelocity, ref this.velocityDampingVelocity, velocityDampingDuration);
                Vector3 positionDelta = this.velocityCurrent * Cyrotor.Unity.Time.SmoothDeltaTimeOrFixedFramerate;

                // In local-offset editing mode movement is added to CameraLocalOffset and the
                // camera itself stays put.
                if (this.isEditingCameraLocalOffset)
                {
                    this.CameraLocalOffset += positionDelta;
                    positionDelta = Vector3.zero;
                }

                this.CameraPosition += this.CameraRotation * positionDelta;
            }
            
       }

        // The arena clamp runs every active frame, even when CanMove is false.
        Vector3 clampedCameraPosition = this.CameraPosition;
        clampedCameraPosition.x = Math.Max(this.arenaBoundsMin.x, Math.Min(this.arenaBoundsMax.x, clampedCameraPosition.x));
        clampedCameraPosition.y = Math.Max(this.arenaBoundsMin.y, Math.Min(this.arenaBoundsMax.y, clampedCameraPosition.y));
        clampedCameraPosition.z = Math.Max(this.arenaBoundsMin.z, Math.Min(this.arenaBoundsMax.z, clampedCameraPosition.z));
        if(Vector3.Distance(clampedCameraPosition, this.CameraPosition) >= 0.0001f)
        {
            this.CameraPosition = clampedCameraPosition;
            // After a clamp with a target, distances and offset are resynced to the clamped
            // position and damping velocities cleared, so smoothing does not keep pushing into the
            // bound.
            if(this.target != null)
            {
                this.distanceFromTargetDampingVelocity = 0;
                this.distanceFromTargetCurrent = Vector3.Distance(this.targetPositionCurrent, this.CameraPosition);
                this.distanceFromTargetWanted = this.distanceFromTargetCurrent;

                this.TargetToFollowOffset = Vector3.Normalize(this.TargetToFollowOffset) * distanceFromTargetCurrent;

                this.rotationDampingVelocity = Vector3.zero;
            }
            else
            {
                // Without a target only the flight velocity damping is cleared; velocityCurrent
                // itself is left as is.
                this.velocityDampingVelocity = Vector3.zero;
            }
        }

        // STOP INPUTS HANDLING

        if(inputCameras != null && inputCameras.Length > 0)
        {
            for(int i = 0; i < inputCameras.Length; i++)
            {
                // Every arena camera receives the same rotation, position and field of view.
                inputCameras[i].transform.rotation = this.CameraRotation;
                inputCameras[i].transform.position = this.CameraPosition;
                inputCameras[i].fieldOfView = this.fieldOfView;
            }
        }
    }

    /// <summary>
    /// SmoothDamp velocity for the smoothed right-drag delta.
    /// </summary>
    protected Vector3 mouseDampingVelocity;

    protected Vector3 mousePositionDeltaCurrent = Vector3.zero;

    /// <summary>
    /// Used in place of 1 while the speed-up binding is held.
    /// </summary>
    [SerializeField]
    protected float speedMultiplier = 10f;

    /// <summary>
    /// Orbit rotation per unit of key input, before the distance curve factor is applied.
    /// </summary>
    [SerializeField]
    protected float verticalRotationSpeedKeyboard = 15f;

    [SerializeField]
    protected float horizontalRotationSpeedKeyboard = 15f;

    /// <summary>
    /// Smoothing time for the right-drag delta; small values keep dragging responsive.
    /// </summary>
    [SerializeField]
    protected float mouseDampingDuration = 0.005f;

    protected float horizontalInputFPSDampingVelocity;

    protected float verticalInputFPSDampingVelocity;

    protected float elevationInputFPSDampingVelocity;

    /// <summary>
    /// Smoothing time for flight key input.
    /// </summary>
    [SerializeField]
    protected float keyboardInputFPSDampingDuration = 0.01f;

    protected float horizontalInputFPS;

    protected float verticalInputFPS;

    protected float elevationInputFPS;

    protected float horizontalInputTPSDampingVelocity;

    protected float verticalInputTPSDampingVelocity;

    protected float elevationInputTPSDampingVelocity;

    /// <summary>
    /// Smoothing time for orbit key input.
    /// </summary>
    [SerializeField]
    protected float keyboardInputTPSDampingDuration = 0.07f;

    protected float horizontalInputTPS;

    protected float verticalInputTPS;

    protected float elevationInputTPS;

    /// <summary>
    /// Pitch limits in degrees, applied after Euler x is mapped into -180..180.
    /// </summary>
    [SerializeField]
    protected float verticalRotationAngleMin = -85;

    [SerializeField]
    protected float verticalRotationAngleMax = 85;

    protected Vector3 rotationDampingVelocity;

    /// <summary>
    /// Smoothing time for each frame's rotation step.
    /// </summary>
    [SerializeField]
    protected float rotationDampingDuration = 0.01f;

    /// <summary>
    /// Multiplies velocityDampingDuration while flight input is non-zero.
    /// </summary>
    [SerializeField]
    protected float accelerationDampingDurationFactor = 3;

    /// <summary>
    /// Smoothing time for orbit distance and for draining free-zoom movement.
    /// </summary>
    [SerializeField]
    protected float distanceFromTargetDampingDuration = 0.2f;

    protected float distanceFromTargetDampingVelocity;

    protected float distanceFromTargetCurrent;

    protected float distanceFromTargetWanted;

    [SerializeField]
    protected bool useKeyboardAsWheelForZooming = true;

    [SerializeField]
    protected float keyboardZoomingSpeedFactor = .1f;

    /// <summary>
    /// Share of the distance removed per zoom-in step; zoom-out divides by one minus this value, so
    /// it needs to stay below 1.
    /// </summary>
    [SerializeField]
    protected float zoomInDistanceRatio = 0.35f;

    /// <summary>
    /// Orbit distance is clamped to this range each frame a target exists.
    /// </summary>
    [SerializeField]
    protected float distanceFromTargetMin = 2f;

    [SerializeField]
    protected float distanceFromTargetMax = 10000f;

    /// <summary>
    /// Scales orbit key speed by the normalized orbit distance; when unassigned, no scaling is
    /// applied.
    /// </summary>
    [SerializeField]
    protected AnimationCurve keyboardInputTPSFactorFromTargetDistanceRatio;

    /// <summary>
    /// When true the camera holds a fixed offset in the target's local frame and turns with it;
    /// when false it sits behind the look point along its own view.
    /// </summary>
    [SerializeField]
    protected bool keepPositionOffsetAroundTarget = false;

    /// <summary>
    /// Altitude at which no-target zoom steps reach the end of the altitude curve.
    /// </summary>
    [SerializeField]
    protected float zoomDistanceWithNoTargetAltitudeMax = 200;
    [SerializeField]
    protected float zoomDistanceWithNoTargetMax = 1;
    [SerializeField]
    protected AnimationCurve zoomDistanceWithNoTargetFromAltitude;
    [SerializeField]
    protected float zoomWithNoTargetSpeedFactor = 5;

    private InputBinding inputBindingsUp;

    private InputBinding inputBindingsDown;

    private InputBinding inputBindingsLeft;

    private InputBinding inputBindingsRight;

    private InputBinding inputBindingsElevationUp;

    private InputBinding inputBindingsElevationDown;

    private InputBinding inputBindingsSpeedUp;

    private bool inputsInitialized = false;

    /// <summary>
    /// Per-axis box the camera position is clamped into every active frame.
    /// </summary>
    [SerializeField] 
    private Vector3 arenaBoundsMin = new Vector3(-1000, -100, -1000);

    [SerializeField] 
    private Vector3 arenaBoundsMax = new Vector3(1000, 300, 1000);

    /// <summary>
    /// True from a target change until the recentering duration has elapsed.
    /// </summary>
    private bool isRecentering = false;

    /// <summary>
    /// Copies the bindings once, on the first call where the service is registered; returns false
    /// until then so callers fall back to legacy axes or report no focus.
    /// </summary>
    private bool InitializedInputs()
    {
        if(!this.inputsInitialized)
        {
            IInputOptionsService inputs = Services.GetService<IInputOptionsService>();
            if(inputs != null)
            {
                this.inputBindingsUp = inputs.InputBindingsEncounterCameraUp;
                this.inputBindingsDown = inputs.InputBindingsEncounterCameraDown;
                this.inputBindingsLeft = inputs.InputBindingsEncounterCameraLeft;
                this.inputBindingsRight = inputs.InputBindingsEncounterCameraRight;
                this.inputBindingsElevationUp = inputs.InputBindingsEncounterCameraElevationUp;
                this.inputBindingsElevationDown = inputs.InputBindingsEncounterCameraElevationDown;
                this.inputBindingsSpeedUp = inputs.InputBindingsEncounterCameraSpeedUp;

                this.inputsInitialized = true;
            }
            else
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Asks for focus on a press of either mouse button or while any bound key combination is held;
    /// always false until the bindings are loaded.
    /// </summary>
    public override bool IsAskingForFocus()
    {
        if(!this.InitializedInputs())
            return false;

        return Input.GetMouseButtonDown(1) ||
               Input.GetMouseButtonDown(0) ||
               this.IsInputPressed(this.inputBindingsUp) ||
               this.IsInputPressed(this.inputBindingsDown) ||
               this.IsInputPressed(this.inputBindingsLeft) ||
               this.IsInputPressed(this.inputBindingsRight) ||
               this.IsInputPressed(this.inputBindingsElevationUp) ||
               this.IsInputPressed(this.inputBindingsElevationDown) ||
               this.IsInputPressed(this.inputBindingsSpeedUp);
    }


    /// <summary>
    /// Does nothing while AgeManager.IsMouseCovered is true. Otherwise it drops a target that is no
    /// longer valid, and a left click picks the nearest valid ship under the cursor or clears the
    /// target.
    /// </summary>
    private void UpdateTarget()
    {
        if (AgeManager.IsMouseCovered)
        {
           return;
        }

        //Remove target if he is removed from arena
        if(this.target != null)
        {
            if(!this.target.IsValid())
            {
                this.SetTarget(null);
            }
        }

        Camera[] inputCameras = this.arena.ArenaCameras;

        if (inputCameras != null && inputCameras.Length > 0)
        {
            Camera firstArenaCamera = inputCameras[0];
            if (Input.GetMouseButtonDown(0 /*BUTTON_LEFT*/))
            {
                Ray ray = firstArenaCamera.ScreenPointToRay(Input.mousePosition);
                // Moving the origin to the camera position makes hit distances measured from the
                // camera itself rather than from the near plane.
                ray.origin = firstArenaCamera.transform.position;

                int layerMask = 0;
                for(int i = 0; i < 32; i++)
                {
                    layerMask = 1 << i;
                    if((layerMask & firstArenaCamera.cullingMask) != 0)
                    {
                        break;
                    }
                }
                ICameraTarget newTarget = null;
                RaycastHit[] results = Physics.RaycastAll(ray, firstArenaCamera.farClipPlane, layerMask);
                if (results != null && results.Length > 0)
                {
                    float distance = float.MaxValue;
                    for (int i = 0; i < results.Length; i++)
                    {
                        // The nearest valid ship wins; hits without a GalaxyEncounterShip in their
                        // children, or with an invalid one, are skipped without lowering the best
                        // distance.
                        if (results[i].distance < distance)
                        {
                            GalaxyEncounterShip ship = results[i].transform.GetComponentInChildren<GalaxyEncounterShip>();
                            if (ship == null)
                            {
                                continue;
                            }

                            if(!ship.IsValid())
                            {
                                continue;
                            }

                            distance = results[i].distance;
                            newTarget = ship;
                        }
                    }
                }

                if (newTarget != null)
                {
                    this.SetTarget(newTarget);
                }
                else
                {
                    // A click on empty space clears the target.
                    this.SetTarget(null);
                }
            }
        }
    }
    
    /// <summary>
    /// Either the primary or the secondary key combination counts.
    /// </summary>
    private bool IsInputPressed(InputBinding inputBinding)
    {
        return this.IsInputKeyCombinationPressed(inputBinding.PrimaryKeyCombination) ||
               this.IsInputKeyCombinationPressed(inputBinding.SecondaryKeyCombination);
    }

    /// <summary>
    /// Every key of the combination must be held at once; a null or empty combination never counts
    /// as pressed.
    /// </summary>
    private bool IsInputKeyCombinationPressed(KeyCombination keyCombination)
    {
        if(keyCombination == null ||
           keyCombination.KeyCodes.Count == 0)
        {
            return false;
        }

        for(int idx = 0; idx< keyCombination.KeyCodes.Count; idx++)
        {
            if(!Input.GetKey(keyCombination.KeyCodes[idx]))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns whether anything was hit, filling in the nearest hit measured from the ray origin;
    /// the outputs are reset first so they are zero or null on a miss.
    /// </summary>
    private bool RayCast(Camera camera,Ray ray, int layerMask, ref GameObject raycastGO, ref Vector3 racastHitPoint, ref Vector3 racastHitNormal)
    {
        racastHitPoint = Vector3.zero;
        racastHitNormal = Vector3.zero;
        raycastGO = null;
        RaycastHit[] results = Physics.RaycastAll(ray, camera.farClipPlane, layerMask);
        if (results != null && results.Length > 0)
        {
            float distToOrigin = 0.0f;
            for (int resultIndex = 0; resultIndex < results.Length; resultIndex++)
            {
                Vector3 miss = results[resultIndex].point;
                Vector3 origintomiss = miss - ray.origin;
                float distance = origintomiss.magnitude;
                if (raycastGO == null || distance < distToOrigin)
                {
                    raycastGO = results[resultIndex].collider.gameObject;
                    racastHitNormal = results[resultIndex].normal;
                    racastHitPoint = miss;
                    distToOrigin = distance;
                }
            }
        }
        return raycastGO != null;
    }

}
