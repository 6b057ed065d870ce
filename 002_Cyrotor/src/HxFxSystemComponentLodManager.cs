/*
 * Writes level-of-detail range data into the global float buffer each frame. Load builds an
 * internal implementation from the serialized presets when there are any, then takes the
 * ILodService from Services and logs an error if none is found. PreEvolve updates the internal
 * implementation when present and has the service fill the buffer at GFLodStartIndex with
 * GFLodCount as the count. Unload releases the internal implementation and drops the service
 * reference.
 */
using UnityEngine;

using Cyrotor;
using Cyrotor.Unity.Graphics;
using StringBuilder = System.Text.StringBuilder;

using Diag = Cyrotor.Unity.Graphics.Diagnostics;


public class HxFxSystemComponentLodManager : HxFxSystemComponent
{
    /// <summary>
    /// LOD data starts right after the camera block, which spans GFCameraInfoSize *
    /// GFCameraMaxInfoCount floats from GFCameraStartIndex.
    /// </summary>
    public static readonly int GFLodStartIndex = HxFxSystemComponentCamera.GFCameraStartIndex
                                               + HxFxSystemComponentCamera.GFCameraInfoSize * HxFxSystemComponentCamera.GFCameraMaxInfoCount;

    public static readonly int GFLodCount = 20;

    [SerializeField]
    LodRangeDataPreset[] lodRangeDataPresets = new LodRangeDataPreset[] {};

    LodServiceImplementation lodServiceImplementation;
    ILodService lodService;

    public override int ComputeNeededFlags()
    {
        return 0;
    }

    public override void Load(IHxFxSystem hxFxSystemManager)
    {
        base.Load(hxFxSystemManager);

        if (lodRangeDataPresets != null && lodRangeDataPresets.Length > 0)
        {
            // Built only when presets exist; the service used below is always taken from Services.
            lodServiceImplementation = new LodServiceImplementation(lodRangeDataPresets);
        }

        lodService = Services.GetService<ILodService>();

        if (lodService == null)
        {
            Diag.LogError("In {0} ILodService should be available. You may use intern lod service using the property LodRangDataPresets", name);
        }
    }

    public override void PreEvolve(IHxFxSystem hxFxSystemManager, int[] globalIndexBuffer, float[] globalFloatBuffer)
    {
        base.PreEvolve(hxFxSystemManager, globalIndexBuffer, globalFloatBuffer);

        // While the service is still missing, the lookup is retried every frame and the error is
        // logged on each such frame.
        if (lodService == null)
        {
            lodService = Services.GetService<ILodService>();
            Diag.LogError("In {0} ILodService should be available", name);
        }

        if (lodService != null)
        {
            if (lodServiceImplementation != null)
            {
                lodServiceImplementation.Update();
            }

            lodService.FillRangeData(globalFloatBuffer, GFLodStartIndex, GFLodCount);
        }
    }

    public override void Unload()
    {
        base.Unload();

        if (lodServiceImplementation != null)
        {
            lodServiceImplementation.Unload();
            lodServiceImplementation = null;
        }

        // Cleared so that the next Load looks the service up again.
        lodService = null;
    }
}
