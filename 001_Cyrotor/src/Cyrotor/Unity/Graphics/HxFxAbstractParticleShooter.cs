/*
 * Drives a Unity particle emitter that fires one particle per interval through the abstract
 * AddParticleNow, and leaves how particles are stored and drawn to subclasses. Start calls
 * ForceLoadIFN. If an IHxFxSystem service is registered for the renderer context, it loads at
 * once; otherwise it starts a coroutine that polls for the service every frame. Load fetches the
 * system's time-parameter component and registers the shooter as a hook on it. OnPreEvolve takes
 * delta time, current time, frame index and quality level, and runs at most once per frame index,
 * whether it is reached through ForceUpdateNow or from outside. The On property, the fade
 * materials, the shot limit and sub-evolve mode decide which particle type spawns and when the
 * component disables itself.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using Cyrotor.Collections;
using UnityEngine;
using UnityEngine.Serialization;
using Math = System.Math;

namespace Cyrotor.Unity.Graphics
{
	/// <summary>
	/// Base class of the particle shooters.
	/// </summary>
	public abstract class HxFxAbstractParticleShooter : HxFxBehaviour, IHxFxTimeUpdatable, IInplaceLinkedListContent<IHxFxTimeUpdatable>
	{
		/// <summary>
		/// TimeBasedCentered spawns particles with the transform's own matrix. TrailEmission
		/// rebuilds that matrix from the motion between frames and also tracks the distance
		/// travelled.
		/// </summary>
		public enum ShooterEmissionMethod
		{
			TimeBasedCentered,
			TrailEmission,
		}

		/// <summary>
		/// Picks the lifetime of a spawned particle: timeBetweenShot for normal, fadeInDuration for
		/// fadeIn, fadeOutDuration for fadeOut.
		/// </summary>
		public enum ParticleType
		{
			normal,
			fadeIn,
			fadeOut
		}

		/// <summary>
		/// entry is the starting and unloaded state, waitingForService is set while the coroutine
		/// polls, and nominal is set by Load and OnEnable. waitingForShutdown makes the next shot
		/// the last one.
		/// </summary>
		public enum ShooterStatus
		{
			entry,
			waitingForService,
			nominal,
			waitingForShutdown,
		}

		[SerializeField, HideInInspector] protected string[] tags;
		[SerializeField, HideInInspector] protected int rendererContextIndex;

		/// <summary>
		/// When this is 0.0001 or less, the emission loop in OnPreEvolve never runs.
		/// </summary>
		[SerializeField, HideInInspector] protected float timeBetweenShot = 1.0f;
		/// <summary>
		/// When positive, the shot that brings the count since enable up to this value is the last
		/// one before the shooter disables. For example, with 3 the third shot is the last.
		/// </summary>
		[SerializeField, HideInInspector] protected int shotCountBeforeAutoPause;
		/// <summary>
		/// Copied into remainingTime by Load and OnEnable, so the first shot comes this long after
		/// the shooter starts.
		/// </summary>
		[SerializeField, HideInInspector] protected float delayBeforeFirstShot;

		[SerializeField, HideInInspector] protected Vector3 offset = Vector3.zero;

		[FormerlySerializedAs("customFloat0")]
		[SerializeField, HideInInspector] protected float speed = 1.0f;

		[SerializeField, HideInInspector] protected float shotDurationBeforeAutoPause;
		[SerializeField, HideInInspector] protected ShooterEmissionMethod emissionMethod = ShooterEmissionMethod.TimeBasedCentered;
		[SerializeField, HideInInspector] protected bool alternativeTrailAxis;

		/// <summary>
		/// Wrap distance for previousTachymeter. For example, with 1000, a total of 1003.5 becomes
		/// 3.5.
		/// </summary>
		[SerializeField, HideInInspector] protected float resetTachymeterEvery = 1000.0f;

		[Tooltip("Launch fx by sub evolving it, muche more expensive but allow instant modification.")]
		[SerializeField, HideInInspector] protected bool subEvolve;

		[SerializeField, HideInInspector] protected float fadeInDuration = 0.1f;
		[SerializeField, HideInInspector] protected float fadeOutDuration = 0.1f;

		[SerializeField, HideInInspector] protected HxFxEvolverMaterial fadeInMaterial;
		[SerializeField, HideInInspector] protected HxFxEvolverMaterial fadeOutMaterial;

		/// <summary>
		/// When positive, OnPreEvolve returns early while the sampled quality level is below this
		/// value.
		/// </summary>
		[SerializeField, HideInInspector] protected int minQualityLevel;

		/// <summary>
		/// Stops ForceLoadIFN from starting a second waiting coroutine while the first is still
		/// polling.
		/// </summary>
		[NonSerialized] protected bool loadCalled;

		// states
		private double remainingTime = -1000000.0;
		/// <summary>
		/// Age of the most recently spawned particle, compared against its lifetime in sub-evolve
		/// mode.
		/// </summary>
		private double particleAge = 1000000.0;
		private Vector3 previousPosition = Vector3.zero;
		[NonSerialized] private HxFxSystemAbstractTimeParameter hxFxSystemTimeParameter;
		/// <summary>
		/// World distance the transform has travelled in trail mode, kept below
		/// resetTachymeterEvery.
		/// </summary>
		private float previousTachymeter;
		/// <summary>
		/// Set when the particle just spawned is the last one. Without sub-evolve the shooter
		/// disables at once; with sub-evolve it disables once that particle has run out.
		/// </summary>
		private bool disableAfterThisParticle;

		private ShooterStatus status;
		private int particleCountSinceEnable;
		/// <summary>
		/// Frame index of the last processed update. It keeps ForceUpdateNow and the hook call from
		/// emitting twice in the same frame.
		/// </summary>
		private int frameUpdateIndex = -1;
		/// <summary>
		/// Counts frames down so that the quality level is re-read only once every ten frames.
		/// </summary>
		private int nextFrameCountBeforeRecheckQualitySetting;
		private int currentQualitySetting;

		/// <summary>
		/// Type of the particle most recently spawned, used to pick its lifetime while it is
		/// sub-evolved.
		/// </summary>
		private ParticleType subEvolvedParticleType;

		/// <summary>
		/// Links for the in-place linked list that the shooter joins through AddHook; InList
		/// records whether it is currently in one.
		/// </summary>
		IHxFxTimeUpdatable IInplaceLinkedListContent<IHxFxTimeUpdatable>.Next { get; set; }

		IHxFxTimeUpdatable IInplaceLinkedListContent<IHxFxTimeUpdatable>.Previous { get; set; }

		public bool InList { get; set; }

		public Vector3 Offset
		{
			get { return offset; }
			set
			{
				offset = value;
			}
		}

		public int RendererContextIndex
		{
			get { return rendererContextIndex; }
		}

		public bool On
		{
			// Reads false once a shutdown is pending, even though the component stays enabled
			// until the fade-out particle is emitted.
			get
			{
				return this.enabled && status != ShooterStatus.waitingForShutdown;
			}

			set
			{
				// Turning on while a shutdown is pending cancels the shutdown. Turning off is
				// deferred when a fade-out material exists, its duration is positive and at least
				// one particle has been shot; OnPreEvolve then emits a fade-out particle and
				// disables. In every other case the component disables at once.
				if (value)
				{
					if (!this.enabled)
					{
						this.enabled = true;
					}
					else if (this.status == ShooterStatus.waitingForShutdown)
					{
						this.status = ShooterStatus.nominal;
					}
				}
				else if (this.enabled && fadeOutMaterial != null && fadeOutDuration > 0.0f && particleCountSinceEnable > 0)
				{
					this.status = ShooterStatus.waitingForShutdown;
				}
				else
				{
					this.enabled = false;
				}
			}
		}

		/// <returns>Array of tags for that behaviour.</returns>
		public string[] Tags
		{
			get
			{
				return tags;
			}

			protected set
			{
				tags = value;
			}
		}

		/// <returns><c>true</c> if contains tag, <c>false</c> otherwise.</returns>
		/// <param name="tag">Tag to look for in the tag array.</param>
		public bool ContainsTag(string tag)
		{
			// Walks the array backwards with ordinal string equality; a null tag array yields
			// false.
			for (int i = (tags != null) ? tags.Length : 0; i-- > 0;)
			{
				if (tags[i] == tag)
				{
					return true;
				}
			}
			return false;
		}

		/// <returns><c>true</c> if contains two tags, <c>false</c> otherwise.</returns>
		/// <param name="tag0">First tag to look for.</param>
		/// <param name="tag1">Second tag to look for.</param>
		public bool ContainsTags(string tag0, string tag1)
		{
			// Returns true as soon as either tag is found.
			for (int i = (tags != null) ? tags.Length : 0; i-- > 0;)
			{
				if (tags[i] == tag0 || tags[i] == tag1)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Force an update now.
		/// </summary>
		public void ForceUpdateNow()
		{
			// Without a time parameter the frame index is -1. Otherwise the shooter runs one
			// OnPreEvolve for the current rendered frame, unless it has already run for that
			// frame.
			int frameRenderedIndex = hxFxSystemTimeParameter != null ? hxFxSystemTimeParameter.FrameRenderedIndex : -1;
			if (frameUpdateIndex != frameRenderedIndex && enabled)
			{
				double currentTime = 0.0;
				float deltaTime = 0.0f;
				hxFxSystemTimeParameter.GetTimingInfo(ref currentTime, ref deltaTime);
				this.OnPreEvolve(deltaTime, currentTime, frameRenderedIndex, QualitySettings.GetQualityLevel());
			}
		}

		protected virtual void Start()
		{
			ForceLoadIFN();
		}

		/// <summary>
		/// Flag value passed to AddParticleNow for particles shot or re-submitted in sub-evolve
		/// mode.
		/// </summary>
		protected abstract int FlagSubEvolve();

		protected abstract int FlagTargetIdEncodeSubEvolver();

		/// <summary>
		/// Loads synchronously and updates immediately when the service already exists. Otherwise
		/// it starts the polling coroutine only once, using loadCalled to remember that it did.
		/// </summary>
		protected void ForceLoadIFN()
		{
			if (!loaded) // not already loaded
			{
				// not already loaded, but Load method not called??? then ask for the service and wait asynchrone loading
				IHxFxSystem hxFxSystem = Services.GetService<IHxFxSystem>(rendererContextIndex);
				if (hxFxSystem != null) // system present at that time
				{
					loadCalled = true;
					Load(hxFxSystem);
					ForceUpdateNow();
				}
				else if (!loadCalled) // system not present at that time and Load method not called already
				{
					loadCalled = true;
					status = ShooterStatus.waitingForService;
					StartCoroutine(WaitForRendererService());
				}
			}
		}

		/// <summary>
		/// Timing model: remainingTime drops by the elapsed time, and while it is negative a
		/// particle spawns and its lifetime is added back. For example, with timeBetweenShot 0.1,
		/// remainingTime 0.02 and elapsed 0.25, remainingTime becomes -0.23, and particles spawn
		/// already aged 0.23, 0.13 and 0.03 before remainingTime ends at 0.07.
		/// </summary>
		public virtual void OnPreEvolve(float deltaTime, double currentTime, int unityFrameCount, int unityQualityLevel)
		{
			if (frameUpdateIndex == unityFrameCount)
			{
				return;
			}

			frameUpdateIndex = unityFrameCount;

			// mesure elapsed time
			float elapsedTime = deltaTime;

			// extract world position from transform
			Vector3 currentPosition = Vector3.zero;
			// currentPosition is read only in trail mode and stays zero otherwise.
			if (this.emissionMethod == ShooterEmissionMethod.TrailEmission)
			{
				currentPosition = this.transform.position;
			}

			// The return comes before time advances, so no shots pile up while the quality gate is
			// closed.
			if (minQualityLevel > 0)
			{
				if (nextFrameCountBeforeRecheckQualitySetting <= 0)
				{
					currentQualitySetting = unityQualityLevel;
					nextFrameCountBeforeRecheckQualitySetting = 10;
				}

				nextFrameCountBeforeRecheckQualitySetting--;
				if (minQualityLevel > currentQualitySetting)
				{
					return;
				}
			}

			// see if we have something to sub evolve
			if (subEvolve)
			{
				double estimatedTime = timeBetweenShot;
				switch (subEvolvedParticleType)
				{
					case ParticleType.fadeIn:
						estimatedTime = fadeInDuration;
						break;
					case ParticleType.fadeOut:
						estimatedTime = fadeOutDuration;
						break;
					default:
						break;
				}

				// While the last particle is still alive, it is added again with its age before
				// this frame's step and with the previous tachymeter. In trail mode its matrix
				// uses interpolation factor 0, which is the previous position.
				if (particleAge < estimatedTime)
				{
					Matrix4x4 localToWorldMatrix = transform.localToWorldMatrix;
					float newSpeed = speed;
					if (emissionMethod == ShooterEmissionMethod.TrailEmission) // 'trail emission' A
					{
						FillMatrixForTrail(this.previousPosition, currentPosition, this.alternativeTrailAxis, elapsedTime, 0.0f, ref localToWorldMatrix, out newSpeed);
					}

					this.AddParticleNow(estimatedTime, localToWorldMatrix, newSpeed, elapsedTime, this.FlagSubEvolve(), (float)this.particleAge, this.previousTachymeter, this.subEvolvedParticleType);
				}

				// remainingTime below elapsedTime means the last particle's lifetime ends within
				// this frame, so the deferred disable takes effect now.
				if (disableAfterThisParticle && remainingTime < elapsedTime)
				{
					disableAfterThisParticle = false;
					enabled = false;
					return;
				}
			}

			remainingTime -= elapsedTime;
			particleAge += elapsedTime;

			// enter loop only when it was time to produce something
			int max100 = 0;

			// Runs at most 100 shots per call.
			while (remainingTime < 0.0 && timeBetweenShot > 0.0001f && max100++ < 100)
			{
				// test if we will exit after this loop
				double elapsedTimeDuringShoot = elapsedTime + remainingTime;

				// default is 'normal'
				ParticleType particleType = ParticleType.normal;
				double estimatedDuration = timeBetweenShot;

				// see if we have something to fade in
				if (particleCountSinceEnable == 0 &&
					fadeInMaterial != null &&
					fadeInDuration > 0.0)
				{
					particleType = ParticleType.fadeIn;
					estimatedDuration = fadeInDuration;
				}

				// test if we will exit after all this loop
				disableAfterThisParticle = false;
				// && binds tighter than ||, so either the shot limit being reached or a pending
				// shutdown makes this the last particle.
				if (shotCountBeforeAutoPause > 0 && particleCountSinceEnable + 1 >= shotCountBeforeAutoPause ||
					this.status == ShooterStatus.waitingForShutdown)
				{
					disableAfterThisParticle = true;
					status = ShooterStatus.nominal; // cancel the ask to shutdown (it is working: we treat the particle as sub evolved)

					// see if we have something to fade out
					if (fadeOutMaterial != null && fadeOutDuration > 0.0)
					{
						particleType = ParticleType.fadeOut;
						estimatedDuration = fadeOutDuration;
					}
				}

				// make sure the particle doesn't live too short
				estimatedDuration = System.Math.Max(0.001, estimatedDuration);

				// the elapsed time
				// (caution: full duration => <= 0)
				int particleFlags = 0;
				if (subEvolve)
				{
					// The new particle is already -remainingTime old within this frame, which is
					// where sub-evolve resumes from.
					particleAge = -(float)remainingTime;
					particleFlags = this.FlagSubEvolve();
				}

				Matrix4x4 attributes = transform.localToWorldMatrix;
				float trailSpeed = speed;
				float trailTachymeter = 0.0f;
				if (emissionMethod == ShooterEmissionMethod.TrailEmission) // 'trail emission' A+B+C+D+F
				{
					// warning: -remainingTime/elapsedTime must be > 0
					float subFrameInterpolationFactor = 1.0f + (float)remainingTime / elapsedTime;
					FillMatrixForTrail(this.previousPosition, currentPosition, this.alternativeTrailAxis, elapsedTime, subFrameInterpolationFactor, ref attributes, out trailSpeed);

					// compute 'particle tachymeter' in world space
					float totalDistance = (currentPosition - previousPosition).magnitude;
					// The tachymeter is interpolated with the same factor, so particles along the
					// trail carry increasing distances.
					trailTachymeter = this.previousTachymeter + subFrameInterpolationFactor * totalDistance;
				}

				// spawn the new particle
				this.AddParticleNow(estimatedDuration, attributes, trailSpeed, -(float)remainingTime, particleFlags, 0.0f, trailTachymeter, particleType);
				subEvolvedParticleType = particleType;

				// count the particle
				particleCountSinceEnable++;

				// Schedules the next shot one lifetime after this one, which is why fade particles
				// change the spacing.
				remainingTime += estimatedDuration;

				if (disableAfterThisParticle && !subEvolve)
				{
					disableAfterThisParticle = false;
					enabled = false;
					return;
				}
			}

			// update tachymeter
			if (emissionMethod == ShooterEmissionMethod.TrailEmission) // 'trail emission' C+F
			{
				// The distance is added once per frame and wrapped by subtraction;
				// previousPosition then becomes this frame's position for the next interpolation.
				this.previousTachymeter += (currentPosition - previousPosition).magnitude;
				if (previousTachymeter > resetTachymeterEvery)
				{
					previousTachymeter -= resetTachymeterEvery;
				}

				previousPosition = currentPosition;
			}
		}

		/// <summary>
		/// Even when the time parameter is missing, the method logs the error and still marks the
		/// shooter loaded, but it adds no hook.
		/// </summary>
		protected virtual void Load(IHxFxSystem fxSystem)
		{
			hxFxSystemTimeParameter = fxSystem.GetHxFxSystemComponent<HxFxSystemAbstractTimeParameter>();
			if (hxFxSystemTimeParameter == null)
			{
				// error since there is no time rescaling units where to plug the evolver
				Diagnostics.LogError("In {0}, Unable to find component {1} in fxSystem {2}", this.name, typeof(HxFxSystemAbstractTimeParameter).ToString(), fxSystem.FxSystemName);
			}

			this.remainingTime = this.delayBeforeFirstShot;
			// An age past timeBetweenShot means that, with the normal type, sub-evolve finds no
			// live particle to re-submit.
			this.particleAge = this.timeBetweenShot + 1.0f;

			this.status = ShooterStatus.nominal;

			// commit the changes to the hook manager if we are actually enabled
			if (enabled && hxFxSystemTimeParameter != null && !InList)
			{
				hxFxSystemTimeParameter.AddHook(this);
			}

			loaded = true;
		}

		/// <summary>
		/// Implemented by subclasses to emit one particle. This class passes the lifetime, the
		/// matrix (rebuilt in trail mode), the speed, the time already run this frame, the flags,
		/// the starting age, the tachymeter and the type.
		/// </summary>
		protected abstract void AddParticleNow(double duration, Matrix4x4 localToWorldMatrix, float speed, float evolveTime, int baseParticleFlag, float startLifetime, float tachymeter, ParticleType particleType);

		protected virtual void OnEnable()
		{
			// Resetting the count lets the first shot after each enable fade in again and restarts
			// the shot limit.
			particleCountSinceEnable = 0;

			ResetSubEvolveData();

			// OnEnable can run before Start has loaded, when no time parameter exists yet; in that
			// case Load handles status and hooking.
			if (hxFxSystemTimeParameter != null)
			{
				status = ShooterStatus.nominal;
			}

			remainingTime = this.delayBeforeFirstShot;
			particleAge = this.timeBetweenShot + 1.0f;

			if (hxFxSystemTimeParameter != null && !InList)
			{
				hxFxSystemTimeParameter.AddHook(this);
			}
		}

		protected virtual void OnDisable()
		{
			// Only unhooks. The timing state is kept here and is reset by the next OnEnable.
			if (hxFxSystemTimeParameter != null)
			{
				if (InList)
				{
					hxFxSystemTimeParameter.RemoveHook(this);
				}
			}
		}

		protected void ResetSubEvolveData()
		{
			// Starting from the current position makes the first trail frame show zero
			// displacement and zero speed.
			previousPosition = transform.position;
			previousTachymeter = 0.0f;
			subEvolvedParticleType = ParticleType.normal;
			disableAfterThisParticle = false;
		}

		/// <summary>
		/// Places the matrix at the interpolated position and returns the speed as distance divided
		/// by frame time, or 0 when the frame time is 0.00001 or less. When the shooter moves, the
		/// axes are replaced by unit vectors with z along the motion, which drops the transform's
		/// scale. When it does not move, the original axes stay.
		/// </summary>
		private static void FillMatrixForTrail(Vector3 previousPosition, Vector3 currentPosition, bool alternativeTrailAxis, float thisFrameDeltaTime, float subFrameInterpolationFactor, ref Matrix4x4 localToWorldMatrix, out float speed)
		{
			Vector3 displacement = (currentPosition - previousPosition);
			float length = displacement.magnitude;
			Vector3 interpolatedPosition = Vector3.Lerp(previousPosition, currentPosition, subFrameInterpolationFactor);
			localToWorldMatrix.SetColumn(3, new Vector4(interpolatedPosition.x, interpolatedPosition.y, interpolatedPosition.z, 1.0f));

			speed = thisFrameDeltaTime > 0.00001f ? length / thisFrameDeltaTime : 0.0f;
			if (speed > 0.0f)
			{
				// compute tangent axe in the direction of the movement
				Vector3 tangentAxe = (displacement) / length;
				Vector3 transformedUp = localToWorldMatrix.MultiplyVector(
					Vector3.up).normalized;
				Vector3 transformedFront = localToWorldMatrix.MultiplyVector(
					Vector3.forward).normalized;
				Vector3 transformedRight = localToWorldMatrix.MultiplyVector(Vector3.right).normalized;

				float alignmentUp = System.Math.Abs(Vector3.Dot(transformedUp, tangentAxe));
				float alignmentFront = System.Math.Abs(Vector3.Dot(transformedFront, tangentAxe));
				float alignmentRight = System.Math.Abs(Vector3.Dot(transformedRight, tangentAxe));

				// Ties can make more than one flag true; the else-if order then prefers up, then
				// front, then right.
				bool upIsClosestToDirection = alignmentUp >= alignmentFront && alignmentUp >= alignmentRight;
				bool frontIsClosestToDirection = alignmentFront >= alignmentUp && alignmentFront >= alignmentRight;
				bool rightIsClosestToDirection = alignmentRight >= alignmentFront && alignmentRight >= alignmentUp;

				Vector3 right = Vector3.zero;
				Vector3 up = Vector3.zero;

				if (upIsClosestToDirection)
				{
					// The reference axis crossed with the direction is the other axis nearest
					// perpendicular to the motion; alternativeTrailAxis swaps which of the two
					// remaining axes is used.
					right = Vector3.Cross(tangentAxe, alternativeTrailAxis ? transformedRight : transformedFront).normalized;
					up = Vector3.Cross(right, tangentAxe).normalized;
				}
				else if (frontIsClosestToDirection)
				{
					right = Vector3.Cross(tangentAxe, alternativeTrailAxis ? transformedUp : transformedRight).normalized;
					up = Vector3.Cross(right, tangentAxe).normalized;
				}
				else if (rightIsClosestToDirection)
				{
					right = Vector3.Cross(tangentAxe, alternativeTrailAxis ? transformedFront : transformedUp).normalized;
					up = Vector3.Cross(right, tangentAxe).normalized;
				}

				localToWorldMatrix.SetColumn(0, new Vector4(right.x, right.y, right.z, 0.0f));
				localToWorldMatrix.SetColumn(1, new Vector4(up.x, up.y, up.z, 0.0f));
				localToWorldMatrix.SetColumn(2, new Vector4(tangentAxe.x, tangentAxe.y, tangentAxe.z, 0.0f));
			}

			localToWorldMatrix.SetColumn(3, new Vector4(interpolatedPosition.x, interpolatedPosition.y, interpolatedPosition.z, 1.0f));
		}

		private void Unload()
		{
			if (loaded)
			{
				if (hxFxSystemTimeParameter != null && InList)
				{
					hxFxSystemTimeParameter.RemoveHook(this);
				}

				hxFxSystemTimeParameter = null;
				remainingTime = -1000000.0;
				particleAge = 1000000.0;
				previousPosition = Vector3.zero;
				status = ShooterStatus.entry;
				particleCountSinceEnable = 0;
				frameUpdateIndex = -1;
				loaded = false;
			}

			loadCalled = false;
		}

		/// <summary>
		/// Polls once per frame until the service appears or something else has loaded the shooter,
		/// and gives up its work if the shooter is already loaded.
		/// </summary>
		private IEnumerator WaitForRendererService()
		{
			int warnIndex = 0;

			// wait for service 
			IHxFxSystem hxFxSystem = null;
			while (hxFxSystem == null && !loaded)
			{
				hxFxSystem = Services.GetService<IHxFxSystem>(this.rendererContextIndex);

				if (hxFxSystem == null)
				{
					warnIndex++;

					// Every 100 failed polls, a warning names the object's hierarchy path.
					if (warnIndex % 100 == 0)
					{
						string path = string.Empty;
						Transform ancestor = transform;
						// Builds the path from the leaf upward, so a shooter under Root/Child
						// comes out as Root/Child/Shooter.
						while (ancestor != null)
						{
							if (path != string.Empty)
							{
								path = '/' + path;
							}

							path = ancestor.gameObject.name + path;
							ancestor = ancestor.parent;
						}

						Diagnostics.LogWarning("Still waiting service {0} with context {1} by component {2} in {3} for {4} iterations.", typeof(IHxFxSystem).ToString(), RendererContext.ToString(RendererContextIndex), this.GetType().ToString(), path, warnIndex);
					}

					yield return null;
				}
			}

			if (!loaded)
			{
				Load(hxFxSystem);
				ForceUpdateNow();
			}
		}
	}
}
