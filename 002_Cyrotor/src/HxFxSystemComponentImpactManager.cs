/*
 * Keeps a GPU list of impacts per collider and refreshes it after each evolve. Load builds three
 * buffers: a two-sided impact list, a single new-impact list that other evolve parts write through
 * AddEvolveParameters, and a two-sided collider-to-impact index sized from the parameter buffer
 * initializer. PreEvolve publishes the two capacities and a zeroed new-impact count in the global
 * index buffer. PostEvolve then runs three compute passes in a fixed order (count, a single-group
 * repack sum, then repack), switching buffer sides between them so each pass reads what the one
 * before wrote. Unload releases all three buffers.
 */
using UnityEngine;
using System;

using Cyrotor;
using Cyrotor.Unity.Graphics;

using StringBuilder = System.Text.StringBuilder;

using Diag = Cyrotor.Unity.Graphics.Diagnostics;


public class HxFxSystemComponentImpactManager : HxFxSystemComponent
{
    /// <summary>
    /// Capacity of the impact buffer, read when Load creates it and also written every frame into
    /// the global index slot MaxImpactCountIndex.
    /// </summary>
    [SerializeField]
    int impactBufferSize = 512;
    /// <summary>
    /// Capacity of the new-impact buffer that evolve parts fill during a frame; published every
    /// frame in slot MaxNewImpactCountIndex.
    /// </summary>
    [SerializeField]
    int newImpactBufferSize = 128;

    /// <summary>
    /// The three passes run in PostEvolve in this order; if any of them is null or not valid,
    /// PostEvolve does nothing that frame.
    /// </summary>
    [SerializeField]
    HxFxSystemManager.EvolvePart impactCountPass = null;
    [SerializeField]
    HxFxSystemManager.EvolvePart impactRepackSumPass = null;
    [SerializeField]
    HxFxSystemManager.EvolvePart impactRepackPass = null;

    /// <summary>
    /// Holds ImpactIndexHeaderSize header entries followed by IndexPerImpact entries per collider;
    /// GrowColliderToImpactIndex replaces it with a new allocation.
    /// </summary>
    HxFxRWBuffer<uint> colliderToImpactIndex = null;

    HxFxRWBuffer<TImpact> newImpactBuffer = null;
    HxFxRWBuffer<TImpact> impactBuffer = null;

    /// <summary>
    /// Per-impact element read and written by the compute passes: two 32-bit words, a position and
    /// a remaining lifetime, 24 bytes in all, so field order and types set the element layout the
    /// passes see.
    /// </summary>
    public struct TImpact
    {
        public UInt32 ImpactIdAndColliderId;
        public UInt32 FlagsAndOtherData;
        public Vector3 LocalPosition;
        public float LifetimeLeft;

        /// <summary>
        /// Zero-filled record used as the fill value when the impact buffers are created.
        /// </summary>
        public static TImpact DefaultValue()
        {
            TImpact ret = new TImpact();

            ret.ImpactIdAndColliderId   = 0;
            ret.FlagsAndOtherData       = 0;
            ret.LocalPosition           = UnityEngine.Vector3.zero;
            ret.LifetimeLeft            = 0.0f;

            return ret;
        }
    };

    /// <summary>
    /// Shader-side names bound on the passes; an Input and an Output name for the same buffer refer
    /// to its read and written sides.
    /// </summary>
    public static readonly string InputImpactsBufferName                = "_inputImpacts";
    public static readonly string OutputNewImpactsBufferName            = "_outputNewImpacts";
    public static readonly string InputNewImpactsBufferName             = "_inputNewImpacts";
    public static readonly string OutputImpactsBufferName               = "_outputImpacts";
    public static readonly string InputColliderToImpactIndex            = "_inputColliderToImpactIndex";
    public static readonly string OutputColliderToImpactIndex           = "_outputColliderToImpactIndex";
    public static readonly string CyrotorTimeParameterName            = "_CyrotorTime";
    public static readonly string ColliderCountParameterName            = "_ColliderCount";

