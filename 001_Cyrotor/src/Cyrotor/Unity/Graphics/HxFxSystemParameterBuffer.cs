/*
 * Keeps a fixed array of typed parameters and a CPU-writable buffer of the same length, where
 * element i holds the data of the parameter in slot i. Register gives a parameter the lowest free
 * slot from 1 up. Unregister writes the default back into that element and holds the slot back.
 * Each call to UpdateDataBuffer counts as one update: it ages the held slots, lets refreshed
 * parameters write their elements and applies the buffer. SetBuffer binds the buffer read-only to
 * an evolve pass, and Unload unregisters every parameter before releasing the buffer.
 */
namespace Cyrotor.Unity.Graphics
{
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// The slots of the system parameters of type T, bound to the evolve passes under the shader
	/// parameter's name. Slot 0 keeps the default value; a slot freed by a parameter is reused
	/// only after extraFrames more updates, since frames in flight may still read it.
	/// </summary>
	public class HxFxSystemParameterBuffer<T> : IHxFxSystemParameterBuffer where T : struct
	{
		private readonly string shaderParameter;
		private readonly int shaderParameterId;
		private readonly uint extraFrames;
		private readonly T defaultValue;
		private readonly IHxFxSystem hxFxSystemManager;
		private readonly bool verbose;
		private readonly HxFxSystemParameter<T>[] parameters;
		/// <summary>
		/// Slots held back after Unregister, each paired with the last update count during which it
		/// is still held; UpdateDataBuffer drops an entry once updateCount passes that value. With
		/// extraFrames 2 and updateCount 5 at release, the entry holds 7, survives the updates that
		/// make the count 6 and 7, and is dropped by the one that makes it 8.
		/// </summary>
		private readonly List<KeyValuePair<int, uint>> releasedSlots = new List<KeyValuePair<int, uint>>();
		private HxFxRWBuffer<T> buffer;
		private uint updateCount;

		public HxFxSystemParameterBuffer(string shaderParameter, uint size, uint extraFrames, T defaultValue, IHxFxSystem hxFxSystemManager, HxFxRwBufferOption option, bool verbose)
		{
			this.shaderParameter = shaderParameter;
			this.shaderParameterId = HxFxSystemManager.EvolvePart.GetStringId(shaderParameter);
			this.extraFrames = extraFrames;
			this.defaultValue = defaultValue;
			this.hxFxSystemManager = hxFxSystemManager;
			this.verbose = verbose;
			this.parameters = new HxFxSystemParameter<T>[size];
			// CPUWritable is always added to the caller's options, because Unregister and
			// UpdateDataBuffer write WriteContent from the CPU; every element starts at
			// defaultValue.
			this.buffer = new HxFxRWBuffer<T>(shaderParameter, (int)size, defaultValue, option | HxFxRwBufferOption.CPUWritable);
			this.buffer.Create(true);
		}

		public Type DataType
		{
			get
			{
				return typeof(T);
			}
		}

		/// <summary>
		/// The buffer that holds the slots' data, as the shaders read it.
		/// </summary>
		public HxFxRWBuffer<T> DataComputeBuffer
		{
			get
			{
				return this.buffer;
			}
		}

		/// <summary>
		/// The number of slots, slot 0 included.
		/// </summary>
		public int Count
		{
			get
			{
				return this.parameters.Length;
			}
		}

		public HxFxSystemParameter<T>[] RegisteredParameters
		{
			get
			{
				return this.parameters;
			}
		}

		public void Register(IHxFxSystemParameter parameter)
		{
			HxFxSystemParameter<T> typedParameter = parameter as HxFxSystemParameter<T>;
			if (typedParameter == null)
			{
				throw new ArgumentException("The parameter does not hold " + typeof(T), "parameter");
			}

			// Starting at 1 leaves slot 0 with the default. When every slot is taken or held back,
			// only an error is logged and the parameter gets no container.
			for (int index = 1; index < this.parameters.Length; index++)
			{
				if (this.parameters[index] == null && !this.IsReleasedSlot(index))
				{
					this.parameters[index] = typedParameter;
					((IHxFxSystemParameter)typedParameter).SetContainer(this, index);
					if (this.verbose)
					{
						Diagnostics.Log("{0}: slot {1} given to {2}.", this.shaderParameter, index, typedParameter.GetType());
					}

					return;
				}
			}

			Diagnostics.LogError("{0}: no free slot among {1}.", this.shaderParameter, this.parameters.Length);
		}

		public void Unregister(IHxFxSystemParameter parameter)
		{
			int index = parameter.Index;
			if (index >= 0 && index < this.parameters.Length && this.parameters[index] == parameter)
			{
				this.parameters[index] = null;
				this.buffer.WriteContent[index] = this.defaultValue;
				this.releasedSlots.Add(new KeyValuePair<int, uint>(index, this.updateCount + this.extraFrames));
				parameter.SetContainer(null, 0);
			}
		}

		public void UpdateDataBuffer()
		{
			this.updateCount++;
			// Expiry runs before the writes, so a slot whose hold ends on this update can be
			// handed out by the next Register.
			this.releasedSlots.RemoveAll(slot => slot.Value < this.updateCount);
			T[] data = this.buffer.WriteContent;
			for (int index = 0; index < this.parameters.Length; index++)
			{
				HxFxSystemParameter<T> parameter = this.parameters[index];
				// Only parameters that ask for a refresh, or that refresh each frame, write their
				// element, directly through the ref into the array. The request flag is cleared
				// first, so a one-shot refresh writes once.
				if (parameter != null && (parameter.RefreshRequested || parameter.RefreshType == HxFxSystemParameterRefreshType.EachFrame))
				{
					parameter.RefreshRequested = false;
					parameter.SetData(ref data[index], this.hxFxSystemManager);
				}
			}

			this.buffer.Apply();
		}

		public void SetBuffer(HxFxSystemManager.EvolvePart evolvePart)
		{
			evolvePart.SetFrontBuffer(this.shaderParameterId, this.shaderParameter, this.buffer, HxFxSystemManager.EvolvePart.SetUniformOptions.gpuReadonly);
		}

		public void Unload()
		{
			for (int index = 0; index < this.parameters.Length; index++)
			{
				if (this.parameters[index] != null)
				{
					this.Unregister(this.parameters[index]);
				}
			}

			this.buffer.Release();
		}

		private bool IsReleasedSlot(int index)
		{
			return this.releasedSlots.Exists(slot => slot.Key == index);
		}
	}
}
