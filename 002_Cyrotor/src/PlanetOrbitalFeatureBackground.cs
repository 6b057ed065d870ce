/*
 * Places an orbital feature on a ring around the centre of its parent and draws a radial line out
 * to it. The feature group and the host transform are both centred on the same point.
 */
using UnityEngine;

public class PlanetOrbitalFeatureBackground : GuiBehaviour
{
	public AgePrimitiveLineRadial Line;

	public AgeTransform OrbitalGroup;

	public AgePrimitiveArc Circle;

	public AgePrimitiveSector Disk;

	public void Bind(float minRadius, float maxRadius, float angle, AgeTransform host)
	{
		this.Line.Angle = angle;
		this.Line.MinRadius = minRadius;
		// Radii are in units of half the parent's size, so subtracting the group's width over the
		// parent's width shortens the line by half the group's width and ends it at the group's
		// edge.
		this.Line.MaxRadius = maxRadius - this.OrbitalGroup.Width / base.AgeTransform.Parent.Width;
		float centerX = base.AgeTransform.Parent.CenterX;
		float centerY = base.AgeTransform.Parent.CenterY;
		float radiusX = base.AgeTransform.Parent.Width * 0.5f * maxRadius;
		float radiusY = base.AgeTransform.Parent.Height * 0.5f * maxRadius;
		// The angle runs clockwise from the top: 0 degrees is straight above the centre, 90 to its
		// right. With a parent 400 wide centred at 200, maxRadius 0.5 and angle 90, X is 200 + 100
		// = 300, then 290 for a group 20 wide.
		this.OrbitalGroup.X = centerX + radiusX * Mathf.Cos((90f - angle) * Mathf.Deg2Rad);
		this.OrbitalGroup.X -= 0.5f * this.OrbitalGroup.Width;
		this.OrbitalGroup.Y = centerY - radiusY * Mathf.Sin((90f - angle) * Mathf.Deg2Rad);
		this.OrbitalGroup.Y -= 0.5f * this.OrbitalGroup.Height;
		// Centres the host on the group's centre.
		host.X = this.OrbitalGroup.X + 0.5f * this.OrbitalGroup.Width - 0.5f * host.Width;
		host.Y = this.OrbitalGroup.Y + 0.5f * this.OrbitalGroup.Height - 0.5f * host.Height;
	}
}
