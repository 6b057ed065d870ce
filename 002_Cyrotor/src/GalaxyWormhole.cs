/*
 * Draws a wormhole as a white line between the galaxy positions of its link's two end nodes, and
 * each Refresh puts the line's endpoints back on those positions so it follows the nodes.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using UnityEngine;

public class GalaxyWormhole : GalaxyLink
{
	[SerializeField]
	private int materialType;
	[SerializeField]
	private float width = 0.1f;

	public override IEnumerator Ignite(IGameEntity gameEntity)
	{
		yield return base.Ignite(gameEntity);
		if (this.LineRendererService != null)
		{
			var position0 = this.Link.ExtremityNode1.GalaxyPosition;
			var position1 = this.Link.ExtremityNode2.GalaxyPosition;
			SetLineToRender(this.LineRendererService.CreateLine(position0, position1, width,
				new Color32(255, 255, 255, 255), new Color32(255, 255, 255, 255), materialType));
		}
		this.Refresh();
	}

	protected override void Refresh()
	{
		// The base refresh runs first; the endpoints are rewritten only when Line is non-null.
		base.Refresh();
		if (this.Line != null)
		{
			var position0 = this.Link.ExtremityNode1.GalaxyPosition;
			var position1 = this.Link.ExtremityNode2.GalaxyPosition;
			var line = this.Line;
			line.Position0 = position0;
			line.Position1 = position1;
		}
	}
}
