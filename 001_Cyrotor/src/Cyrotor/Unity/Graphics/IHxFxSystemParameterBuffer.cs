namespace Cyrotor.Unity.Graphics
{
	using System;

	/// <summary>
	/// A buffer of system parameters of one data type, bound to the evolve passes.
	/// </summary>
	public interface IHxFxSystemParameterBuffer
	{
		Type DataType { get; }

		void Register(IHxFxSystemParameter parameter);

		void Unregister(IHxFxSystemParameter parameter);

		void UpdateDataBuffer();

		void SetBuffer(HxFxSystemManager.EvolvePart evolvePart);

		void Unload();
	}
}
