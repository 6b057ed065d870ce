/*
 * Draws one political group's support history as an animated polyline, with an icon and tooltip
 * marker at its last point. Bind maps each value to an evenly spaced point across the width, with
 * the y coordinate inverted. It pads the unused samples up to maxSamples with the last point, and
 * falls back to Unbind when no value is above zero.
 */
namespace Cyrotor.Unity.Framework
{
    using Gui = global::Gui;
    using Cyrotor.Unity.Gui;
    using UnityEngine;

    public class SupportHistoryCurve : GuiBehaviour
    {
        public float AnimationDuration = 0.4f;

        public AgeTransform PoliticsGroup;

        public AgePrimitiveImage PoliticsImage;

        public AgeTooltip PoliticsTooltip;

        public AgePrimitivePolyline Polyline;

        public void Bind(GuiPolitics guiPolitics, float[] values, AgeTransform anchor, int maxSamples)
        {
            // Extents are computed first so the Width and Height used to place the marker at the
            // end are current.
            AgeTransform.ComputeExtents();
            bool allZero = true;
            for (int i = 0; i < values.Length; i++)
                if (values[i] > 0f)
                    allZero = false;

            // An empty array or one with no value above zero counts as all zero and hides the
            // curve.
            if (!allZero)
            {
                Polyline.AgeTransform.Visible = true;
                PoliticsGroup.Visible = true;
                this.Polyline.Resize(maxSamples);
                Vector2[] points = this.Polyline.Points;

                float abscissa = 0f;
                // Values are spread from x 0 to x 1: five values give a step of 0.25 and x
                // positions 0, 0.25, 0.5, 0.75, 1. Each y is 1 minus the value, so a value of 0.75
                // lands at y 0.25.
                float abscissaStep = 1f / (values.Length - 1);
                for (int i = 0; i < values.Length; ++i)
                {
                    points[i].x = abscissa;
                    points[i].y = 1.0f - values[i];
                    abscissa += abscissaStep;
                }
                // Padding repeats the last point: with 3 values and maxSamples 5, points 3 and 4
                // copy point 2, so the polyline always animates over maxSamples points.
                if (values.Length > 0 && values.Length < maxSamples)
                {
                    for (int i = values.Length; i < maxSamples; ++i)
                    {
                        points[i].x = points[values.Length - 1].x;
                        points[i].y = points[values.Length - 1].y;
                    }
                }

                this.Polyline.ApplyPoints(maxSamples, this.AnimationDuration);
                this.Polyline.PolylineRenderer.Color = guiPolitics.Color;

                // The marker sits two upscaled pixels right of the last point. Its Y works out to
                // (1 − value) × Height minus half its own height, centering it on the point: a
                // value of 0.3 on a height of 100 gives 70 minus half the group height.
                PoliticsGroup.X = points[values.Length - 1].x * AgeTransform.Width + 2 * AgeUtils.CurrentUpscaleFactor();
                PoliticsGroup.Y = AgeTransform.Height - (1f - points[values.Length - 1].y) * AgeTransform.Height - PoliticsGroup.Height * 0.5f;

                PoliticsImage.TintColor = guiPolitics.Color;
                PoliticsImage.Image = guiPolitics.GetImage(Gui.ImageSize.Small);

                PoliticsTooltip.Content = guiPolitics.Name;
                PoliticsTooltip.Class = guiPolitics.TooltipClass;
                PoliticsTooltip.Target = guiPolitics;
                PoliticsTooltip.Context = Gui.PlayerEmpire;
                PoliticsTooltip.Anchor = anchor;
            }
            else
            {
                this.Unbind();
            }
        }

        public void Unbind()
        {
            Polyline.AgeTransform.Visible = false;
            PoliticsTooltip.ReleaseData();
            PoliticsGroup.Visible = false;
        }
    }
}
