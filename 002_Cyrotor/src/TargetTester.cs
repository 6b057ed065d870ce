/*
 * Moves the HxFxCollider on the same object by its own Speed each frame, using the delta time of a
 * time parameter from the renderer service, and pulls that Speed toward moves made by other code.
 * Update does nothing until the service is found, either in Start or by a coroutine that polls it
 * every frame.
 */
using UnityEngine;
using System;
using System.Collections;
using Cyrotor.Unity.Graphics;

[ExecuteInEditMode]
public class TargetTester : MonoBehaviour
{
	private HxFxCollider					target;
	private Vector3							galaxyTargetPosition;
	private HxFxSystemAbstractTimeParameter	hxFxSystemTimeParameter;

	[SerializeField]
	private int					rendererContextIndex = 1;

	[SerializeField]
	private float				maxSpeed = 2.0f;

	public										TargetTester()
	{
	}

	public void									Start()
	{
		this.target = this.GetComponent<HxFxCollider>();
		if (this.target == null)
		{
			// Disabling stops Update from running, but the service lookup below still runs.
			this.enabled = false;
		}
		else
		{
			this.galaxyTargetPosition = this.target.transform.position;
		}

		IHxFxSystem fxSystem = Services.GetService<IHxFxSystem>(this.rendererContextIndex);
		if (fxSystem != null)
		{
			this.Load(fxSystem);
		}
		else
		{
			this.StartCoroutine(this.WaitForRendererService());
		}

	}

	public void									Update()
	{
		if (this.hxFxSystemTimeParameter == null)
		{
			return;
		}

		float	speedMag = this.target.Speed.magnitude;

		// Scales the speed down to maxSpeed: Speed (3,0,4) with maxSpeed 2 becomes (1.2,0,1.6).
		if (speedMag > this.maxSpeed)
		{
			this.target.Speed *= this.maxSpeed / speedMag;
		}

		// An unchanged position since the last frame means nothing else moved the target, so it
		// advances by Speed times delta time.
		if (this.target.transform.position == this.galaxyTargetPosition)
		{
			// no warping taking place
			this.target.transform.position += this.target.Speed * this.hxFxSystemTimeParameter.CurrentDeltaTime;
		}
		else if (this.hxFxSystemTimeParameter.CurrentDeltaTime > 0f)
		{
			// The observed displacement gives a new speed, blended in with factor min(1, 4 times
			// delta time); a delta of 0.1 gives 0.4.
			Vector3	newSpeed = (this.target.transform.position - this.galaxyTargetPosition) / this.hxFxSystemTimeParameter.CurrentDeltaTime;

			float step = 4f;
			float fstep = System.Math.Min(1f, step * this.hxFxSystemTimeParameter.CurrentDeltaTime);

			this.target.Speed = Vector3.Lerp(this.target.Speed, newSpeed, fstep);
		}

		this.galaxyTargetPosition = this.target.transform.position;
	}

	private void								Load(IHxFxSystem fxSystem)
	{
		this.hxFxSystemTimeParameter = fxSystem.GetHxFxSystemComponent<HxFxSystemAbstractTimeParameter>();
	}

	private IEnumerator							WaitForRendererService()
	{
		int warnIndex = 0;
		int warnLoopWarning = 100;
		IHxFxSystem fxSystem = null;
		while (fxSystem == null)
		{
			fxSystem = Services.GetService<IHxFxSystem>(this.rendererContextIndex);
			if (fxSystem == null)
			{
				warnIndex++;
				// A warning is logged after 100, 200, 400, 800 and so on failed polls, since the
				// interval doubles each time.
				if (warnIndex % warnLoopWarning == 0)
				{
					warnLoopWarning *= 2;
					Cyrotor.Diagnostics.LogWarning("Still waiting service {0} with context {1} by component {2} in {3} for {4} iterations.", typeof(IHxFxSystem).ToString(), RendererContext.ToString(this.rendererContextIndex), this.GetType().ToString(), this.gameObject.name, warnIndex);
				}

				yield return null;
			}
		}

		this.Load(fxSystem);
	}
}
