/*
 * In play mode, delays the global illumination capture until the planetoid renderer service in the
 * configured context has been present for more than one frame and for longer than
 * delayBeforeShoot. Outside play mode it is ready at once.
 */
using System;
using Cyrotor.Unity.Graphics;
using UnityEngine;

public class GlobalIlluminationComputerEncounter : GlobalIlluminationComputer
{
	[SerializeField]
	[HideInInspector]
	private int rendererContextIndex = 2;

	[SerializeField]
	private float delayBeforeShoot;

	[NonSerialized]
	private int frameCountWithRendererServiceReady;

	[NonSerialized]
	private float timeWithRendererServiceReady;

	public int RendererContextIndex
	{
		get
		{
			return this.rendererContextIndex;
		}
		set
		{
			this.rendererContextIndex = value;
		}
	}

	/// <summary>
	/// The counters only grow while the service exists. With a delay of 0.5 at 60 fps, about 31
	/// frames pass before the capture.
	/// </summary>
	protected override bool ReadyToShoot()
	{
		if (!Application.isPlaying)
		{
			return true;
		}
		IPlanetoidRendererService planetoidRendererService = Services.GetService<IPlanetoidRendererService>(this.rendererContextIndex);
		if (planetoidRendererService != null)
		{
			this.frameCountWithRendererServiceReady++;
			this.timeWithRendererServiceReady += Time.deltaTime;
		}
		return this.frameCountWithRendererServiceReady > 1 && this.timeWithRendererServiceReady > this.delayBeforeShoot;
	}
}
