/*
 * Holds the data for one quad primitive: position, two axes, size, color, material type, atlas
 * element and layer. It also holds a visibility flag and an internal index that start as false and
 * -1 and are read and written from outside. Init refreshes the drawing data but leaves the layer,
 * visibility and internal index unchanged, and only SetLayerIndex changes the layer.
 */
using Cyrotor.Unity.Graphics;
using System;
using UnityEngine;

public class QuadToRender
{
	public QuadToRender(Vector3 position, Vector3 axis, Vector3 orthogonalAxis, Vector2 size, Color32 color, int materialType, IAtlasElement atlasElement, PrimitiveLayer.Index layerIndex)
	{
		this.Position = position;
		this.Axis = axis;
		this.OrthogonalAxis = orthogonalAxis;
		this.Size = size;
		this.Color = color;
		this.MaterialType = materialType;
		this.AtlasElement = atlasElement;
		this.layerIndex = layerIndex;
	}

	public bool Visible
	{
		get
		{
			return this.visible;
		}
		set
		{
			this.visible = value;
		}
	}

	public PrimitiveLayer.Index LayerIndex
	{
		get
		{
			return this.layerIndex;
		}
	}

	public int InternalIndex
	{
		get
		{
			return this.internalIndex;
		}
		set
		{
			this.internalIndex = value;
		}
	}

	/// <summary>
	/// Derived from LayerIndex on every read, so it follows SetLayerIndex.
	/// </summary>
	public PrimitiveLayer.Mask LayerMask
	{
		get
		{
			return PrimitiveLayer.IndexToMask(this.LayerIndex);
		}
	}

	public void Init(Vector3 position, Vector3 axis, Vector3 orthogonalAxis, Vector2 size, Color32 color, int materialType, IAtlasElement atlasElement)
	{
		this.Position = position;
		this.Axis = axis;
		this.OrthogonalAxis = orthogonalAxis;
		this.Size = size;
		this.Color = color;
		this.MaterialType = materialType;
		this.AtlasElement = atlasElement;
	}

	public void SetLayerIndex(PrimitiveLayer.Index layerIndex)
	{
		this.layerIndex = layerIndex;
	}

	public int MaterialType;

	public IAtlasElement AtlasElement;

	public Vector3 Position;

	public Vector3 Axis;

	public Vector3 OrthogonalAxis;

	public Vector2 Size;

	public Color32 Color;

	private PrimitiveLayer.Index layerIndex;

	private bool visible;

	private int internalIndex = -1;

	public delegate void OnPreRenderHookDelegate(Camera camera);
}
