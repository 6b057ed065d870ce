/*
 * Keeps a fixed-size set of sound sources on the GPU, sorts them there, and reads them back so the
 * CPU can fetch them in sorted order. Load creates three buffers: the sound source buffer, a small
 * statistics buffer, and a double-buffered index buffer for sorting; Unload releases them. Each
 * frame PreEvolve publishes the listener and the source limit, and reads back the results of the
 * previous frame. AddEvolveParameters binds the output buffer and the listener into the system's
 * evolve pass. PostEvolve then counts the sources and runs the pre-sort pass followed by either a
 * single-dispatch quick sort or a multi-pass merge sort.
 */
#define ENABLE_DIAGNOSTICS

using Cyrotor.Unity.Graphics;
using UnityEngine;
using UnityEngine.Scripting;

namespace Cyrotor.Unity.Graphics
{
    /// <summary>
    /// T is the per-source record written by the GPU; GetDefaultValue supplies the value its buffer
    /// is filled with at creation. Static name IDs are per closed generic type, so each T resolves
    /// its own IDs once, using -1 as "not yet resolved".
    /// </summary>
    public abstract class HxFxSystemComponentAbstractSoundManager<T> : HxFxSystemComponent where T : struct
    {
        public static readonly string ListenerPositionParameterName = "_ListenerPosition";
        public static readonly string ListenerRotationParameterName = "_ListenerRotation";
        public static int listenerPositionParameterNameId = -1;
        public static int listenerRotationParameterNameId = -1;
        /// <summary>
        /// Packed for the shader by UpdateListener each PreEvolve and bound by AddEvolveParameters.
        /// </summary>
        private Vector4 listenerPosition;
        private Vector4 listenerRotation;
        private static int outputSortSoundSourceIndicesBufferNameId = -1;
        private static int inputSortSoundSourceIndicesBufferNameId = -1;
        private static int passIndexShaderParameterNameId = -1;
        private static readonly string OutputSortSoundSourceIndicesBufferName = "_OutputSortSoundSourceIndices";
        private static readonly string InputSortSoundSourceIndicesBufferName = "_InputSortSoundSourceIndices";
        private static readonly string PassIndexShaderParameterName = "_PassIndex";
        /// <summary>
        /// Holds 2 * maxSoundSource uints, read in pairs by GetSortedParticle, and is double
        /// buffered so merge-sort passes can ping-pong between its halves.
        /// </summary>
        private HxFxRWBuffer<uint> soundSourceSortComputeBuffer;
        private uint[] soundSourceSortComputeBufferData;
        [SerializeField]
        private HxFxSystemManager.EvolvePart preSortPass;
        [SerializeField]
        private HxFxSystemManager.EvolvePart parallelMergeSortPass;
        [SerializeField]
        private HxFxSystemManager.EvolvePart quickSortPass;
        /// <summary>
        /// Set by LoadSort when the pre-sort or merge-sort pass fails to load; once set, both
        /// PreEvolveSort and PostEvolveSort do nothing.
        /// </summary>
        private bool hasLoadError;
        [SerializeField]
        protected bool disableSoundReadback;
        private static readonly string OutputSoundSourceBufferName = "_OutputSoundSource";
        private static readonly string InputSoundSourceBufferName = "_InputSoundSource";
        private static readonly string SoundStatisticsBufferName = "_SoundStatistics";
        private static int outputSoundSourceBufferNameId = -1;
        private static int inputSoundSourceBufferNameId = -1;
        private static int soundStatisticsBufferNameId = -1;
        /// <summary>
        /// Slots in the global index buffer that PreEvolve writes each frame: the source limit and
        /// a count reset to zero.
        /// </summary>
        private const int MaxSoundSourceCountIndex = 13;
        private const int SoundSourceCountIndex = 14;
        private const int SoundStatisticsCountIndex = 0;
        [SerializeField]
        private int maxSoundSource = 2000;
        [SerializeField]
        private HxFxSystemManager.EvolvePart getSoundSourceCountPass;
        private HxFxRWBuffer<T> soundSourceComputeBuffer;
        private HxFxRWBuffer<int> soundSourceStatisticsBuffer;
        /// <summary>
        /// Stays false until the first PostEvolve, so the first PreEvolve does not read back or
        /// switch buffers that no evolve has written.
        /// </summary>
        private bool hasDoneAFullEvolveAlready;
        private T[] soundSourceComputeBufferData;
        private int[] soundSourceStatisticsBufferData;