    /// <summary>
    /// Cached ids for the names above; -1 means not yet looked up. They are static, so every
    /// instance shares them.
    /// </summary>
    static int inputImpactsBufferNameId         = -1;
    static int outputNewImpactsBufferNameId     = -1;
    static int inputNewImpactsBufferNameId      = -1;
    static int outputImpactsBufferNameId        = -1;
    static int inputColliderToImpactIndexId     = -1;
    static int outputColliderToImpactIndexId    = -1;
    static int cyrotorTimeParameterNameId     = -1;
    static int colliderCountParameterNameId     = -1;

    /// <summary>
    /// Index layout: 8 header entries, then 2 entries per collider. For example, 100 colliders need
    /// 100 * 2 + 8 = 208 entries.
    /// </summary>
    public static readonly int ImpactIndexHeaderSize            = 8;
    public static readonly int IndexPerImpact                   = 2;

    /// <summary>
    /// Slots in the global index buffer that PreEvolve fills and that the count and repack passes
    /// receive through the global index buffer.
    /// </summary>
    public static readonly int MaxImpactCountIndex              = 17;
    public static readonly int MaxNewImpactCountIndex           = 18;
    public static readonly int NewImpactCountIndex              = 19;

    static private void FillNameIdIFN()
    {
        // Only the first id is tested because this block assigns all eight together.
        if (inputImpactsBufferNameId == -1)
        {
            inputImpactsBufferNameId         = HxFxSystemManager.EvolvePart.GetStringId(InputImpactsBufferName);
            outputNewImpactsBufferNameId     = HxFxSystemManager.EvolvePart.GetStringId(OutputNewImpactsBufferName);
            inputNewImpactsBufferNameId      = HxFxSystemManager.EvolvePart.GetStringId(InputNewImpactsBufferName);
            outputImpactsBufferNameId        = HxFxSystemManager.EvolvePart.GetStringId(OutputImpactsBufferName);
            inputColliderToImpactIndexId     = HxFxSystemManager.EvolvePart.GetStringId(InputColliderToImpactIndex);
            outputColliderToImpactIndexId    = HxFxSystemManager.EvolvePart.GetStringId(OutputColliderToImpactIndex);
            cyrotorTimeParameterNameId     = HxFxSystemManager.EvolvePart.GetStringId(CyrotorTimeParameterName);
            colliderCountParameterNameId     = HxFxSystemManager.EvolvePart.GetStringId(ColliderCountParameterName);
        }
    }

    /// <summary>
    /// Replaces the index with a new buffer of newSize entries filled with 0; the old buffer is
    /// released and its contents are not carried over.
    /// </summary>
    void GrowColliderToImpactIndex(int newSize)
    {
        if (colliderToImpactIndex != null)
        {
            colliderToImpactIndex.Release();
            colliderToImpactIndex = null;
        }
        const HxFxRwBufferOption Option = HxFxRwBufferOption.DEBUG_NAME | HxFxRwBufferOption.KEEP_A_COPY_OF_DATA | HxFxRwBufferOption.USE_SWITCH;
        colliderToImpactIndex = new HxFxRWBuffer<uint>("colliderToImpactIndex", newSize, 0, Option, 64);
        colliderToImpactIndex.Create(true);
    }

