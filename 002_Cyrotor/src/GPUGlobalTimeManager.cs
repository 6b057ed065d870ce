/*
 * Advances a scaled clock every frame and publishes it to shaders as one global vector; Awake
 * resolves the property id that each Update writes to.
 */
using UnityEngine;

public class GPUGlobalTimeManager : MonoBehaviour
{
	private float currentTime = 0;

	public string ShaderParameterName = "_CyrotorTime";

	public float SpeedMultiplier = 1.0f;

	private int shaderParameterId = -1;

	public void Awake()
	{
		this.shaderParameterId = Cyrotor.Unity.Graphics.HxGlobalShaderState.PropertyToId(this.ShaderParameterName);
	}

	public void Update()
	{
		// A multiplier of 2 with a 0.016 s frame adds 0.032; zero freezes the clock.
		float deltaTimeInSeconds = this.SpeedMultiplier * UnityEngine.Time.deltaTime;
		this.currentTime += deltaTimeInSeconds;
		// x carries accumulated time, y this frame's scaled delta.
		Vector4 globalTime = new Vector4(this.currentTime, deltaTimeInSeconds, 0, 0);
		Cyrotor.Unity.Graphics.HxGlobalShaderState.SetGlobalVector(this.shaderParameterId, globalTime);
	}
}
