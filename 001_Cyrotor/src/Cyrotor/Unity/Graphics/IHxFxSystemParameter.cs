namespace Cyrotor.Unity.Graphics
{
	using System;

	/// <summary>
	/// An object's data in a system parameter buffer: the buffer of its data type gives it a slot.
	/// </summary>
	public interface IHxFxSystemParameter
	{
		Type DataType { get; }

		int Index { get; }

		IHxFxSystemParameterBuffer Container { get; }

		/// <summary>
		/// Called by the buffer with its slot when the parameter registers, and with null when it
		/// leaves.
		/// </summary>
		void SetContainer(IHxFxSystemParameterBuffer container, int index);
	}
}