    public override void Load(IHxFxSystem hxFxSystemManager)
    {
        base.Load(hxFxSystemManager);

        // Ids must be cached before AddEvolveParameters or PostEvolve bind any buffer by id.
        FillNameIdIFN();

        HxFxParameterBufferInitializer parameterBufferInitializer = hxFxSystemManager.GetHxFxSystemComponent<HxFxParameterBufferInitializer>();

        // Initial index size comes from the collider parameter buffer size; PostEvolve grows it
        // when more colliders need slots.
        GrowColliderToImpactIndex(parameterBufferInitializer.ColliderParameterBufferSize);

        {
            const HxFxRwBufferOption newImpactOption = HxFxRwBufferOption.DEBUG_NAME;

            // One-sided: evolve parts write it through AddEvolveParameters, and the count and
            // repack passes read it in the same frame.
            newImpactBuffer = new HxFxRWBuffer<TImpact>("newImpactBuffer", newImpactBufferSize, TImpact.DefaultValue(), newImpactOption, 64);
            newImpactBuffer.Create(true);
        }

        {
            const HxFxRwBufferOption Option = HxFxRwBufferOption.DEBUG_NAME
                                            | HxFxRwBufferOption.USE_SWITCH;

            // USE_SWITCH gives it two sides, so the repack pass can read the previous list while
            // writing the repacked one.
            impactBuffer = new HxFxRWBuffer<TImpact>("impactBuffer", impactBufferSize, TImpact.DefaultValue(), Option, 64);
            impactBuffer.Create(true);
        }

        // A pass that ends up null or not valid here makes PostEvolve skip all three passes.
        HxFxSystemManager.EvolvePart.LoadIFP(impactCountPass, false);
        HxFxSystemManager.EvolvePart.LoadIFP(impactRepackSumPass, false);
        HxFxSystemManager.EvolvePart.LoadIFP(impactRepackPass, false);
    }

    public override void Unload()
    {
        base.Unload();

        // Each buffer is released only if present and is then cleared, so a second Unload releases
        // nothing.
        if (colliderToImpactIndex != null)
        {
            colliderToImpactIndex.Release();
            colliderToImpactIndex = null;
        }

        if (newImpactBuffer != null)
        {
            newImpactBuffer.Release();
            newImpactBuffer = null;
        }

        if (impactBuffer != null)
        {
            impactBuffer.Release();
            impactBuffer = null;
        }
    }

    public override void PreEvolve(IHxFxSystem hxFxSystemManager, int[] globalIndexBuffer, float[] globalFloatBuffer)
    {
        // Capacities are published again every frame, and the new-impact count is reset to 0 so
        // that new impacts written this frame start from an empty list.
        globalIndexBuffer[MaxImpactCountIndex] = impactBufferSize;
        globalIndexBuffer[MaxNewImpactCountIndex] = newImpactBufferSize;
        globalIndexBuffer[NewImpactCountIndex] = 0;

        // Runs every frame before the evolve parts read the index bound in AddEvolveParameters.
        colliderToImpactIndex.ApplyToBack();
    }

    public override void AddEvolveParameters(IHxFxSystem hxFxSystemManager, HxFxSystemManager.EvolvePart evolvePart)
    {
        // Evolve parts read the current impacts and index and write into newImpactBuffer; only the
        // output binding uses SetUniformOptions.None.
        evolvePart.SetFrontBuffer(inputImpactsBufferNameId, InputImpactsBufferName, impactBuffer, HxFxSystemManager.EvolvePart.SetUniformOptions.NotFound);
        evolvePart.SetFrontBuffer(inputColliderToImpactIndexId, InputColliderToImpactIndex, colliderToImpactIndex, HxFxSystemManager.EvolvePart.SetUniformOptions.NotFound);
        evolvePart.SetFrontBuffer(outputNewImpactsBufferNameId, OutputNewImpactsBufferName, newImpactBuffer, HxFxSystemManager.EvolvePart.SetUniformOptions.None);
    }

    public override void AddDebugRenderParameters(IHxFxSystem hxFxSystemManager, int rendererContextIndex, int renderLayerIndex, Material renderMaterial, MaterialPropertyBlock materialPropertyBlock)
    {
        impactBuffer.AddToMaterialForDebugPurpose(InputImpactsBufferName, renderMaterial, materialPropertyBlock);
        colliderToImpactIndex.AddToMaterialForDebugPurpose(InputColliderToImpactIndex, renderMaterial, materialPropertyBlock);
    }

