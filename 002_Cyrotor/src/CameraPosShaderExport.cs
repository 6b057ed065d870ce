/*
 * Before its camera renders, publishes global shader values: the camera-to-world matrix, the
 * camera position, its forward direction, and the point where the mouse ray meets the y = 0 plane.
 * Start resolves each configured property name to an id once. A name left empty keeps its id at
 * -1, and OnPreRender skips every value whose id is -1. OnPreRender reads mWorldCamera, which
 * Start assigns.
 */
using UnityEngine;
using System.Collections;
using Cyrotor.Unity.Graphics;

[RequireComponent(typeof(Camera))]
public class CameraPosShaderExport : MonoBehaviour
{
    Camera mWorldCamera;

    public string Camera2WorldShaderParamName   = "_Camera2World";
    public string CameraPosShaderParamName      = "_CameraPos";
    public string CameraDirectionShaderParamName = "_CameraDirection";
    public string MousePosOnPlaneY0ShaderParamName = "_MousePosOnPlaneY0";

    /// <summary>
    /// -1 marks a value that is not exported; it stays -1 until Start resolves a non-empty name.
    /// </summary>
    int camera2WorldShaderParamId = -1;
    int cameraPosShaderParamId = -1;
    int cameraDirectionShaderParamId = -1;
    int mousePosOnPlaneY0ShaderParamId = -1;

    protected IEnumerator Start()
    {
        mWorldCamera = GetComponent<Camera>();

        if (Camera2WorldShaderParamName.Length > 0)
        {
            camera2WorldShaderParamId = HxGlobalShaderState.PropertyToId(Camera2WorldShaderParamName);
        }

        if (CameraPosShaderParamName.Length > 0)
        {
            cameraPosShaderParamId = HxGlobalShaderState.PropertyToId(CameraPosShaderParamName);
        }

        if (CameraDirectionShaderParamName.Length > 0)
        {
            cameraDirectionShaderParamId = HxGlobalShaderState.PropertyToId(CameraDirectionShaderParamName);
        }

        if (MousePosOnPlaneY0ShaderParamName.Length > 0)
        {
            mousePosOnPlaneY0ShaderParamId = HxGlobalShaderState.PropertyToId(MousePosOnPlaneY0ShaderParamName);
        }
        
        yield return null;
    }

    protected void OnPreRender()
    {
        // Only if we are the active camera
        if (mWorldCamera.enabled)
        {
            if (camera2WorldShaderParamId != -1)
            {
                Shader.SetGlobalMatrix(camera2WorldShaderParamId, mWorldCamera.cameraToWorldMatrix);
            }
            
            if (cameraPosShaderParamId != -1)
            {
                HxGlobalShaderState.SetGlobalVector(cameraPosShaderParamId, mWorldCamera.transform.position);
            }

            if (cameraDirectionShaderParamId != -1)
            {
                HxGlobalShaderState.SetGlobalVector(cameraDirectionShaderParamId, mWorldCamera.transform.forward);
            }

            if (mousePosOnPlaneY0ShaderParamId != -1)
            {
                Vector3 mousePos = Input.mousePosition;
                Ray mouseRay = mWorldCamera.ScreenPointToRay(mousePos);
                // Moves along the ray by origin.y / direction.y to reach y = 0. For example,
                // origin (0,10,0) and direction (0,-0.5,0.5) give a factor of -20, so the point is
                // (0,10,0) + (0,-10,10) = (0,0,10). When direction.y is 0, the float division
                // yields infinity or NaN.
                Vector3 pointOnPlane = mouseRay.origin - mouseRay.direction * (mouseRay.origin.y / mouseRay.direction.y);
                HxGlobalShaderState.SetGlobalVector(mousePosOnPlaneY0ShaderParamId, pointOnPlane);
            }
        }
    }
}
