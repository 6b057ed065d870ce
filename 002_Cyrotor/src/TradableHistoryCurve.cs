/*
 * Plots a tradable's history as a polyline in the item's normalized space, with a dot on the first
 * point, both tinted with the tradable's color. An empty point array or a null tradable hides
 * everything instead.
 */
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Simulation;

public class TradableHistoryCurve : GuiBehaviour
{
    public AgePrimitiveImage Dot;
    public AgePrimitivePolyline Polyline;
    public float AnimationDuration = 0.4f;

    public void Bind(GuiBuyable guiBuyable, UnityEngine.Vector2[] points)
    {
        if (points.Length < 1 || guiBuyable == null)
        {
            this.Unbind();
            return;
        }

        this.AgeTransform.Visible = true;
        this.Dot.Visible = true;
        this.Polyline.AgeTransform.Visible = true;

        // Points run from 0 to 1 with y pointing up, so y is flipped for layout and the dot is
        // centered on the point. In an item 200 high, y 0.25 puts the dot's center 150 from the
        // top.
        this.Dot.AgeTransform.X = points[0].x * this.AgeTransform.Width - this.Dot.AgeTransform.Width * 0.5f;
        this.Dot.AgeTransform.Y = this.AgeTransform.Height - points[0].y * this.AgeTransform.Height - this.Dot.AgeTransform.Height * 0.5f;
        this.Dot.TintColor = guiBuyable.Color;

        Polyline.Resize(points.Length);

        Vector2[] activePoints = Polyline.Points;
        for (int i = 0; i < points.Length; ++i)
        {
            // Polyline points stay normalized but are flipped the same way.
            activePoints[i] = new Vector2(points[i].x, 1 - points[i].y);
        }

        this.Polyline.ApplyPoints(points.Length, AnimationDuration);

        this.Polyline.PolylineRenderer.Color = guiBuyable.Color;
    }

    public void Unbind()
    {
        this.Polyline.AgeTransform.Visible = false;
        this.Dot.Visible = false;
        this.AgeTransform.Visible = false;
    }
}