        protected abstract T GetDefaultValue();

        /// <summary>
        /// Overrides fill in the listener pose; the base leaves the caller's zero position and
        /// identity rotation, which UpdateListener then sends unchanged.
        /// </summary>
        protected virtual void GetListenerInfo(ref Vector3 position, ref Quaternion rotation)
        {
        }

        /// <summary>
        /// Uses the position ID as the sentinel for both listener IDs, since they are always
        /// resolved together.
        /// </summary>
        private void LoadListener()
        {
            if (HxFxSystemComponentAbstractSoundManager<T>.listenerPositionParameterNameId != -1)
                return;
            HxFxSystemComponentAbstractSoundManager<T>.listenerPositionParameterNameId = HxFxSystemManager.EvolvePart.GetStringId(HxFxSystemComponentAbstractSoundManager<T>.ListenerPositionParameterName);
            HxFxSystemComponentAbstractSoundManager<T>.listenerRotationParameterNameId = HxFxSystemManager.EvolvePart.GetStringId(HxFxSystemComponentAbstractSoundManager<T>.ListenerRotationParameterName);
        }

        private void UpdateListener()
        {
            Vector3 position = Vector3.zero;
            Quaternion rotation = Quaternion.identity;
            this.GetListenerInfo(ref position, ref rotation);
            // w is 0 for the position; the rotation quaternion is passed as x, y, z, w so the
            // shader gets all four components.
            this.listenerPosition = new Vector4(position.x, position.y, position.z, 0.0f);
            this.listenerRotation = new Vector4(rotation.x, rotation.y, rotation.z, rotation.w);
        }

        /// <summary>
        /// Exposes the array taken from the sort buffer's ReadContent at load, so callers see
        /// whatever the readback in PreEvolveSort leaves there.
        /// </summary>
        protected uint[] SoundSourceSortComputeBufferData
        {
            get
            {
                return this.soundSourceSortComputeBufferData;
            }
        }

        /// <summary>
        /// Called from PreEvolve after the buffer switches, so the sort data read here is what the
        /// previous frame's PostEvolve produced.
        /// </summary>
        private void PreEvolveSort()
        {
            if (this.hasLoadError)
                return;
            if (this.soundSourceSortComputeBuffer != null && !this.disableSoundReadback)
                this.soundSourceSortComputeBuffer.ReadData();
        }

        /// <summary>
        /// The pre-sort pass must come first because it fills the index buffer that either sort
        /// then orders; the plugin flag picks between the two sorts.
        /// </summary>
        private void PostEvolveSort(IHxFxSystem hxFxSystemManager)
        {
            if (this.hasLoadError)
                return;
            this.PreSortPass();
            if (HxFxPlugin.DefaultSupportHxFxPlugin)
                this.QuickSort(this.quickSortPass, hxFxSystemManager);
            else
                this.ParallelMergeSort(this.parallelMergeSortPass);
        }

        /// <summary>
        /// Reads the sources and statistics read-only and writes the initial index pairs, one
        /// thread per possible source.
        /// </summary>
        private void PreSortPass()
        {
            int blockWidth = this.preSortPass.BlockWidth;
            this.preSortPass.SetFrontBuffer(HxFxSystemComponentAbstractSoundManager<T>.inputSoundSourceBufferNameId, HxFxSystemComponentAbstractSoundManager<T>.InputSoundSourceBufferName, this.soundSourceComputeBuffer, HxFxSystemManager.EvolvePart.SetUniformOptions.gpuReadonly);
            this.preSortPass.SetFrontBuffer(HxFxSystemComponentAbstractSoundManager<T>.soundStatisticsBufferNameId, HxFxSystemComponentAbstractSoundManager<T>.SoundStatisticsBufferName, this.soundSourceStatisticsBuffer, HxFxSystemManager.EvolvePart.SetUniformOptions.gpuReadonly);
            this.preSortPass.SetFrontBuffer(HxFxSystemComponentAbstractSoundManager<T>.outputSortSoundSourceIndicesBufferNameId, HxFxSystemComponentAbstractSoundManager<T>.OutputSortSoundSourceIndicesBufferName, this.soundSourceSortComputeBuffer, HxFxSystemManager.EvolvePart.SetUniformOptions.noOption);
            // Rounds the group count up: with 2000 sources and a block width of 64, (2000 + 63) /
            // 64 = 32 groups, covering 2048 threads.
            this.preSortPass.Dispatch((this.maxSoundSource + blockWidth - 1) / blockWidth, 1, 1);
        }

