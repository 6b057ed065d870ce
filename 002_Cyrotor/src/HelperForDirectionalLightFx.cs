/*
 * Keeps this object at the world camera's position. On Start it looks up the
 * CameraPreRenderHookHandler for its renderer context, and if that service is not registered yet,
 * a coroutine polls for it every frame until it appears. Once found, LateUpdate copies the
 * camera's position each frame.
 */
using System.Collections;
using Cyrotor.Unity.Graphics;
using UnityEngine;

[ExecuteInEditMode]
public class HelperForDirectionalLightFx : HxFxBehaviour
{
    [SerializeField, HideInInspector] 
    int rendererContextIndex;
    
    Camera cameraToFocusOn;
    protected virtual void Start()
    {
        // When the service already exists it is used at once; otherwise the wait runs in a
        // coroutine so Start does not block.
        CameraPreRenderHookHandler cameraPreRenderHookHandler = Services.GetService<CameraPreRenderHookHandler>(rendererContextIndex);
        if (cameraPreRenderHookHandler != null)
        {
            Load(cameraPreRenderHookHandler);
        }
        else
        {
            StartCoroutine(WaitForRendererService());
        }
    }

    protected virtual void LateUpdate()
    {
        // Until the handler is found the camera stays null and the object keeps its own position.
        if (cameraToFocusOn != null)
        {
            transform.position = cameraToFocusOn.transform.position;
        }
    }

    void Load(CameraPreRenderHookHandler cameraPreRenderHookHandler)
    {
        cameraToFocusOn = cameraPreRenderHookHandler.WorldCamera;
    }

    IEnumerator WaitForRendererService()
    {
        var warnIndex = 0;
        CameraPreRenderHookHandler cameraPreRenderHookHandler = null;
        int warnLoopWarning = 100;
        while (cameraPreRenderHookHandler == null)
        {
            cameraPreRenderHookHandler = Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>(rendererContextIndex);
            if (cameraPreRenderHookHandler == null)
            {
                warnIndex++;
                // The interval doubles after each warning, so warnings come at 100, 200, 400, 800
                // missed frames and so on.
                if (warnIndex % warnLoopWarning == 0)
                {
                    warnLoopWarning *= 2;
                    Diagnostics.LogWarning("Still waiting service {0} with context {1} by component {2} in {3} for {4} iterations.", typeof(CameraPreRenderHookHandler).ToString(), RendererContext.ToString(rendererContextIndex), GetType().ToString(), gameObject.name, warnIndex);                   
                }
                yield return null;
            }
        }
        warnIndex = 0;
        warnLoopWarning = 100;
        Load(cameraPreRenderHookHandler);
    }
}
