using System;
using UnityEngine;

/// <summary>
/// A segment between two world points with per-end colours, a width and a material type, plus
/// screen-space picking helpers.
/// </summary>
public class LineToRender
{
    public delegate void OnPreRenderHookDelegate(Camera camera);

    public LineToRender(
            Vector3 position0, Vector3 position1, float width, Color32 color0, Color32 color1, int materialType)
    {
        this.Position0 = position0;
        this.Position1 = position1;
        this.Width = width;
        this.Color0 = color0;
        this.Color1 = color1;
        this.MaterialType = materialType;
        this.LastHighlightLerpFactor = 0.5f;

        this.Data = Vector4.zero;
    }

    /// <summary>
    /// internalIndex -1 means the line has no render slot; any other value means it is visible.
    /// </summary>
    public bool Visible { get { return internalIndex != -1; } }

    public int InternalIndex { get { return internalIndex; } set { internalIndex = value; } }

    public Vector3 Position0;

    public Vector3 Position1;

    public float Width;

    public Color32 Color0;

    public Color32 Color1;

    public int MaterialType;

    public ILineToRenderPickUtility LineToRenderPickUtility;

    public Vector4 Data;
    public float LastHighlightLerpFactor;

    private int internalIndex = -1;

    /// <summary>
    /// Resets the line for reuse; InternalIndex and LineToRenderPickUtility are left unchanged.
    /// </summary>
    public void Init(
            Vector3 position0, Vector3 position1, float width, Color32 color0, Color32 color1, int materialType)
    {
        this.Position0 = position0;
        this.Position1 = position1;
        this.Width = width;
        this.Color0 = color0;
        this.Color1 = color1;
        this.MaterialType = materialType;
        this.LastHighlightLerpFactor = 0.5f;

        this.Data = Vector4.zero;
    }
    public void SetColors(Color32 color0, Color32 color1)
    {
        this.Color0 = color0;
        this.Color1 = color1;
    }