        private void ParallelMergeSort(HxFxSystemManager.EvolvePart sortPass)
        {
            if (sortPass == null || !sortPass.IsValid)
            {
                Diagnostics.LogError("Unable to do ParallelSortPass", new object[0]);
            }
            else
            {
                // passCount is the smallest n with 2^n >= maxSoundSource; for 2000 the loop stops
                // at 11, because 1 << 10 = 1024 is too small and 1 << 11 = 2048 is enough.
                int blockWidth = sortPass.BlockWidth;
                int passCount = 0;
                while (1 << passCount < this.maxSoundSource)
                    ++passCount;
                for (int index = 0; index < passCount; ++index)
                {
                    // Switching before each pass makes the previous pass's output the back buffer,
                    // which is bound as the read-only input while the front buffer receives this
                    // pass's output.
                    this.soundSourceSortComputeBuffer.Switch();
                    // The pass index tells the shader which merge width to use on this dispatch.
                    sortPass.SetInt(HxFxSystemComponentAbstractSoundManager<T>.passIndexShaderParameterNameId, HxFxSystemComponentAbstractSoundManager<T>.PassIndexShaderParameterName, index, HxFxSystemManager.EvolvePart.SetUniformOptions.noOption);
                    sortPass.SetBackBuffer(HxFxSystemComponentAbstractSoundManager<T>.inputSortSoundSourceIndicesBufferNameId, HxFxSystemComponentAbstractSoundManager<T>.InputSortSoundSourceIndicesBufferName, this.soundSourceSortComputeBuffer, HxFxSystemManager.EvolvePart.SetUniformOptions.gpuReadonly);
                    sortPass.SetFrontBuffer(HxFxSystemComponentAbstractSoundManager<T>.outputSortSoundSourceIndicesBufferNameId, HxFxSystemComponentAbstractSoundManager<T>.OutputSortSoundSourceIndicesBufferName, this.soundSourceSortComputeBuffer, HxFxSystemManager.EvolvePart.SetUniformOptions.noOption);
                    sortPass.SetFrontBuffer(HxFxSystemComponentAbstractSoundManager<T>.soundStatisticsBufferNameId, HxFxSystemComponentAbstractSoundManager<T>.SoundStatisticsBufferName, this.soundSourceStatisticsBuffer, HxFxSystemManager.EvolvePart.SetUniformOptions.noOption);
                    sortPass.Dispatch((this.maxSoundSource + blockWidth - 1) / blockWidth, 1, 1);
                }
            }
        }

        /// <summary>
        /// Sorts in one dispatch of a single group, unlike the merge sort; it also binds the
        /// system's assert buffer. If this pass is invalid, the error is logged every frame but
        /// hasLoadError is not set.
        /// </summary>
        private void QuickSort(HxFxSystemManager.EvolvePart sortPass, IHxFxSystem hxFxSystemManager)
        {
            if (sortPass == null || !sortPass.IsValid)
            {
                Diagnostics.LogError("Unable to do HxFxSystemComponentAbstractSoundManager.QuickSort", new object[0]);
            }
            else
            {
                sortPass.SetFrontBuffer(HxFxSystemComponentAbstractSoundManager<T>.outputSortSoundSourceIndicesBufferNameId, HxFxSystemComponentAbstractSoundManager<T>.OutputSortSoundSourceIndicesBufferName, this.soundSourceSortComputeBuffer, HxFxSystemManager.EvolvePart.SetUniformOptions.noOption);
                sortPass.SetFrontBuffer(HxFxSystemComponentAbstractSoundManager<T>.soundStatisticsBufferNameId, HxFxSystemComponentAbstractSoundManager<T>.SoundStatisticsBufferName, this.soundSourceStatisticsBuffer, HxFxSystemManager.EvolvePart.SetUniformOptions.gpuReadonly);
                sortPass.SetFrontBuffer(HxFxSystemManager.AssertBufferNameId, HxFxSystemManager.AssertBufferName, hxFxSystemManager.GetHxFxRWBuffer(HxFxSystemBufferType.Assert), HxFxSystemManager.EvolvePart.SetUniformOptions.noOption);
                sortPass.Dispatch(1, 1, 1);
            }
        }

