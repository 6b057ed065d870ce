/*
 * Drives a planar reflection camera on its own object from a main camera passed in through
 * SetOriginalCamera. Before each render it mirrors the main camera's view across a plane. It also
 * replaces the projection's near plane with that plane, so nothing on the far side is drawn, and
 * flips triangle culling, which OnPostRender restores. When blur is requested and configured, it
 * attaches two command buffers: one blurs the reflection and one blits the blurred texture back
 * into the camera's target.
 */
using UnityEngine;
using UnityEngine.Rendering;
using Cyrotor.Unity.Graphics;

public class ShipDesignRendererReflection : HxFxBehaviour
{
    public Vector3 PlanePos = Vector3.zero;
    public Vector3 PlaneNormal = new Vector3(0.0f, 1.0f, 0.0f);
    public float ClipPlaneOffset = 0.0f;
    public bool DoBlur = false;
    public GuiBlur.BlurData GuiBlurData;
    public Material BlitBlurMaterial;

    public UnityEngine.Rendering.CameraEvent BlurCameraEvent = UnityEngine.Rendering.CameraEvent.AfterForwardAlpha;

    private UnityEngine.Camera mainCamera = null;
    private UnityEngine.Camera reflectionCamera = null;
    /// <summary>
    /// The event the blur buffers were added to, kept so that removal targets the same event after
    /// BlurCameraEvent changes.
    /// </summary>
    private UnityEngine.Rendering.CameraEvent blurCameraEventUsed = UnityEngine.Rendering.CameraEvent.AfterForwardAlpha;

    private bool doBlurUsed = false;
    private GuiBlur guiBlur = null;
    private UnityEngine.Rendering.CommandBuffer drawBlurContent;

    /// <summary>
    /// A per-component copy of BlitBlurMaterial, made in Start and destroyed in OnDestroy.
    /// </summary>
    private Material blitBlurMaterialCopy = null;

    public void SetOriginalCamera(UnityEngine.Camera originalCamera)
    {
        mainCamera = originalCamera;
    }

    protected void Start()
    {
        // Without a Camera, the component disables itself. OnPreRender would also return early on
        // the null field.
        reflectionCamera = GetComponent<UnityEngine.Camera>();
        if (reflectionCamera == null)
        {
            enabled = false;
        }
        if (BlitBlurMaterial != null)
        {
            blitBlurMaterialCopy = new Material(BlitBlurMaterial);
        }
        loaded = true;
    }

    protected void OnDestroy()
    {
        if (blitBlurMaterialCopy != null)
        {
            GameObject.DestroyImmediate(blitBlurMaterialCopy);
            blitBlurMaterialCopy = null;
        }
    }

    protected void OnPreRender()
    {
        if (mainCamera == null || reflectionCamera == null)
        {
            return;
        }
        // Blur needs DoBlur plus a preset and a blur shader. The buffers are added or removed only
        // when this result changes from the last frame, so they are never attached twice.
        bool doBlurNew = DoBlur && GuiBlurData.Preset != null && GuiBlurData.BlurShader != null;
        if (doBlurNew != doBlurUsed)
        {
            if (doBlurNew)
            {
                if (guiBlur == null)
                {
                    guiBlur = new GuiBlur(GuiBlurData, reflectionCamera);
                }
                else
                {
                    // A GuiBlur kept from an earlier activation is reused with the current preset
                    // instead of being rebuilt.
                    guiBlur.Preset = GuiBlurData.Preset;
                }
                
                if (drawBlurContent == null)
                {
                    drawBlurContent = new UnityEngine.Rendering.CommandBuffer();
                    drawBlurContent.name = "ShipDesignRendererReflection.drawBlurContent";
                }
                blurCameraEventUsed = BlurCameraEvent;
                reflectionCamera.AddCommandBuffer(blurCameraEventUsed, guiBlur.CommandBuffer);
                reflectionCamera.AddCommandBuffer(blurCameraEventUsed, drawBlurContent);
            }
            else
            {
                reflectionCamera.RemoveCommandBuffer(blurCameraEventUsed, guiBlur.CommandBuffer);
                reflectionCamera.RemoveCommandBuffer(blurCameraEventUsed, drawBlurContent);
            }
            doBlurUsed = doBlurNew;
        }
        if (doBlurNew)
        {
            // Rebuilt every frame while blurring: the blur zone covers the whole target texture,
            // and the blit back into the target is recorded again. The blit goes through the
            // material copy when a blit material was assigned.
            guiBlur.BlurZone = new Rect(0, 0, reflectionCamera.targetTexture.width, reflectionCamera.targetTexture.height);
            drawBlurContent.Clear();
            if(BlitBlurMaterial != null)
            {
                drawBlurContent.Blit(guiBlur.BlurTextureId, reflectionCamera.targetTexture, blitBlurMaterialCopy);
            }
            else
            {
                drawBlurContent.Blit(guiBlur.BlurTextureId, reflectionCamera.targetTexture);
            }
        }

        Vector3 normal = PlaneNormal.normalized;
        Vector3 pos = PlanePos;

        // The plane is stored as (n, d) with n·x + d = 0. With normal (0,1,0), position (0,2,0)
        // and offset 0, d is -2, which is the plane y = 2.
        float d = -Vector3.Dot(normal, pos) - ClipPlaneOffset;
        var reflectionPlane = new Vector4(normal.x, normal.y, normal.z, d);
        var reflectionMatrix = Matrix4x4.zero;
        // The matrix is the identity minus 2 n n-transposed, with translation -2 d n. For the
        // plane above, point (0,5,0) maps to y = -5 + 4 = -1, its mirror image across y = 2.
        CalculateReflectionMatrix(ref reflectionMatrix, reflectionPlane);

        Vector3 oldpos = mainCamera.transform.position;
        Vector3 newpos = reflectionMatrix.MultiplyPoint(oldpos);

        // World points are mirrored first and then viewed through the main camera's view. This
        // must be set before CameraSpacePlane, which reads the reflection camera's
        // worldToCameraMatrix.
        reflectionCamera.worldToCameraMatrix = mainCamera.worldToCameraMatrix * reflectionMatrix;

        // Setup oblique projection matrix so that near plane is our reflection
        // plane. This way we clip everything below/above it for free.
        Vector4 clipPlane = CameraSpacePlane(reflectionCamera, pos, normal, 1.0f, ClipPlaneOffset);
        Matrix4x4 projection = mainCamera.projectionMatrix;
        // Starting from the main camera's projection keeps the field of view and aspect the same.
        CalculateObliqueMatrix(ref projection, clipPlane);
        reflectionCamera.projectionMatrix = projection;

        reflectionCamera.transform.position = newpos;
        Vector3 euler = mainCamera.transform.eulerAngles;
        reflectionCamera.transform.eulerAngles = new Vector3(-euler.x, euler.y, euler.z);

        // Mirroring reverses triangle winding, so culling is inverted for this camera's render and
        // reset in OnPostRender.
        GL.invertCulling = true;
    }

