/*
 * Draws one link between two technology nodes on a radial tree, using one of two shapes built from
 * the same four primitives. BindCostReductionLine builds a radial, arc, radial path and passes its
 * corner points to the TechnologyLinkSpark, so that Animate can run a spark along it.
 * BindExclusionLine draws a split arc at one radius with a short tick across its middle, and hides
 * the spark. Each bind stores the link through Bind. Animate reads that link's SubCategory, so one
 * of the bind methods must run before it.
 */
#define ENABLE_DIAGNOSTICS
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class TechnologyLinkItem2 : GuiBehaviour
{
	/// <summary>
	/// Radial inset applied wherever a line meets a node's radius, so the line end stays off the
	/// node itself.
	/// </summary>
	public const float TechnologyBorderRadius = 0.023529412f;

	public const float ExclusionEdgeRadius = 8f;

	public const float StandardLineThickness = 1.7f;

	public const float ExclusionLineThickness = 2.2f;

	public AgePrimitiveLineRadial Line1;

	public AgePrimitiveLineRadial Line2;

	public AgePrimitiveArc Arc1;

	public AgePrimitiveArc Arc2;

	public TechnologyLinkSpark Spark;

	public GuiTechnologyLink2 GuiTechnologyLink
	{
		get;
		private set;
	}

	public void BindCostReductionLine(GuiTechnologyLink2 guiTechnologyLink, float minRadius, float maxRadius, float firstAngle, float secondAngle, float interradius, GuiValueController zoomController)
	{
		this.Bind(guiTechnologyLink, zoomController);
		this.Arc2.AgeTransform.Visible = false;
		this.Line2.AgeTransform.Visible = true;
		this.Line1.Thickness = 1.7f;
		this.Line2.Thickness = 1.7f;
		Color color = this.GuiTechnologyLink.Color;
		this.Line1.TintColor = color;
		this.Line2.TintColor = color;
		this.Arc1.TintColor = color;
		// Nodes on different rings: the path goes out from minRadius to an arc just short of the
		// midway ring, along that arc, then out to maxRadius. For example, min 0.4, max 0.6 and
		// interradius 0.06 give arcRadius 0.49, Line1 from 0.4235 to 0.49 and Line2 from 0.49 to
		// 0.5765.
		if (minRadius != maxRadius)
		{
			float arcRadius = 0.5f * (minRadius + maxRadius) - 0.16666666f * interradius;
			this.Line1.Angle = firstAngle;
			this.Line1.MinRadius = minRadius + 0.023529412f;
			this.Line1.MaxRadius = arcRadius;
			this.Arc1.MinAngle = Mathf.Min(firstAngle, secondAngle);
			this.Arc1.MaxAngle = Mathf.Max(firstAngle, secondAngle);
			this.Arc1.Radius = arcRadius;
			this.Line2.Angle = secondAngle;
			this.Line2.MinRadius = arcRadius;
			this.Line2.MaxRadius = maxRadius - 0.023529412f;
		}
		else
		{
			// Nodes on the same ring: both lines drop inward to an arc a third of the ring spacing
			// below it. For example, radius 0.5 and interradius 0.3 give arcRadius 0.4, with both
			// lines spanning 0.4 to 0.4765. Arc1 takes the two angles in the order given.
			float arcRadius = minRadius - 0.3333333f * interradius;
			this.Line1.Angle = firstAngle;
			this.Line1.MinRadius = arcRadius;
			this.Line1.MaxRadius = minRadius - 0.023529412f;
			this.Arc1.MinAngle = firstAngle;
			this.Arc1.MaxAngle = secondAngle;
			this.Arc1.Radius = arcRadius;
			this.Line2.Angle = secondAngle;
			this.Line2.MinRadius = arcRadius;
			this.Line2.MaxRadius = minRadius - 0.023529412f;
		}
		// Four spark waypoints: first node end, first corner, second corner, second node end. The
		// ternaries pick the node-side end of Line1 in each branch, because in the same-ring case
		// the node end is MaxRadius. This way the spark always starts at the first node.
		float[] angles = new float[4];
		float[] radiuses = new float[4];
		angles[0] = this.Line1.Angle;
		radiuses[0] = (minRadius != maxRadius) ? this.Line1.MinRadius : this.Line1.MaxRadius;
		angles[1] = this.Line1.Angle;
		radiuses[1] = (minRadius != maxRadius) ? this.Line1.MaxRadius : this.Line1.MinRadius;
		angles[2] = this.Line2.Angle;
		radiuses[2] = this.Line2.MinRadius;
		angles[3] = this.Line2.Angle;
		radiuses[3] = this.Line2.MaxRadius;
		this.Spark.Bind(color, angles, radiuses, zoomController);
	}

	public void Animate()
	{
		if (this.GuiTechnologyLink.TechnologyLinkDefinition.SubCategory == TechnologyLinkDefinition.TechnologyLinkTypeCostReduction)
		{
			this.Spark.Animate();
		}
	}

	public void BindExclusionLine(GuiTechnologyLink2 guiTechnologyLink, float radius, float minAngle, float maxAngle, float interradius, GuiValueController zoomController)
	{
		this.Bind(guiTechnologyLink, zoomController);
		this.Arc2.AgeTransform.Visible = true;
		this.Line2.AgeTransform.Visible = false;
		this.Line1.Thickness = 2.2f;
		Color color = this.GuiTechnologyLink.Color;
		this.Line1.TintColor = color;
		this.Arc1.TintColor = color;
		this.Arc2.TintColor = color;
		// The tick crosses the arc at the mid angle, is 0.12 of the ring spacing long and is
		// centered on radius. For example, radius 0.5 and interradius 0.1 give a tick from 0.494
		// to 0.506.
		float tickLength = 0.12f * interradius;
		this.Line1.Angle = 0.5f * (minAngle + maxAngle);
		this.Line1.MinRadius = radius - 0.5f * tickLength;
		this.Line1.MaxRadius = radius + 0.5f * tickLength;
		// Both angular gaps shrink in inverse proportion to radius, so the arc length they cut
		// stays the same at every radius. endGap is always four times tickGap; at radius 0.5 they
		// are about 2.70 and 0.67.
		float endGap = 916.7325f / (radius * 680f);
		float tickGap = 229.18312f / (radius * 680f);
		this.Arc1.MinAngle = minAngle + endGap;
		this.Arc1.MaxAngle = this.Line1.Angle - tickGap;
		this.Arc1.Radius = radius;
		this.Arc2.MinAngle = this.Line1.Angle + tickGap;
		this.Arc2.MaxAngle = maxAngle - endGap;
		this.Arc2.Radius = radius;
		this.Spark.AgeTransform.Visible = false;
	}

	public void Unbind()
	{
		// The null check lets Unbind run on an item that was never bound or is already unbound.
		// Only the cost-reduction path called Spark.Bind, so only it unbinds the spark.
		if (this.GuiTechnologyLink != null && this.GuiTechnologyLink.TechnologyLinkDefinition.SubCategory == TechnologyLinkDefinition.TechnologyLinkTypeCostReduction)
		{
			this.Spark.Unbind();
		}
		this.GuiTechnologyLink = null;
	}

	private void Bind(GuiTechnologyLink2 guiTechnologyLink, GuiValueController zoomController)
	{
		this.GuiTechnologyLink = guiTechnologyLink;
	}
}
