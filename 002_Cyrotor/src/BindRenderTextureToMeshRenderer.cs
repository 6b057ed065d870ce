/*
 * At Start, takes the target texture of the world camera for the chosen renderer context and binds
 * it to the sibling MeshRenderer under materialTextureName through a property block. It disables
 * itself when the mesh renderer or the texture is missing.
 */
using Cyrotor.Unity.Graphics;
using UnityEngine;

public class BindRenderTextureToMeshRenderer : HxFxBehaviour
{
    [SerializeField]
    private RendererContextIndex rendererContextIndex = RendererContextIndex.Galaxy;

    [SerializeField]
    private string materialTextureName;

    private void Start()
    {
        MeshRenderer meshRenderer = this.GetComponent<MeshRenderer>();
        if (meshRenderer == null)
        {
            Cyrotor.Diagnostics.LogWarning("Mesh renderer not found in sibling components.");
            this.enabled = false;
            return;
        }

        CameraPreRenderHookHandler cameraPreRenderHookHandler = Services.GetService<CameraPreRenderHookHandler>((int)rendererContextIndex);
        RenderTexture renderTexture = cameraPreRenderHookHandler.WorldCamera.targetTexture;
        if (renderTexture != null)
        {
            MaterialPropertyBlock materialPropertyBlock = new MaterialPropertyBlock();
            materialPropertyBlock.SetTexture(this.materialTextureName, renderTexture);
            // Setting the block replaces any block set earlier on this renderer, so this binding
            // overrides other per-renderer properties.
            meshRenderer.SetPropertyBlock(materialPropertyBlock);
        }
        else
        {
            Cyrotor.Diagnostics.LogWarning("Render texture not found for context '{0}'.", rendererContextIndex.ToString());
            this.enabled = false;
        }
    }
}