    protected void OnPostRender()
    {
        if (mainCamera == null || reflectionCamera == null)
        {
            return;
        }
        GL.invertCulling = false;
    }

    // Given position/normal of the plane, calculates plane in camera space.
    private static Vector4 CameraSpacePlane(UnityEngine.Camera cam, Vector3 pos, Vector3 normal, float sideSign, float clipPlaneOffset)
    {
        // Moving the point along the normal by the offset matches the minus-offset term in the
        // world plane. A sideSign of 1 keeps the normal's direction.
        var offsetPos = pos + normal * clipPlaneOffset;
        var m = cam.worldToCameraMatrix;
        var cpos = m.MultiplyPoint(offsetPos);
        var cnormal = m.MultiplyVector(normal).normalized * sideSign;
        return new Vector4(cnormal.x, cnormal.y, cnormal.z, -Vector3.Dot(cpos, cnormal));
    }

    // Extended sign: returns -1, 0 or 1 based on sign of a
    private static float Sgn(float a)
    {
        if (a > 0.0f) return 1.0f;
        if (a < 0.0f) return -1.0f;
        return 0.0f;
    }

    /// <summary>
    /// Overwrites the third row of the matrix (indices 2, 6, 10 and 14 in column-major order) with
    /// the scaled clip plane minus the fourth row, which turns the near plane into clipPlane. q is
    /// the camera-space point for the clip-space corner chosen by the signs of the plane's x and y.
    /// The scale 2 / (clipPlane · q) keeps the far plane passing through q.
    /// </summary>
    private static void CalculateObliqueMatrix(ref Matrix4x4 projection, Vector4 clipPlane)
    {
        Vector4 q = projection.inverse * new Vector4(Sgn(clipPlane.x), Sgn(clipPlane.y), 1.0f, 1.0f);
        Vector4 c = clipPlane * (2.0F / (Vector4.Dot(clipPlane, q)));
        projection[2] = c.x - projection[3];
        projection[6] = c.y - projection[7];
        projection[10] = c.z - projection[11];
        projection[14] = c.w - projection[15];
    }

    /// <summary>
    /// Fills all sixteen entries, so the zero matrix passed in needs no other setup. The plane
    /// needs a unit normal for the result to be a true reflection.
    /// </summary>
    private static void CalculateReflectionMatrix(ref Matrix4x4 reflectionMat, Vector4 plane)
    {
        reflectionMat.m00 = (1F - 2F * plane[0] * plane[0]);
        reflectionMat.m01 = (-2F * plane[0] * plane[1]);
        reflectionMat.m02 = (-2F * plane[0] * plane[2]);
        reflectionMat.m03 = (-2F * plane[3] * plane[0]);

        reflectionMat.m10 = (-2F * plane[1] * plane[0]);
        reflectionMat.m11 = (1F - 2F * plane[1] * plane[1]);
        reflectionMat.m12 = (-2F * plane[1] * plane[2]);
        reflectionMat.m13 = (-2F * plane[3] * plane[1]);

        reflectionMat.m20 = (-2F * plane[2] * plane[0]);
        reflectionMat.m21 = (-2F * plane[2] * plane[1]);
        reflectionMat.m22 = (1F - 2F * plane[2] * plane[2]);
        reflectionMat.m23 = (-2F * plane[3] * plane[2]);

        reflectionMat.m30 = 0F;
        reflectionMat.m31 = 0F;
        reflectionMat.m32 = 0F;
        reflectionMat.m33 = 1F;
    }

}
