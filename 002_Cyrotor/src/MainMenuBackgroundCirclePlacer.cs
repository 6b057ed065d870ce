/*
 * Moves this object every frame so that something of world radius `radius` appears, from
 * mainCamera, as a circle whose center and screen radius are fractions of the screen size. Update
 * casts one ray through the circle's center and one through its right edge, then places the object
 * along the center ray at the distance where it fits. OnDrawGizmosSelected draws markers on the
 * same two rays.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;
using Application = UnityEngine.Application;

[ExecuteInEditMode]
public class MainMenuBackgroundCirclePlacer : Cyrotor.Unity.Framework.Behaviour
{
    public bool RunInEditMode;

    [SerializeField]
    private bool showGizmo;

    [SerializeField]
    private Camera mainCamera;

    [SerializeField]
    public float CircleCenterXPercentage = -.3f;

    [SerializeField]
    public float CircleRadiusPercentage = .5f;

    [SerializeField]
    private float radius = 5000;

    public void Update()
    {
        // ExecuteInEditMode makes Update run in the editor too, so outside play mode the object
        // moves only when RunInEditMode is set.
        if (!Application.isPlaying && !this.RunInEditMode)
        {
            return;
        }

        if (mainCamera == null)
        {
            return;
        }

        float circleCenterX;
        float circleCenterY;
        float circleRadius;
        this.FillCircleValues(out circleCenterX, out circleCenterY, out circleRadius);

        Ray centerRay = mainCamera.ScreenPointToRay(new Vector3(circleCenterX, circleCenterY, 1f));
        Ray middleRay = mainCamera.ScreenPointToRay(new Vector3(circleCenterX + circleRadius, circleCenterY, 1f));

        // With unit rays, the magnitude of V1 × V2 is the sine of the angle between them. A point
        // d along V1 lies d·sine away from the edge ray, so d = R / sine puts the edge exactly on
        // it. Example: a sine of 0.1 and R 5000 give d 50000.
        float R = radius;
        Vector3 V1 = centerRay.direction.normalized;
        Vector3 V2 = middleRay.direction.normalized;

        float area = Vector3.Cross(V1, V2).magnitude;

        // Parallel rays, for example from a zero radius percentage, give zero area. Returning
        // avoids a division by zero and leaves the object where it was.
        if (area == 0)
        {
            return;
        }

        float d = R / area;
        Vector3 newPosition = mainCamera.transform.position + V1 * d;

        this.transform.position = newPosition;
    }

    /// <summary>
    /// X scales with width and may be negative. At 1920x1080 with -0.3 and 0.5, the center is x
    /// -576 (off the left edge), y 540, and the radius is 540 pixels.
    /// </summary>
    protected void FillCircleValues(out float circleCenterX, out float circleCenterY, out float circleRadius)
    {
        float w = Screen.width;
        float h = Screen.height;

        circleCenterX = this.CircleCenterXPercentage * w;
        circleCenterY = 0.5f * h;
        circleRadius = CircleRadiusPercentage * h;
    }

    protected void OnDrawGizmosSelected()
    {
        if (showGizmo)
        {
            float circleCenterX;
            float circleCenterY;
            float circleRadius;
            this.FillCircleValues(out circleCenterX, out circleCenterY, out circleRadius);

            Ray centerRay = mainCamera.ScreenPointToRay(new Vector3(circleCenterX, circleCenterY, 1f));
            Ray middleRay = mainCamera.ScreenPointToRay(new Vector3(circleCenterX + circleRadius, circleCenterY, 1f));

            Vector3 V1 = centerRay.direction.normalized;
            Vector3 V2 = middleRay.direction.normalized;

            // Markers sit a fixed 100 units along each ray and show only the two directions, not
            // the distance Update computes.
            Vector3 p1 = mainCamera.transform.position + V1 * 100f;
            Vector3 p2 = mainCamera.transform.position + V2 * 100f;

            Gizmos.DrawWireSphere(p1, 1f);
            Gizmos.DrawWireSphere(p2, 1f);
        }
    }
}