    /// <summary>
    /// Returns the distance in screen pixels from mousePosition to the part of the segment beyond
    /// the near plane, or -1 when both ends are before it. Within the segment's extent the distance
    /// is perpendicular; past an end it is measured to that end.
    /// </summary>
    public float DistanceToPickPoint(Camera camera, Vector3 mousePosition)
    {
        Vector3 cameraDirection = camera.transform.forward;
        Vector3 cameraPosition = camera.transform.position;
        float nearClipDistance = camera.nearClipPlane;

        // Compute the complete version of the line (only the part that is visible).
        var line0 = this.Position0 - cameraPosition;
        var line1 = this.Position1 - cameraPosition;
        // d is depth along the camera's forward axis minus the near clip distance; negative means
        // before the near plane or behind the camera.
        float d0 = Vector3.Dot(line0, cameraDirection) - nearClipDistance;
        float d1 = Vector3.Dot(line1, cameraDirection) - nearClipDistance;
        if (d0 < 0.0f && d1 < 0.0f) // both behind
            return -1.0f;

        var completeLinePosition0 = line0;
        var completeLinePosition1 = line1;

        if ((d0 < 0.0f) != (d1 < 0.0f))
        {
            // only one is behind, clip it
            if (d0 < 0.0f)
            {
                // avoid lerp on division by zero
                float f0 = d0 / (d0 - d1);
                // f0 is where depth crosses zero; e.g. d0 = -1 and d1 = 3 give 0.25, a quarter of
                // the way toward end 1. The signs differ here, so the denominator is non-zero.
                completeLinePosition0 = Vector3.Lerp(completeLinePosition0, completeLinePosition1, f0);
            }
            else
            {
                // avoid lerp on division by zero
                float f1 = d1 / (d1 - d0);
                completeLinePosition1 = Vector3.Lerp(completeLinePosition1, completeLinePosition0, f1);
            }
        }

        // Get the screen-space positions of the line and convert to 3D vectors
        Vector3 screenLine0 = camera.WorldToScreenPoint(completeLinePosition0 + cameraPosition);
        // z is dropped so all distances are measured on the screen plane.
        screenLine0.z = 0.0f;
        Vector3 screenLine1 = camera.WorldToScreenPoint(completeLinePosition1 + cameraPosition);
        screenLine1.z = 0.0f;

        // Calculate right and forward vectors for the line
        Vector3 screenLineVector = screenLine1 - screenLine0;
        float screenLineLength = screenLineVector.magnitude;
        // A zero-length screen line falls back to the x axis so the projections stay finite.
        Vector3 screenLine = screenLineLength > 0.0f ? screenLineVector / screenLineLength : new Vector3(1.0f, 0.0f, 0.0f);
        Vector3 screenPerpendicular = new Vector3(-screenLine.y, screenLine.x, 0.0f);

        // Get the line's midpoint
        Vector3 middle = (screenLine0 + screenLine1) * 0.5f;

        Vector3 relMouse = mousePosition - middle;
        relMouse.z = 0;

        // Project the mouse position onto the line and find if it is in that range.
        float lineDistance = Vector3.Dot(screenLine, relMouse);
        float otherAxisDistance = Vector3.Dot(screenPerpendicular, relMouse);
        // Along-line offsets within half the length count as 0; e.g. length 100 with the mouse 70
        // pixels from the middle gives 20.
        lineDistance = Math.Max(0.0f, Math.Abs(lineDistance) - screenLineLength * 0.5f);

        float mouseDistance = (float)Math.Sqrt(lineDistance * lineDistance + otherAxisDistance * otherAxisDistance);
        return mouseDistance;
    }
    /// <summary>
    /// Returns how far along the unclipped segment the point nearest the mouse lies, 0 at Position0
    /// and 1 at Position1. exist is false and the result -1 when both ends are before the near
    /// plane.
    /// </summary>
    public float GetNearestPointLerpFactor(Camera camera, Vector3 mousePosition, out bool exist)
    {
        Vector3 cameraDirection = camera.transform.forward;
        Vector3 cameraPosition = camera.transform.position;
        float nearClipDistance = camera.nearClipPlane;

        // Compute the complete version of the line (only the part that is visible).
        var line0 = this.Position0 - cameraPosition;
        var line1 = this.Position1 - cameraPosition;
        float d0 = Vector3.Dot(line0, cameraDirection) - nearClipDistance;
        float d1 = Vector3.Dot(line1, cameraDirection) - nearClipDistance;
        if (d0 < 0.0f && d1 < 0.0f) // both behind
        {
            exist = false;
            return -1.0f;
        }

        var completeLinePosition0 = line0;
        var completeLinePosition1 = line1;

        if ((d0 < 0.0f) != (d1 < 0.0f))
        {
            // only one is behind, clip it
            if (d0 < 0.0f)
            {
                // avoid lerp on division by zero
                float f0 = d0 / (d0 - d1);
                // The clipped end now sits on the near plane, so its depth for the correction
                // below is the near clip distance.
                d0 = 0.0f;
                completeLinePosition0 = Vector3.Lerp(completeLinePosition0, completeLinePosition1, f0);
            }
            else
            {
                // avoid lerp on division by zero
                float f1 = d1 / (d1 - d0);
                d1 = 0.0f;
                completeLinePosition1 = Vector3.Lerp(completeLinePosition1, completeLinePosition0, f1);
            }
        }

        // Get the screen-space positions of the line and convert to 3D vectors
        Vector3 screenLine0 = camera.WorldToScreenPoint(completeLinePosition0 + cameraPosition);
        screenLine0.z = 0.0f;
        Vector3 screenLine1 = camera.WorldToScreenPoint(completeLinePosition1 + cameraPosition);
        screenLine1.z = 0.0f;

        // Calculate right and forward vectors for the line
        Vector3 screenLineVector = screenLine1 - screenLine0;
        float screenLineLength = screenLineVector.magnitude;
        Vector3 screenLine = screenLineLength > 0.0f ? screenLineVector / screenLineLength : new Vector3(1.0f, 0.0f, 0.0f);

        // Get the line's midpoint
        Vector3 middle = (screenLine0 + screenLine1) * 0.5f;

        Vector3 relMouse = mousePosition - middle;
        relMouse.z = 0;

        // Project the mouse position onto the line and find if it is in that range.
        float lineDistance = Vector3.Dot(screenLine, relMouse);

        // Normalize lineDistance
        float screenLineSquaredLength = Math.Max(0.0001f, (screenLine1 - screenLine0).magnitude);
        // k is the screen-space fraction along the clipped line, clamped to [0,1]; the mouse at
        // the midpoint gives 0.5.
        float k = Math.Max(0.0f, Math.Min(1.0f, 0.5f + lineDistance / screenLineSquaredLength));

        {// handle if first or last part is exposed from screen. 
            // Screen position is not linear in depth. This maps the screen fraction to a fraction
            // along the 3D segment using each end's view depth (d + near). For example, k 0.5 with
            // depths 1 and 3 gives 0.5*1/(0.5*3+0.5*1) = 0.25.
            k = k * (d0 + nearClipDistance) / ((1.0f - k) * (d1 + nearClipDistance) + k * (d0 + nearClipDistance));
        }


        exist = true;

        Vector3 nearestPointCompletePosition = Vector3.Lerp(completeLinePosition0, completeLinePosition1, k) + cameraPosition;
        float lineLength = (Position1 - Position0).magnitude;

        float completeLineLength = (nearestPointCompletePosition - Position0).magnitude;
        // Measured from Position0 against the full unclipped length, so Position0 and Position1
        // must differ.
        float lerpFactor = completeLineLength / lineLength;
        return lerpFactor;
    }
}
