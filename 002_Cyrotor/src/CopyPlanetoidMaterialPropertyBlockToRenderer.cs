/*
 * Copies the material property block of the PlanetoidRenderer on this object or a parent onto this
 * object's renderers after each planetoid update. Start disables the component when no such
 * renderer exists. Otherwise it subscribes and caches either every renderer in the hierarchy or
 * only its own. OnDestroy removes the subscription.
 */
using Cyrotor.Unity.Graphics;
using UnityEngine;

public class CopyPlanetoidMaterialPropertyBlockToRenderer : HxFxBehaviour
{
    [SerializeField]
    private bool applyMaterialPropertyToAllHierarchy = true;

    private PlanetoidRenderer planetoidRenderer;

    private Renderer[] foundRenderers;

    private Renderer foundRenderer;

    protected void Start()
    {
        this.planetoidRenderer = base.transform.GetComponentInParent<PlanetoidRenderer>();
        if (this.planetoidRenderer == null)
        {
            base.enabled = false;
            return;
        }
        this.planetoidRenderer.PostUpdatePlanetoidToRender += this.PostUpdatePlanetoidToRender;
        if (this.applyMaterialPropertyToAllHierarchy)
        {
            // Renderers are collected once, so renderers added later don't receive the block.
            this.foundRenderers = base.transform.GetComponentsInChildren<Renderer>();
        }
        else
        {
            this.foundRenderer = base.transform.GetComponent<Renderer>();
        }
    }

    protected void OnDestroy()
    {
        if (this.planetoidRenderer != null)
        {
            this.planetoidRenderer.PostUpdatePlanetoidToRender -= this.PostUpdatePlanetoidToRender;
            this.planetoidRenderer = null;
        }
    }

    protected void PostUpdatePlanetoidToRender(Camera camera)
    {
        MaterialPropertyBlock materialPropertyBlock = null;
        // Creation is forced on every update before the block is read.
        this.planetoidRenderer.ForcePlanetoidToRenderCreation();
        materialPropertyBlock = this.planetoidRenderer.MaterialPropertyBlock;
        if (this.foundRenderer != null)
        {
            this.foundRenderer.SetPropertyBlock(materialPropertyBlock);
        }
        int rendererCount = (this.foundRenderers != null) ? this.foundRenderers.Length : 0;
        for (int i = 0; i < rendererCount; i++)
        {
            // Unity's null check skips renderers destroyed since Start.
            if (this.foundRenderers[i])
            {
                this.foundRenderers[i].SetPropertyBlock(materialPropertyBlock);
            }
        }
    }
}
