/*
 * Supplies the time used by HxFx effects. Under a GalaxyEncounter parent, time follows the
 * encounter's CurrentTime and the delta is the change since the previous fill. Without one, time
 * advances by the smoothed frame delta scaled by TimeFactor, and debug keys can scale, reset or
 * freeze it.
 */
using Cyrotor;
using Cyrotor.Unity.Graphics;
using UnityEngine;
using Diagnostics = Cyrotor.Diagnostics;

public class HxFxSystemTimeParameterEncounter : HxFxSystemAbstractTimeParameter
{
	public float TimeFactor = 1f;

    public bool AllowDebug;

	public bool Freezed;

	private double previousTime;

	private GalaxyEncounter encounter;

	/// <summary>
	/// Keys act only when AllowDebug is on and no encounter was found. Plus multiplies by 1.1 and
	/// minus by 0.9, so one press of each gives 0.99 rather than 1; keypad multiply resets to 1.
	/// </summary>
	public void Update()
	{
		if (this.AllowDebug && this.encounter == null)
		{
			if (Input.GetKeyDown(KeyCode.Plus) || Input.GetKeyDown(KeyCode.KeypadPlus))
			{
				this.TimeFactor *= 1.1f;
				Diagnostics.Log("TimeFactor is now {0}", new object[]
				{
					this.TimeFactor
				});
			}
			if (Input.GetKeyDown(KeyCode.Minus) || Input.GetKeyDown(KeyCode.KeypadMinus))
			{
				this.TimeFactor *= 0.9f;
				Diagnostics.Log("TimeFactor is now {0}", new object[]
				{
					this.TimeFactor
				});
			}
			if (Input.GetKeyDown(KeyCode.KeypadMultiply))
			{
				this.TimeFactor = 1f;
				Diagnostics.Log("TimeFactor is now {0}", new object[]
				{
					this.TimeFactor
				});
			}
			if (Input.GetKeyDown(KeyCode.Pause))
			{
				this.Freezed = !this.Freezed;
				if (this.Freezed)
				{
					Diagnostics.Log("HxFx is Freezed");
				}
				else
				{
					Diagnostics.Log("HxFx is Resumed");
				}
			}
		}
	}

	/// <summary>
	/// Current and previous time both start at the encounter's time, so the first delta counts only
	/// the time passed since loading.
	/// </summary>
	public override void Load(IHxFxSystem hxFxSystemManager)
	{
		base.Load(hxFxSystemManager);
		this.encounter = base.GetComponentInParent<GalaxyEncounter>();
		if (this.encounter != null)
		{
			this.currentTime = this.encounter.CurrentTime;
			this.previousTime = this.encounter.CurrentTime;
		}
		else
		{
			Diagnostics.Log("In {0} Unable to find a component [{1}] in hierarchy.", new object[]
			{
				base.name,
				typeof(GalaxyEncounter).ToString()
			});
		}
	}

	/// <summary>
	/// With an encounter, readings of 10.0 and then 10.25 give a delta of 0.25. Without one,
	/// freezing makes the delta zero, so currentTime stops advancing.
	/// </summary>
	protected override void FillCurrentTimeAndDeltaTime(ref double currentTime, ref float deltaTime)
	{
		if (this.encounter != null)
		{
			double encounterTime = this.encounter.CurrentTime;
			deltaTime = (float)(encounterTime - this.previousTime);
			currentTime = encounterTime;
			this.previousTime = encounterTime;
		}
		else
		{
			float smoothDeltaTime = !this.Freezed ? Time.smoothDeltaTime : 0f;
			deltaTime = this.TimeFactor * smoothDeltaTime;
			currentTime = currentTime + deltaTime;
        }
    }
}
