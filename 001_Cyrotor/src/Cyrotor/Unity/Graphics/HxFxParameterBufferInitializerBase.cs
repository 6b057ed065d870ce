/*
 * Sets up two GPU-side resources that the evolve pass needs. The first is the evolver-material
 * parameter buffer, created through the system's HxFxSystemParameterBufferManager. The second is
 * an int buffer of per-material particle counters used for debugging. Load resolves the shader
 * name IDs, checks the configured name and size, creates both buffers, and must run before any
 * other member is used. Each evolve, AddEvolveParameters passes the debug on/off flag and binds
 * the counter buffer. GetEvolverMaterialFromIndex maps a parameter index back to the material that
 * registered it, and Unload releases the counter buffer.
 */
using System;
using UnityEngine;
using Diagnostics = Cyrotor.Diagnostics;


namespace Cyrotor.Unity.Graphics
{
    public class HxFxParameterBufferInitializerBase : HxFxSystemComponent
    {
        /// <summary>
        /// Static, so all instances share these IDs; every Load looks them up again from the same
        /// constant names.
        /// </summary>
        private static int countPerMaterialActivatedShaderNameId = -1;
        private static int countPerMaterialBufferShaderNameId = -1;


        /// <summary>
        /// Number of int counters per material; the Offset_ constants below name the four slots, 0
        /// to 3.
        /// </summary>
        public static readonly int IntegerPerMaterial = 4;
        public static readonly string CountPerMaterialActivatedShaderName = "_CountPerMaterialActivated";
        public bool AllowParticleCountPerMaterialDebug = true;

        public static readonly string CountPerMaterialBufferShaderName = "_CountPerMaterial";
        public static readonly int Offset_Living = 0;
        public static readonly int Offset_SubEmitted = 1;
        public static readonly int Offset_GPUCreated = 2;
        public static readonly int Offset_CPUCreated = 3;


        /// <summary>
        /// Both this name and the size below are checked in Load and passed to CreateBuffer;
        /// changing them after Load has no effect until the next Load.
        /// </summary>
        public string FxEvolverMaterialParameterBufferName = "_EvolverMaterial";
        public int FxEvolverMaterialParameterBufferSize = 256;




        // Debug
        [SerializeField()]
        private int countPerMaterialSize = 1024;
        /// <summary>
        /// Readable and writable by both CPU and GPU and double-buffered, per the options passed in
        /// CreateBuffers.
        /// </summary>
        private HxFxRWBuffer<int> countPerMaterialComputeBuffer;




        private HxFxSystemParameterBuffer<HxFxEvolverMaterialParameter> hxFxEvolverMaterialParamBuffer;

        public override void Load(IHxFxSystem hxFxSystemManager)
        {
            base.Load(hxFxSystemManager);

            countPerMaterialActivatedShaderNameId = HxFxSystemManager.EvolvePart.GetStringId(CountPerMaterialActivatedShaderName);
            countPerMaterialBufferShaderNameId = HxFxSystemManager.EvolvePart.GetStringId(CountPerMaterialBufferShaderName);

            // These checks only log through Diagnostics; Load carries on to create the buffer with
            // whatever values are set.
            if (this.FxEvolverMaterialParameterBufferSize <= 0)
                Diagnostics.LogError("In object {0}, property {1} should be greater than {2}", this.name, "FxEvolverMaterialParameterBufferSize", 0);
            if (this.FxEvolverMaterialParameterBufferName == null || this.FxEvolverMaterialParameterBufferName.Length == 0)
                Diagnostics.LogError("In object {0}, property {1} should be defined", this.name, "FxEvolverMaterialParameterBufferName");

            HxFxSystemParameterBufferManager hxFxSystemParameterBufferManager = hxFxSystemManager.GetHxFxSystemComponent<HxFxSystemParameterBufferManager>();

            if (hxFxSystemParameterBufferManager == null)
                Diagnostics.LogError("In component {0}, Unable to find componennt of type {1}", this.name, "HxFxSystemParameterBufferManager");
            if (hxFxSystemManager == null)
                Diagnostics.LogError("In component {0}, Unable to find componennt of type {1}", this.name, "HxFxSystemManager");

            // The size is cast to uint here, after the positivity check above has logged any
            // problem.
            HxFxSystemParameterBuffer<HxFxEvolverMaterialParameter> hxFxEvolverMaterialParamBuffer = hxFxSystemParameterBufferManager.CreateBuffer( this.FxEvolverMaterialParameterBufferName, HxFxEvolverMaterialParameter.DefaultValue(), hxFxSystemManager, (uint)this.FxEvolverMaterialParameterBufferSize, 1);

            this.hxFxEvolverMaterialParamBuffer = hxFxEvolverMaterialParamBuffer;

            LoadDebug();
        }
        public override void Unload()
        {
            base.Unload();

            UnloadDebug();
        }
        public override int ComputeNeededFlags()
        {
            return (int)HxFxEvolverNeededFlags.ParameterBuffer;
        }

