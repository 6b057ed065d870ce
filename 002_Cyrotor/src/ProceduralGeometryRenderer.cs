/*
 * Collects elements of T on the CPU each frame and draws them with one DrawProcedural per material
 * pass, recorded in a CommandBuffer attached to a camera at the material's camera event. A frame
 * runs Open, which empties the storage, then Write calls fill it. CloseAndRender then invokes the
 * registered writers, uploads the storage to a GPU buffer and re-records the command buffer. The
 * camera executes that buffer at its event until the next CloseAndRender, and Release detaches it
 * and frees the GPU resources.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Graphics;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Renders a VERY simple geometry multiple times using one draw call on the GPU. Instanced properties can be sent through the compute buffer.
/// </summary>
public class ProceduralGeometryRenderer<T> : IProceduralGeometryRenderer
	where T : struct
{
	#region Static Fields
	/// <summary>
	/// A generic class has its own static fields for each T, so these ids are resolved once per
	/// element type.
	/// </summary>
	private static int dataBufferShaderPropertyId = Shader.PropertyToID("_ProceduralGeometryBuffer");
	private static int frequencyShaderPropertyId = Shader.PropertyToID("_ProceduralGeometryFrequency");
	private static int instanceCountShaderPropertyId = Shader.PropertyToID("_ProceduralGeometryInstanceCount");
	#endregion

	#region Fields
	private readonly ProceduralGeometryMaterial material;
	/// <summary>
	/// This is a mutable struct in a non-readonly field, so its methods change the field in place.
	/// Marking the field readonly, or copying it to a local, would make Add and Clear act on a
	/// copy.
	/// </summary>
	private SystemLinearStorage<T> data = new SystemLinearStorage<T>(32);
	private bool opened = true;
	private readonly MaterialPropertyBlock propertyBlock;
	private List<ProceduralGeometryWriter<T>> writers = new List<ProceduralGeometryWriter<T>>();
	private Cyrotor.Unity.Graphics.HxFxRWBuffer<T> computeBuffer;
	private readonly Camera camera;

	private CommandBuffer commandBuffer;
	private CameraEvent currentCameraEvent;
	#endregion

	#region Constructors
	public ProceduralGeometryRenderer(ProceduralGeometryMaterial material, MaterialPropertyBlock propertyBlock, Camera camera)
	{
		this.material = material;
		this.commandBuffer = new CommandBuffer();
		this.commandBuffer.name = string.Format("ProceduralGeometryRenderer {0}", material.Identifier);
		if (propertyBlock != null)
		{
			this.propertyBlock = propertyBlock;
		}
		else
		{
			this.propertyBlock = new MaterialPropertyBlock();
		}
		// Written once here. If the caller passed its own block, these values are set in that
		// block.
		this.propertyBlock.SetFloat(frequencyShaderPropertyId, material.Frequency);
		this.propertyBlock.SetFloat(instanceCountShaderPropertyId, material.InstanceCount);

		this.camera = camera;
		this.currentCameraEvent = material.CameraEvent;
		this.camera.AddCommandBuffer(material.CameraEvent, commandBuffer);

	}
	#endregion

	#region I Procedural Geometry Renderer members
	public bool Opened
	{
		get
		{
			return this.opened;
		}
	}

	public void Release()
	{
		this.camera.RemoveCommandBuffer(this.currentCameraEvent, commandBuffer);
		if (this.computeBuffer != null)
		{
			this.computeBuffer.Release();
			this.computeBuffer = null;
		}
		this.commandBuffer.Release();
	}

	public void Open()
	{
		this.opened = true;

		this.data.Clear();
	}

	public void CloseAndRender()
	{
		// Writers run first so their Write calls land in the frame being closed.
		this.InvokeWriters();
		this.opened = false;

		// The buffer is cleared every time, so a frame with no data draws nothing.
		this.commandBuffer.Clear();
		if (data.Size != 0)
		{
			// Sized to the storage capacity rather than its size, because StreamToVideo uploads
			// the whole array.
			this.ReserveComputeBuffer(data.Capacity);
			data.StreamToVideo(computeBuffer);

			computeBuffer.AddToMaterialPropertyBlock(dataBufferShaderPropertyId, this.propertyBlock);

			int passCount = material.Material.passCount;
			for (int i = 0; i < passCount; i++)
			{
				// The vertex count is the element count times frequency. Example: 100 elements
				// with frequency 6 draw 600 vertices for each of InstanceCount instances.
				this.commandBuffer.DrawProcedural(Matrix4x4.identity, material.Material, i, material.Topology, data.Size * (int)this.material.Frequency, (int)this.material.InstanceCount, this.propertyBlock);
			}
		}
	}

	public void Write(T element)
	{
		data.Add(element);
	}

	public void Write(T[] elements)
	{
		data.AddRange(elements);
	}

	public void RegisterWriter(ProceduralGeometryWriter<T> writer)
	{
		this.writers.Add(writer);
	}

	public void UnRegisterWriter(ProceduralGeometryWriter<T> writer)
	{
		this.writers.Remove(writer);
	}
	#endregion

	#region Methods
	private void InvokeWriters()
	{
		for (int i = 0; i < this.writers.Count; i++)
		{
			this.writers[i].Invoke(this);
		}
	}

	private void ReserveComputeBuffer(int count)
	{
		// The buffer only grows: a smaller request keeps the existing buffer, which is recreated
		// only when storage capacity exceeds it.
		if (this.computeBuffer != null && count > this.computeBuffer.Size)
		{
			// A reallocation of the video memory buffer is needed.
			this.computeBuffer.Release();
			this.computeBuffer = null;
		}

		if (this.computeBuffer == null)
		{
			string name = this.material.Identifier + "ProceduralGeometryBuffer";
			this.computeBuffer = new Cyrotor.Unity.Graphics.HxFxRWBuffer<T>(name, count, new T(), Cyrotor.Unity.Graphics.HxFxRwBufferOption.Counter | Cyrotor.Unity.Graphics.HxFxRwBufferOption.Keep, 64);
			this.computeBuffer.Create(true);
		}
	}
	#endregion

	#region Nested types
	private struct SystemLinearStorage<DataType>
		where DataType : struct
	{
		#region Fields
		private DataType[] storage;
		private int size;
		#endregion

		#region Constructors
		public SystemLinearStorage(int capacity)
		{
			this.storage = new DataType[capacity];
			this.size = 0;
		}
		#endregion

		#region Properties
		public int Capacity
		{
			get
			{
				return this.storage.Length;
			}
		}

		public int Size
		{
			get
			{
				return this.size;
			}
		}
		#endregion

		#region Methods
		public void Add(DataType item)
		{
			this.GrowFor(1);
			this.storage[this.size] = item;
			++this.size;
		}

		public void AddRange(DataType[] items)
		{
			this.GrowFor(items.Length);

			for (int i = 0; i < items.Length; ++i)
			{
				this.storage[this.size + i] = items[i];
			}

			this.size += items.Length;
		}

		/// <summary>
		/// The array and its contents are kept and only size is reset, so elements past size are
		/// still uploaded by StreamToVideo.
		/// </summary>
		public void Clear()
		{
			this.size = 0;
		}

		public void StreamToVideo(Cyrotor.Unity.Graphics.HxFxRWBuffer<DataType> computeBuffer)
		{
			computeBuffer.SetData(this.storage);
		}

		private void Reserve(int capacity)
		{
			if (capacity > this.Capacity)
			{
				Array.Resize(ref this.storage, capacity);
			}
		}

		private void GrowFor(int itemCount)
		{
			int neededCapacity = this.size + itemCount;

			if (neededCapacity > this.Capacity)
			{
				// Capacity at least doubles. Example: Add to a full capacity of 32 gives max(64,
				// 33) = 64, and AddRange of 100 items at size 10 gives max(64, 110) = 110.
				int nc = System.Math.Max(this.Capacity * 2, neededCapacity);
				this.Reserve(nc);
			}
		}
		#endregion
	}
	#endregion
}