        /// <summary>
        /// Resolves the sort name IDs once per T, then allocates the index buffer and loads the
        /// three sort passes. Only the pre-sort and merge-sort passes can set hasLoadError.
        /// </summary>
        private void LoadSort()
        {
            if (HxFxSystemComponentAbstractSoundManager<T>.outputSortSoundSourceIndicesBufferNameId == -1)
            {
                HxFxSystemComponentAbstractSoundManager<T>.outputSortSoundSourceIndicesBufferNameId = HxFxSystemManager.EvolvePart.GetStringId(HxFxSystemComponentAbstractSoundManager<T>.OutputSortSoundSourceIndicesBufferName);
                HxFxSystemComponentAbstractSoundManager<T>.inputSortSoundSourceIndicesBufferNameId = HxFxSystemManager.EvolvePart.GetStringId(HxFxSystemComponentAbstractSoundManager<T>.InputSortSoundSourceIndicesBufferName);
                HxFxSystemComponentAbstractSoundManager<T>.passIndexShaderParameterNameId = HxFxSystemManager.EvolvePart.GetStringId(HxFxSystemComponentAbstractSoundManager<T>.PassIndexShaderParameterName);
            }
            this.soundSourceSortComputeBuffer = new HxFxRWBuffer<uint>("soundSourceSortComputeBuffer", 2 * this.maxSoundSource, 0U, HxFxRwBufferOption.CPUReadable | HxFxRwBufferOption.CPUWritable | HxFxRwBufferOption.GPUWritable | HxFxRwBufferOption.DoubleBuffer | HxFxRwBufferOption.WriteContentWillNeverBeenModified, 64);
            this.soundSourceSortComputeBuffer.Create(true);
            // Keeps a reference to the buffer's CPU-side content for GetSortedParticle and
            // SoundSourceSortComputeBufferData.
            this.soundSourceSortComputeBufferData = this.soundSourceSortComputeBuffer.ReadContent;
            HxFxSystemManager.EvolvePart.LoadIFP(this.preSortPass, false);
            HxFxSystemManager.EvolvePart.LoadIFP(this.parallelMergeSortPass, false);
            HxFxSystemManager.EvolvePart.LoadIFP(this.quickSortPass, false);
            if (this.preSortPass == null || !this.preSortPass.IsValid)
                this.hasLoadError = true;
            if (this.parallelMergeSortPass == null || !this.parallelMergeSortPass.IsValid)
                this.hasLoadError = true;
        }

        /// <summary>
        /// Safe to call twice or before LoadSort, since a null buffer returns early.
        /// </summary>
        private void UnloadSort()
        {
            if (this.soundSourceSortComputeBuffer == null)
                return;
            this.soundSourceSortComputeBuffer.Release();
            this.soundSourceSortComputeBuffer = null;
        }

        /// <summary>
        /// Reads the first int of the statistics data taken at Load, which getSoundSourceCountPass
        /// writes; it throws if called before Load or after Unload, when the array is null.
        /// </summary>
        public int SoundSourceCount
        {
            get
            {
                return this.soundSourceStatisticsBufferData[0];
            }
        }

        public int MaxSoundSource
        {
            get
            {
                return this.maxSoundSource;
            }
        }

        public bool DisableSoundReadback
        {
            get
            {
                return this.disableSoundReadback;
            }
            set
            {
                this.disableSoundReadback = value;
            }
        }

        public virtual string GetAssetLayerName(int layerIndex)
        {
            return "Default";
        }

        public override int ComputeNeededFlags()
        {
            return 8;
        }

