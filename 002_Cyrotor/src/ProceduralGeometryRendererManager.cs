/*
 * Keeps one procedural geometry renderer per combination of vertex type, material and property
 * block for a renderer context, and drives them all from the context's camera hooks. Load finds
 * the CameraPreRenderHookHandler, subscribes PreCull and PostRender, and publishes the manager as
 * a service. Unload reverses this and releases every renderer. Each frame, before culling every
 * renderer is closed and rendered, and after rendering every renderer is reopened, so geometry is
 * gathered between PostRender and the next PreCull.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ProceduralGeometryRendererManager : GalaxyViewTechniqueAncillary, IGraphicsService, IService
{
    /// <summary>
    /// Dictionary key made of the vertex struct type, the material and the property block. The same
    /// material used with another vertex type or another property block instance gets its own
    /// renderer.
    /// </summary>
    private struct ProceduralGeometryRendererKey
    {
        public readonly Type Type;
        public readonly ProceduralGeometryMaterial Material;
        public readonly MaterialPropertyBlock PropertyBlock;

        public ProceduralGeometryRendererKey
            (
            Type type,
            ProceduralGeometryMaterial material,
            MaterialPropertyBlock propertyBlock
            )
        {
            Type = type;
            Material = material;
            PropertyBlock = propertyBlock;
        }
    }

    /// <summary>
    /// Compares all three key fields with ==. A null property block is a valid key value and
    /// matches only other null blocks.
    /// </summary>
    private class ProceduralGeometryRendererKeyComparer : IEqualityComparer<ProceduralGeometryRendererKey>
    {
        public ProceduralGeometryRendererKeyComparer()
        {
        }

        bool IEqualityComparer<ProceduralGeometryRendererKey>.Equals(ProceduralGeometryRendererKey x, ProceduralGeometryRendererKey y)
        {
            return x.Type == y.Type && x.Material == y.Material && x.PropertyBlock == y.PropertyBlock;
        }

        int IEqualityComparer<ProceduralGeometryRendererKey>.GetHashCode(ProceduralGeometryRendererKey obj)
        {
            return obj.GetHashCode();
        }
    }

    [SerializeField]
    private RendererContextIndex rendererContextIndex;

    [SerializeField]
    private List<ProceduralGeometryMaterial> materials = new List<ProceduralGeometryMaterial>();

    private Dictionary<ProceduralGeometryRendererKey, IProceduralGeometryRenderer> renderers = new Dictionary<ProceduralGeometryRendererKey, IProceduralGeometryRenderer>(new ProceduralGeometryRendererKeyComparer());

    private CameraPreRenderHookHandler cameraPreRenderHookHandler;

    private bool serviceRegistered;

    /// <summary>
    /// Comes from the handler found in Load, so it is only available once Load has located that
    /// handler. Each new renderer receives it when it is created.
    /// </summary>
    public Camera Camera
    {
        get
        {
            return cameraPreRenderHookHandler.WorldCamera;
        }
    }

    public override IEnumerator Load()
    {
        yield return base.Load();

        cameraPreRenderHookHandler = Cyrotor.Unity.Graphics.Services.GetService<CameraPreRenderHookHandler>((int)rendererContextIndex);
        if (cameraPreRenderHookHandler != null)
        {
            cameraPreRenderHookHandler.OnPreCullHook += PreCull;
            cameraPreRenderHookHandler.OnPostRenderHook += PostRender;
        }
        // The flag stops a repeated Load from adding the service twice, and lets Unload remove it
        // only when it was added.
        if (!serviceRegistered)
        {
            Cyrotor.Unity.Graphics.Services.AddService<ProceduralGeometryRendererManager>((int)rendererContextIndex, this);
            serviceRegistered = true;
        }
    }

    public override void Unload()
    {
        if (serviceRegistered)
        {
            Cyrotor.Unity.Graphics.Services.RemoveService<ProceduralGeometryRendererManager>((int)rendererContextIndex, this);
            serviceRegistered = false;
        }
        // Every renderer is released and the map is emptied, so after a later Load,
        // GetOrCreateRenderer builds fresh renderers.
        foreach (KeyValuePair<ProceduralGeometryRendererKey, IProceduralGeometryRenderer> pair in renderers)
        {
            pair.Value.Release();
        }
        renderers.Clear();
        if (cameraPreRenderHookHandler != null)
        {
            cameraPreRenderHookHandler.OnPreCullHook -= PreCull;
            cameraPreRenderHookHandler.OnPostRenderHook -= PostRender;
            cameraPreRenderHookHandler = null;
        }
        base.Unload();
    }

    /// <summary>
    /// A materialId that is missing from the materials list resolves to null, and that null is then
    /// used as the material in both the key and the new renderer.
    /// </summary>
    public ProceduralGeometryRenderer<T> GetOrCreateRenderer<T>(StaticString materialId, MaterialPropertyBlock propertyBlock = null) where T : struct
    {
        ProceduralGeometryMaterial material = GetMaterial(materialId);
        return GetOrCreateRenderer<T>(material, propertyBlock);
    }

    public ProceduralGeometryRenderer<T> GetOrCreateRenderer<T>(ProceduralGeometryMaterial material, MaterialPropertyBlock propertyBlock = null) where T : struct
    {
        ProceduralGeometryRendererKey key = new ProceduralGeometryRendererKey(typeof(T), material, propertyBlock);
        ProceduralGeometryRenderer<T> renderer = null;
        // On a miss, a renderer is created with the current Camera and stored. On a hit, the
        // stored entry is cast back, which matches because typeof(T) is part of the key.
        if (!renderers.ContainsKey(key))
        {
            renderer = new ProceduralGeometryRenderer<T>(material, propertyBlock, Camera);
            renderers.Add(key, renderer);
        }
        else
        {
            renderer = renderers[key] as ProceduralGeometryRenderer<T>;
        }
        return renderer;
    }

    /// <summary>
    /// Runs before culling: each renderer submits what it gathered since the last PostRender.
    /// </summary>
    private void PreCull(Camera camera)
    {
        foreach (KeyValuePair<ProceduralGeometryRendererKey, IProceduralGeometryRenderer> pair in renderers)
        {
            pair.Value.CloseAndRender();
        }
    }

    /// <summary>
    /// Runs after rendering: each renderer is reopened to take geometry for the next frame.
    /// </summary>
    private void PostRender(Camera camera)
    {
        foreach (KeyValuePair<ProceduralGeometryRendererKey, IProceduralGeometryRenderer> pair in renderers)
        {
            pair.Value.Open();
        }
    }

    /// <summary>
    /// Searches the list in order. The first material with a matching Identifier wins, and null is
    /// returned when none match.
    /// </summary>
    private ProceduralGeometryMaterial GetMaterial(StaticString materialId)
    {
        for (int iMaterial = 0; iMaterial < materials.Count; iMaterial++)
        {
            if (materials[iMaterial].Identifier == materialId)
            {
                return materials[iMaterial];
            }
        }
        return null;
    }
}
