namespace Cyrotor.Unity.Graphics
{
	using System;

	/// <summary>
	/// What a system component takes part in, as its ComputeNeededFlags answers: CPU-added
	/// particles, the animation value tables, or a parameter buffer.
	/// </summary>
	[Flags]
	public enum HxFxEvolverNeededFlags
	{
		None = 0,
		CPUParticle = 1 << 0,
		AnimationSettingsParameters = 1 << 1,
		ParameterBuffer = 1 << 3,
	}
}