        /// <summary>
        /// Entries in the sort data come in pairs, and the first of each pair is a slot in the
        /// source array. For index 3 it reads entry 6 and returns the source at that slot. An index
        /// of maxSoundSource or more, or a slot of that size, runs past the array and throws.
        /// </summary>
        public T GetSortedParticle(int index)
        {
            uint sourceSlot = this.soundSourceSortComputeBufferData[index * 2];
            return this.soundSourceComputeBufferData[sourceSlot];
        }

        /// <summary>
        /// Order matters here: the listener and the global slots are set every frame, but the
        /// readback and switches run only after one full evolve. The switches happen whether or not
        /// readback is disabled.
        /// </summary>
        public override void PreEvolve(IHxFxSystem hxFxSystemManager, int[] globalIndexBuffer, float[] globalFloatBuffer)
        {
            base.PreEvolve(hxFxSystemManager, globalIndexBuffer, globalFloatBuffer);
            this.UpdateListener();
            globalIndexBuffer[HxFxSystemComponentAbstractSoundManager<T>.MaxSoundSourceCountIndex] = this.maxSoundSource;
            // The count slot is reset to zero before the evolve, which is expected to fill it in
            // during the frame.
            globalIndexBuffer[HxFxSystemComponentAbstractSoundManager<T>.SoundSourceCountIndex] = 0;
            if (!this.hasDoneAFullEvolveAlready)
                return;
            if (!this.disableSoundReadback)
            {
                this.soundSourceComputeBuffer.ReadData();
                this.soundSourceStatisticsBuffer.ReadData();
            }
            if ((this.soundSourceComputeBuffer.Options & HxFxRwBufferOption.DoubleBuffer) != 0)
                this.soundSourceComputeBuffer.Switch();
            if ((this.soundSourceStatisticsBuffer.Options & HxFxRwBufferOption.DoubleBuffer) != 0)
                this.soundSourceStatisticsBuffer.Switch();
            this.PreEvolveSort();
        }

        /// <summary>
        /// Binds this frame's output buffer and the listener values that UpdateListener computed in
        /// PreEvolve into the system's evolve pass.
        /// </summary>
        public override void AddEvolveParameters(IHxFxSystem hxFxSystemManager, HxFxSystemManager.EvolvePart evolvePart)
        {
            evolvePart.SetFrontBuffer(HxFxSystemComponentAbstractSoundManager<T>.outputSoundSourceBufferNameId, HxFxSystemComponentAbstractSoundManager<T>.OutputSoundSourceBufferName, this.soundSourceComputeBuffer, HxFxSystemManager.EvolvePart.SetUniformOptions.noOption);
            evolvePart.SetVector(HxFxSystemComponentAbstractSoundManager<T>.listenerPositionParameterNameId, HxFxSystemComponentAbstractSoundManager<T>.ListenerPositionParameterName, this.listenerPosition, HxFxSystemManager.EvolvePart.SetUniformOptions.noOption);
            evolvePart.SetVector(HxFxSystemComponentAbstractSoundManager<T>.listenerRotationParameterNameId, HxFxSystemComponentAbstractSoundManager<T>.ListenerRotationParameterName, this.listenerRotation, HxFxSystemManager.EvolvePart.SetUniformOptions.noOption);
        }

        /// <summary>
        /// Runs the count pass on the global index buffer and the statistics buffer before sorting,
        /// since the sort passes read those statistics.
        /// </summary>
        public override void PostEvolve(IHxFxSystem hxFxSystemManager)
        {
            HxFxAbstractRWBuffer hxFxRwBuffer = hxFxSystemManager.GetHxFxRWBuffer(HxFxSystemBufferType.GlobalIndex);
            this.getSoundSourceCountPass.SetFrontBuffer(HxFxSystemManager.GlobalIndexBufferNameId, HxFxSystemManager.GlobalIndexBufferName, hxFxRwBuffer, HxFxSystemManager.EvolvePart.SetUniformOptions.gpuReadonly);
            this.getSoundSourceCountPass.SetFrontBuffer(HxFxSystemComponentAbstractSoundManager<T>.soundStatisticsBufferNameId, HxFxSystemComponentAbstractSoundManager<T>.SoundStatisticsBufferName, this.soundSourceStatisticsBuffer, HxFxSystemManager.EvolvePart.SetUniformOptions.noOption);
            this.getSoundSourceCountPass.Dispatch(1, 1, 1);
            this.PostEvolveSort(hxFxSystemManager);
            // Marks that all buffers now hold GPU output, which enables readback in the next
            // PreEvolve.
            this.hasDoneAFullEvolveAlready = true;
            base.PostEvolve(hxFxSystemManager);
        }

