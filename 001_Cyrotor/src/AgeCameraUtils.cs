using UnityEngine;

/// <summary>
/// camera utilities to calulate orthogonal and perspective projection 
/// </summary>
public static class AgeCameraUtils
{
    /// <summary>
    /// Sets-up an orthogonal projection and identity view matrices
    /// </summary>
    /// <param name="camera">A camera</param>
    /// <param name="screen">the screen viewport</param>
    public static void SetAgeOrthoProjection(this Camera camera, Rect screen)
    {
        camera.projectionMatrix = GetAgeOrthoProjectionMatrix(camera, screen);
        camera.worldToCameraMatrix = Matrix4x4.identity;
    }

    /// <summary>
    /// Get projection matrix set to orthogonal projection with no view matrix
    /// </summary>
    /// <param name="cam">A camera</param>
    /// <param name="screen">the screen viewport</param>
    /// <returns>the age orthogonal projection matrix</returns>
    public static Matrix4x4 GetAgeOrthoProjectionMatrix(Camera cam, Rect screen)
    {
        return GetAgeOrthoProjectionMatrix((int)screen.width, (int)screen.height, cam.nearClipPlane, cam.farClipPlane);
    }

    /// <summary>
    /// Get projection matrix set to orthogonal projection with no view matrix
    /// </summary>
    /// <param name="pixWidth">a screen's width in pixels</param>
    /// <param name="pixHeight">a screen's height in pixels</param>
    /// <param name="near">the near clipping plane distance</param>
    /// <param name="far">the far clipping plane distance</param>
    /// <returns>the age orthogonal projection matrix</returns>
    public static Matrix4x4 GetAgeOrthoProjectionMatrix(int pixWidth, int pixHeight, float near, float far)
    {
        var matrix = new Matrix4x4();

        // Maps pixel x from 0..width to clip -1..1, e.g. width 1920 gives 2/1920, so x 960 lands
        // at 0.
        matrix[0, 0] = 2.0f / pixWidth;
        // Negative scale flips y so that pixel row 0 is the top of the screen; with the 1.0
        // offset, y 0 maps to +1 and y height maps to -1.
        matrix[1, 1] = -2.0f / pixHeight;

        matrix[0, 3] = -1.0f;
        matrix[1, 3] = 1.0f;
        // The near and far planes are not used here: depth is a fixed -0.5 * z, so only z in
        // roughly -2..2 stays inside clip range.
        matrix[2, 2] = -0.5f;
        matrix[3, 3] = 1.0f;

        return matrix;
    }

    /// <summary>
    /// Sets-up an perspective projection
    /// </summary>
    /// <param name="camera">A camera</param>
    /// <param name="screen">the screen viewport</param>
    /// <param name="far">the far clipping plane distance</param>
    public static void SetAgePerspectiveProjection(this Camera camera, Rect screen, float far = 1000f)
    {
        // Near plane set to the distance at which one world unit spans one pixel horizontally,
        // e.g. 1920 px at 60° fov gives 960 / tan(30°) ≈ 1663.
        camera.nearClipPlane = camera.pixelWidth * 0.5f / Mathf.Tan(Mathf.Deg2Rad * camera.fieldOfView * 0.5f);
        // Far is measured past the near plane, not from the camera, so the default leaves 1000
        // units of depth.
        camera.farClipPlane = camera.nearClipPlane + far;
        // Uses the camera's own pixel size rather than the screen rect argument.
        camera.projectionMatrix = GetAgePerspectiveProjectionMatrix(camera.pixelWidth, camera.pixelHeight, camera.nearClipPlane, camera.farClipPlane);
        camera.worldToCameraMatrix = Matrix4x4.identity;
    }

    /// <summary>
    /// Get projection matrix set to perspective projection with no view matrix
    /// </summary>
    /// <param name="camera">A camera</param>
    /// <param name="screen">the screen viewport</param>
    /// <param name="far">the far clipping plane distance</param>
    /// <returns>the age perspective projection matrix</returns>
    public static Matrix4x4 GetAgePerspectiveProjectionMatrix(Camera camera, Rect screen, float far = 1000)
    {
        int pixWidth = (int)screen.width;
        int pixHeight = (int)screen.height;
        // Same pixel-exact near distance as SetAgePerspectiveProjection, taken from the camera's
        // pixel width rather than the rect width.
        float near = camera.pixelWidth * 0.5f / Mathf.Tan(Mathf.Deg2Rad * camera.fieldOfView * 0.5f);
        // Offset from the near computed just above, as in SetAgePerspectiveProjection.
        float farn = near + far;

        return GetAgePerspectiveProjectionMatrix(pixWidth, pixHeight, near, farn);
    }

    /// <summary>
    /// Get projection matrix set to perspective projection with no view matrix
    /// </summary>
    /// <param name="pixWidth">a screen's width in pixels</param>
    /// <param name="pixHeight">a screen's height in pixels</param>
    /// <param name="near">the near clipping plane distance</param>
    /// <param name="far">the far clipping plane distance</param>
    /// <returns>the age perspective projection matrix</returns>
    public static Matrix4x4 GetAgePerspectiveProjectionMatrix(int pixWidth, int pixHeight, float near, float far)
    {
        // Guards the divisions by (f - n), pixWidth and pixHeight below.
        Age.Assert(far - near != 0);
        Age.Assert(pixWidth != 0);
        Age.Assert(pixHeight != 0);

        var matrix = new Matrix4x4();
        float n = near;
        float f = far;

        matrix[0, 0] = 2.0f * n / pixWidth;
        matrix[0, 2] = 0.0f;
        // Together with w = -z + n, this shifts x so that pixel 0 reaches the left clip edge at
        // the near plane.
        matrix[0, 3] = -n;

        matrix[1, 1] = -2.0f * n / pixHeight;
        matrix[1, 2] = 0.0f;
        matrix[1, 3] = n;

        matrix[2, 2] = -f / (f - n);
        matrix[2, 3] = -f*n / (f - n);

        matrix[3, 2] = -1.0f;
        // Homogeneous w is n - z, so points at z = 0 have w = n and project 1:1 in pixels like the
        // ortho matrix.
        matrix[3, 3] = n;

        return matrix;
    }
}