    public override void PostEvolve(IHxFxSystem hxFxSystemManager)
    {
        // Returning here also skips both buffer switches, so the sides of the index and impact
        // buffers stay as they were.
        if (impactCountPass == null || impactCountPass.IsValid == false
         || impactRepackSumPass == null || impactRepackSumPass.IsValid == false
         || impactRepackPass == null || impactRepackPass.IsValid == false)
        {
            return;
        }

        // Switched before the count pass, so the pass reads the index through the back side and
        // writes the front side.
        colliderToImpactIndex.Switch();

        HxFxParameterBufferInitializer parameterBufferInitializer = hxFxSystemManager.GetHxFxSystemComponent<HxFxParameterBufferInitializer>();
        // The highest unique id plus one, so ids 0 through max each get a slot. For example, a
        // highest id of 99 gives 100 colliders and a need of 208 entries.
        int colliderCount = parameterBufferInitializer.MaxColliderImpactUniqueId() + 1;

        int neededInputColliderToImpactIndex = colliderCount * IndexPerImpact + ImpactIndexHeaderSize;

        // Grows by doubling at most once per frame: with 128 entries and a need of 300, it becomes
        // 256 now and 512 on the next frame if the need stays. The new buffer starts zeroed.
        if (colliderToImpactIndex.Size < neededInputColliderToImpactIndex)
        {
            GrowColliderToImpactIndex(colliderToImpactIndex.Size * 2);
        }

        HxFxSystemAbstractTimeParameter timeParameter = hxFxSystemManager.GetHxFxSystemComponent<HxFxSystemAbstractTimeParameter>();

        // The value bound as _CyrotorTime is the frame delta time, not an absolute time.
        float currentDeltaTime = timeParameter.CurrentDeltaTime;

        {
            impactCountPass.SetBackBuffer(inputColliderToImpactIndexId, InputColliderToImpactIndex, colliderToImpactIndex, HxFxSystemManager.EvolvePart.SetUniformOptions.NotFound);
            impactCountPass.SetFrontBuffer(inputImpactsBufferNameId, InputImpactsBufferName, impactBuffer, HxFxSystemManager.EvolvePart.SetUniformOptions.NotFound);
            impactCountPass.SetFrontBuffer(inputNewImpactsBufferNameId, InputNewImpactsBufferName, newImpactBuffer, HxFxSystemManager.EvolvePart.SetUniformOptions.NotFound);

            impactCountPass.SetFrontBuffer(HxFxSystemManager.GlobalIndexBufferNameId, HxFxSystemManager.GlobalIndexBufferName,
                                           hxFxSystemManager.GetHxFxRWBuffer(HxFxSystemBufferType.Index),
                                           HxFxSystemManager.EvolvePart.SetUniformOptions.NotFound);

            impactCountPass.SetFrontBuffer(HxFxSystemManager.GlobalFloatBufferNameId, HxFxSystemManager.GlobalFloatBufferName,
                                           hxFxSystemManager.GetHxFxRWBuffer(HxFxSystemBufferType.Float),
                                           HxFxSystemManager.EvolvePart.SetUniformOptions.NotFound);

            impactCountPass.SetInt(colliderCountParameterNameId, ColliderCountParameterName, colliderCount);
            impactCountPass.SetFloat(cyrotorTimeParameterNameId, CyrotorTimeParameterName, currentDeltaTime);

            impactCountPass.SetFrontBuffer(HxFxSystemManager.AssertBufferNameId, HxFxSystemManager.AssertBufferName,
                                           hxFxSystemManager.GetHxFxRWBuffer(HxFxSystemBufferType.Assert));
                                           
            impactCountPass.SetFrontBuffer(outputColliderToImpactIndexId, OutputColliderToImpactIndex, colliderToImpactIndex);

            // Dispatch size comes from the pass's own block dimensions, not from colliderCount.
            impactCountPass.Dispatch(impactCountPass.BlockWidth, impactCountPass.BlockHeight, 1);
        }

        // Switched again so that the index the count pass wrote becomes the back side the sum pass
        // reads.
        colliderToImpactIndex.Switch();

        {
            impactRepackSumPass.SetInt(colliderCountParameterNameId, ColliderCountParameterName, colliderCount);

            impactRepackSumPass.SetBackBuffer(inputColliderToImpactIndexId, InputColliderToImpactIndex, colliderToImpactIndex, HxFxSystemManager.EvolvePart.SetUniformOptions.NotFound);

            impactRepackSumPass.SetFrontBuffer(HxFxSystemManager.AssertBufferNameId, HxFxSystemManager.AssertBufferName,
                                               hxFxSystemManager.GetHxFxRWBuffer(HxFxSystemBufferType.Assert));

            impactRepackSumPass.SetFrontBuffer(outputColliderToImpactIndexId, OutputColliderToImpactIndex, colliderToImpactIndex);

            // A single group, so the pass covers all colliderCount entries in one dispatch.
            impactRepackSumPass.Dispatch(1, 1, 1);
        }

        // Switching the impacts lets the repack pass read the previous list through the back side
        // and write the repacked list to the front side, which AddEvolveParameters binds as input
        // next frame.
        impactBuffer.Switch();

        {
            // The index is not switched again, so this pass reads the count pass output through
            // the back side and writes the front side the sum pass wrote.
            impactRepackPass.SetBackBuffer(inputColliderToImpactIndexId, InputColliderToImpactIndex, colliderToImpactIndex, HxFxSystemManager.EvolvePart.SetUniformOptions.NotFound);
            impactRepackPass.SetBackBuffer(inputImpactsBufferNameId, InputImpactsBufferName, impactBuffer, HxFxSystemManager.EvolvePart.SetUniformOptions.NotFound);
            impactRepackPass.SetFrontBuffer(inputNewImpactsBufferNameId, InputNewImpactsBufferName, newImpactBuffer, HxFxSystemManager.EvolvePart.SetUniformOptions.NotFound);
            
            impactRepackPass.SetFrontBuffer(HxFxSystemManager.GlobalIndexBufferNameId, HxFxSystemManager.GlobalIndexBufferName,
                                            hxFxSystemManager.GetHxFxRWBuffer(HxFxSystemBufferType.Index),
                                            HxFxSystemManager.EvolvePart.SetUniformOptions.NotFound);

            impactRepackPass.SetFrontBuffer(HxFxSystemManager.GlobalFloatBufferNameId, HxFxSystemManager.GlobalFloatBufferName,
                                            hxFxSystemManager.GetHxFxRWBuffer(HxFxSystemBufferType.Float),
                                            HxFxSystemManager.EvolvePart.SetUniformOptions.NotFound);

            impactRepackPass.SetInt(colliderCountParameterNameId, ColliderCountParameterName, colliderCount);
            impactRepackPass.SetFloat(cyrotorTimeParameterNameId, CyrotorTimeParameterName, currentDeltaTime);

            impactRepackPass.SetFrontBuffer(outputImpactsBufferNameId, OutputImpactsBufferName, impactBuffer);
            impactRepackPass.SetFrontBuffer(outputColliderToImpactIndexId, OutputColliderToImpactIndex, colliderToImpactIndex);

            impactRepackPass.SetFrontBuffer(HxFxSystemManager.AssertBufferNameId, HxFxSystemManager.AssertBufferName,
                                            hxFxSystemManager.GetHxFxRWBuffer(HxFxSystemBufferType.Assert));

            impactRepackPass.Dispatch(impactRepackPass.BlockWidth, impactRepackPass.BlockHeight, 1);
        }
    }

    public override int ComputeNeededFlags()
    {
        return 8;
    }
}