        /// <summary>
        /// Resolves the buffer name IDs before base.Load, then creates the source buffer
        /// (maxSoundSource records) and the 4-int statistics buffer, both double buffered and
        /// readable on the CPU. LoadSort must run last because it loads passes that bind these
        /// buffers.
        /// </summary>
        public override void Load(IHxFxSystem hxFxSystemManager)
        {
            if (HxFxSystemComponentAbstractSoundManager<T>.outputSoundSourceBufferNameId == -1)
            {
                HxFxSystemComponentAbstractSoundManager<T>.outputSoundSourceBufferNameId = HxFxSystemManager.EvolvePart.GetStringId(HxFxSystemComponentAbstractSoundManager<T>.OutputSoundSourceBufferName);
                HxFxSystemComponentAbstractSoundManager<T>.inputSoundSourceBufferNameId = HxFxSystemManager.EvolvePart.GetStringId(HxFxSystemComponentAbstractSoundManager<T>.InputSoundSourceBufferName);
                HxFxSystemComponentAbstractSoundManager<T>.soundStatisticsBufferNameId = HxFxSystemManager.EvolvePart.GetStringId(HxFxSystemComponentAbstractSoundManager<T>.SoundStatisticsBufferName);
            }
            base.Load(hxFxSystemManager);
            this.LoadListener();
            this.soundSourceComputeBuffer = new HxFxRWBuffer<T>(HxFxSystemComponentAbstractSoundManager<T>.OutputSortSoundSourceIndicesBufferName, this.maxSoundSource, this.GetDefaultValue(), HxFxRwBufferOption.CPUReadable | HxFxRwBufferOption.GPUWritable | HxFxRwBufferOption.DoubleBuffer, 64);
            this.soundSourceComputeBuffer.Create(true);
            this.soundSourceComputeBufferData = this.soundSourceComputeBuffer.ReadContent;
            this.soundSourceStatisticsBuffer = new HxFxRWBuffer<int>(HxFxSystemComponentAbstractSoundManager<T>.SoundStatisticsBufferName, 4, 0, HxFxRwBufferOption.CPUReadable | HxFxRwBufferOption.GPUWritable | HxFxRwBufferOption.DoubleBuffer, 64);
            this.soundSourceStatisticsBuffer.Create(true);
            this.soundSourceStatisticsBufferData = this.soundSourceStatisticsBuffer.ReadContent;
            // A missing count pass is only logged and Load goes on; PostEvolve would then fail on
            // the null pass.
            if (this.getSoundSourceCountPass != null)
                this.getSoundSourceCountPass.Load(false);
            else
                Diagnostics.LogError("In {0} property getSoundSourceCountPass,should be defined", new object[1] { this.name });
            this.LoadSort();
        }

        /// <summary>
        /// Releases the source and statistics buffers together, because Load always creates both;
        /// then it clears the cached arrays so later reads fail instead of showing stale data.
        /// </summary>
        public override void Unload()
        {
            base.Unload();
            if (this.soundSourceComputeBuffer != null)
            {
                this.soundSourceComputeBuffer.Release();
                this.soundSourceStatisticsBuffer.Release();
                this.soundSourceComputeBuffer = null;
                this.soundSourceStatisticsBuffer = null;
            }
            this.soundSourceComputeBufferData = null;
            this.soundSourceStatisticsBufferData = null;
            this.UnloadSort();
        }

        /// <summary>
        /// Preserve keeps Unity's code stripping from removing this method, which no code shown
        /// here calls. It flips the readback setting and logs the component type, object name and
        /// new value.
        /// </summary>
        [PreserveAttribute]
        public void CheatToggleSoundReadBack()
        {
            this.disableSoundReadback = !this.disableSoundReadback;
            Diagnostics.Log("[{0}]/[{1}] toggle disableSoundReadback to [{2}]", new object[3]
      {
         this.GetType(),
         this.gameObject.name,
         this.disableSoundReadback
      });
        }
    }
}