        /// <summary>
        /// Linear scan over the registered parameters that returns the material of the first entry
        /// whose Index matches. Null slots are skipped. If no entry matches, it returns null.
        /// </summary>
        public HxFxEvolverMaterial GetEvolverMaterialFromIndex(uint index)
        {
            HxFxSystemParameter<HxFxEvolverMaterialParameter>[] ps = this.hxFxEvolverMaterialParamBuffer.RegisteredParameters;
            int psNb = ps.Length;

            for (int i = 0; i < psNb; ++i)
            {

                HxFxSystemParameter<HxFxEvolverMaterialParameter> pInter = ps[i];

                if (pInter != null && pInter.Index == index)
                {
                    HxFxEvolverMaterial.HxEvolverMaterialFxSystemParameter p = pInter as HxFxEvolverMaterial.HxEvolverMaterialFxSystemParameter;
                    return p.EvolverMaterial;
                }

            }

            return null;

        }

        public override void AddEvolveParameters(IHxFxSystem hxFxSystemManager, HxFxSystemManager.EvolvePart evolverPart)
        {

            // The counter buffer is bound every evolve even when the debug flag is 0; the flag
            // only tells the shader whether to use it.
            evolverPart.SetInt(countPerMaterialActivatedShaderNameId, CountPerMaterialActivatedShaderName, AllowParticleCountPerMaterialDebug ? 1 : 0);
            evolverPart.SetFrontBuffer(countPerMaterialBufferShaderNameId, CountPerMaterialBufferShaderName, this.countPerMaterialComputeBuffer);


        }

        /// <summary>
        /// Adds nothing to the base behaviour.
        /// </summary>
        public override void PreEvolve(IHxFxSystem hxFxSystemManager, int[] globalIndexBuffer, float[] globalFloatBuffer)
        {
            base.PreEvolve(hxFxSystemManager, globalIndexBuffer, globalFloatBuffer);


        }



        private void LoadDebug()
        {
            CreateBuffers();
        }

        private void CreateBuffers()
        {
            // With the default countPerMaterialSize of 1024, the buffer holds 1024 × 4 = 4096
            // ints, all starting at 0.
            this.countPerMaterialComputeBuffer = new HxFxRWBuffer<int>("countPerMaterialComputeBuffer", countPerMaterialSize * IntegerPerMaterial, 0, HxFxRwBufferOption.CPUReadable | HxFxRwBufferOption.CPUWritable | HxFxRwBufferOption.GPUWritable | HxFxRwBufferOption.DoubleBuffer, 64);

            this.countPerMaterialComputeBuffer.Create(true);


        }

        private void UnloadDebug()
        {
            DestroyBuffers();
        }

        /// <summary>
        /// The null check and reset make a second Unload skip the release.
        /// </summary>
        private void DestroyBuffers()
        {
            if (countPerMaterialComputeBuffer != null)
            {
                countPerMaterialComputeBuffer.Release();
                countPerMaterialComputeBuffer = null;
            }
        }
    }
}
