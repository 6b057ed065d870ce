/*
 * Shows a special node in the galaxy view with an extra body object chosen by the entity mapping
 * service. Ignite requires the bound node to be a SpecialNode and then builds the body; each later
 * exploration update swaps the body only when the mapped prefab changes.
 */
using Cyrotor.Unity.Framework;
using System;
using System.Collections;
using UnityEngine;

public class GalaxySpecialNode : GalaxyNode, IComparable, IComparable<GalaxySpecialNode>
{
	private GameObject nodeTypePrefab;

	private GameObject nodeTypeObject;

	public SpecialNode SpecialNode
	{
		get
		{
			return base.Node as SpecialNode;
		}
	}

	public override IEnumerator Ignite(IGameEntity gameEntity)
	{
		yield return base.Ignite(gameEntity);
		if (this.SpecialNode == null)
		{
			throw new InvalidOperationException("The game entity is not a SpecialNode.");
		}
		this.UpdateVisualAccordingToExploration();
		yield break;
	}

	public int CompareTo(object obj)
	{
		return this.CompareTo((GalaxySpecialNode)obj);
	}

	/// <summary>
	/// Unbound nodes sort after bound ones and two unbound nodes compare equal; otherwise the GUID
	/// order decides.
	/// </summary>
	public int CompareTo(GalaxySpecialNode other)
	{
		if (this.SpecialNode == null && other.SpecialNode == null)
		{
			return 0;
		}
		if (this.SpecialNode == null)
		{
			return 1;
		}
		if (other.SpecialNode == null)
		{
			return -1;
		}
		return this.SpecialNode.GUID.CompareTo(other.SpecialNode.GUID);
	}

	protected override void UpdateVisualAccordingToExploration()
	{
		base.UpdateVisualAccordingToExploration();
		IGalaxyEntityMappingService galaxyEntityMappingService = Services.GetService<IGalaxyEntityMappingService>();
		Game.AssertNotNull(galaxyEntityMappingService);
		GameObject prefab = galaxyEntityMappingService.GetPrefab(base.Node, "ClassSpecialNode.Body", null);
		// The same prefab keeps the current instance. A different one, including null, first
		// destroys the old body, and null then leaves the node without one.
		if (prefab == this.nodeTypePrefab)
		{
			return;
		}
		if (this.nodeTypePrefab != null)
		{
			View.AssertNotNull(this.nodeTypeObject);
			UnityEngine.Object.DestroyImmediate(this.nodeTypeObject);
			this.nodeTypeObject = null;
			this.nodeTypePrefab = null;
		}
		if (prefab == null)
		{
			return;
		}
		this.nodeTypePrefab = prefab;
		this.nodeTypeObject = UnityEngine.Object.Instantiate(this.nodeTypePrefab);
		Game.AssertNotNull(this.nodeTypeObject);
		this.nodeTypeObject.name = galaxyEntityMappingService.LastInstanciedObjectAssetName;
		// The body is parented at the node's local origin with unit scale, then the node is moved
		// back onto its galaxy position.
		this.nodeTypeObject.transform.parent = base.transform;
		this.nodeTypeObject.transform.localPosition = Vector3.zero;
		this.nodeTypeObject.transform.localScale = Vector3.one;
		base.transform.position = base.Node.GalaxyPosition;
	}
}
