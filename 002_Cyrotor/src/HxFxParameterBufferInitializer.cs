/*
 * When the effect system loads this component, it creates and keeps the system's two parameter
 * buffers: one of HxFxColliderData entries and one of shield-data entries. It also hands out
 * collider impact ids from a counter that colliders draw on through GetNewColliderImpactUniqueId.
 * The debug path binds both buffers and the collider count to a material.
 */
using Cyrotor.Unity.Graphics;
using UnityEngine;
using Cyrotor.Unity.Framework;

public class HxFxParameterBufferInitializer : HxFxParameterBufferInitializerBase
{
    public string ColliderParameterBufferName = "_ColliderParameter";
    public string ColliderParameterBufferCountName = "_ColliderParameterCount";
    public int ColliderParameterBufferSize = 256;

    public string ShieldDataParameterBufferName = "_ShieldDataParameter";
    public int ShieldDataParameterBufferSize = 256;

    public HxFxSystemParameterBuffer<HxFxColliderData> HxFxColliderParamBuffer
    {
        get { return hxFxColliderParamBuffer; }
    }

    public HxFxSystemParameterBuffer<HxFxShieldData.HxFxShieldDataParameterStruct> HxFxShieldDataParamBuffer
    {
        get { return hxFxShieldDataParamBuffer; }
    }

    HxFxSystemParameterBuffer<HxFxColliderData> hxFxColliderParamBuffer;
    HxFxSystemParameterBuffer<HxFxShieldData.HxFxShieldDataParameterStruct> hxFxShieldDataParamBuffer;

    /// <summary>
    /// Starts at 1, so 0, which HxFxCollider treats as not yet assigned, is never issued.
    /// </summary>
    int nextColliderImpactUniqueId = 1;

    /// <summary>
    /// Returns the next id to be issued, one past the largest given out: after ids 1, 2 and 3 it
    /// returns 4.
    /// </summary>
    public int MaxColliderImpactUniqueId()
    {
        return nextColliderImpactUniqueId;
    }

    public int GetNewColliderImpactUniqueId()
    {
        int id = nextColliderImpactUniqueId;
        nextColliderImpactUniqueId++;
        return id;
    }
    
    public override void Load(IHxFxSystem hxFxSystemManager)
    {
        base.Load(hxFxSystemManager);

        // Each check logs an error naming this object and the missing property or component.
        if(ColliderParameterBufferName == null || ColliderParameterBufferName.Length == 0)
        {
            Diagnostics.LogError(string.Format("In object {0}, property {1} should be defined", name, "ColliderParameterBufferName"));
        }
        
        if (ShieldDataParameterBufferName == null || ShieldDataParameterBufferName.Length == 0)
        {
            Diagnostics.LogError(string.Format("In object {0}, property {1} should be defined", name, "ShieldDataParameterBufferName"));
        }
        
        HxFxSystemParameterBufferManager hxFxParamBufferManager = hxFxSystemManager.GetHxFxSystemComponent<HxFxSystemParameterBufferManager>();
        if (hxFxParamBufferManager == null)
        {
            Diagnostics.LogError(string.Format("In component {0}, Unable to find componennt of type {1}", name, "HxFxSystemParameterBufferManager"));
        }

        if (hxFxSystemManager == null)
        {
            Diagnostics.LogError(string.Format("In component {0}, Unable to find componennt of type {1}", name, "HxFxSystemManager"));
        }

        // Each buffer's length comes from its public size field, 256 entries by default, cast to
        // uint, and each is seeded with its struct's DefaultValue entry.
        HxFxSystemParameterBuffer<HxFxColliderData> hxFxColliderParamBuffer = hxFxParamBufferManager.CreateBuffer(
             ColliderParameterBufferName, HxFxColliderData.DefaultValue(), hxFxSystemManager, (uint)ColliderParameterBufferSize, 2u);
        

        HxFxSystemParameterBuffer<HxFxShieldData.HxFxShieldDataParameterStruct> hxFxShieldDataParamBuffer = hxFxParamBufferManager.CreateBuffer(
            ShieldDataParameterBufferName, HxFxShieldData.HxFxShieldDataParameterStruct.DefaultValue(), hxFxSystemManager, (uint)ShieldDataParameterBufferSize, 2u);
        
        // The locals are copied to the fields only after both buffers exist, so the public
        // properties stay null until Load has run.
        this.hxFxColliderParamBuffer = hxFxColliderParamBuffer;
        this.hxFxShieldDataParamBuffer = hxFxShieldDataParamBuffer;
    }

    /// <summary>
    /// Load must have run first, since both buffers are read here; the collider count is passed to
    /// the block as a float.
    /// </summary>
    public override void AddDebugRenderParameters(IHxFxSystem hxFxSystemManager, int rendererContextIndex, int renderLayerIndex, Material renderMaterial, MaterialPropertyBlock materialPropertyBlock)
    {
        hxFxColliderParamBuffer.DataComputeBuffer.AddToMaterialForDebugPurpose(ColliderParameterBufferName, renderMaterial, materialPropertyBlock);
        materialPropertyBlock.SetFloat(ColliderParameterBufferCountName, hxFxColliderParamBuffer.Count);
        HxFxShieldDataParamBuffer.DataComputeBuffer.AddToMaterialForDebugPurpose(ShieldDataParameterBufferName, renderMaterial, materialPropertyBlock);
    }
}
