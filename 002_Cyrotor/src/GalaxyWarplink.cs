/*
 * Draws a warp link as one white line between the galaxy positions of its two end nodes, created
 * after the base ignite; without a line renderer service no line is made, but Refresh still runs.
 */
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using UnityEngine;

public class GalaxyWarplink : GalaxyLink
{
	[SerializeField]
	private int materialType;
	[SerializeField]
	private float width = 0.1f;

	public override IEnumerator Ignite(IGameEntity gameEntity)
	{
		yield return base.Ignite(gameEntity);
		var position0 = Link.ExtremityNode1.GalaxyPosition;
		var position1 = Link.ExtremityNode2.GalaxyPosition;
		if (this.LineRendererService != null)
		{
			SetLineToRender(this.LineRendererService.CreateLine(position0, position1, width,
				new Color32(255, 255, 255, 255), new Color32(255, 255, 255, 255), materialType));
		}
		this.Refresh();
	}
}
