/*
 * Serializable settings for one procedural draw: the material whose passes are drawn, the mesh
 * topology, and the camera event at which the command buffer runs. It also holds how many vertices
 * to draw per data element (frequency) and how many instances to draw. The constructor does not
 * set identifier, so objects built in code keep an empty identifier.
 */
using System;
using Cyrotor;
using Cyrotor.Unity.Graphics;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Describe the render passes needed to use instanced geometry on the GPU.
/// </summary>
[Serializable]
public class ProceduralGeometryMaterial
{
	#region Fields
	[SerializeField]
	private Material material;

	[SerializeField]
	private MeshTopology topology;

	[SerializeField]
	private CameraEvent cameraEvent = CameraEvent.AfterForwardOpaque;

	/// <summary>
	/// Not serialized, so it is null after deserialization and is rebuilt from identifier on first
	/// access to IdentifierToken.
	/// </summary>
	[NonSerialized]
	private StaticString identifierToken;

	[SerializeField]
	private string identifier = string.Empty;
	#endregion

	#region Serializable Fields
	[SerializeField]
	private uint frequency = 1;

	[SerializeField]
	private uint instanceCount = 1;
	#endregion

	#region Constructors
	public ProceduralGeometryMaterial(Material material, MeshTopology topology, uint frequency, uint instanceCount, CameraEvent cameraEvent)
	{
		this.material = material;
		this.topology = topology;
		this.frequency = frequency;
		this.instanceCount = instanceCount;
		this.cameraEvent = cameraEvent;
	}
	#endregion

	#region Properties
	public string Identifier
	{
		get
		{
			return this.identifier;
		}
	}

	public StaticString IdentifierToken
	{
		get
		{
			// Created on first access and cached, so the token always reflects identifier as it
			// was at that moment.
			if (this.identifierToken == null)
			{
				this.identifierToken = new StaticString(this.identifier);
			}
			return this.identifierToken;
		}
	}
	#endregion

	#region Properties
	public Material Material
	{
		get
		{
			return this.material;
		}
	}

	public MeshTopology Topology
	{
		get
		{
			return this.topology;
		}
	}

	public CameraEvent CameraEvent
	{
		get
		{
			return this.cameraEvent;
		}
	}

	public uint Frequency
	{
		get
		{
			return this.frequency;
		}
	}

	public uint InstanceCount
	{
		get
		{
			return this.instanceCount;
		}
	}
	#endregion
}
