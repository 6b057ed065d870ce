/*
 * Owns a CPU-writable buffer of maxLightSource entries of T, created in Load and released in
 * Unload. Each PreEvolve rewrites and uploads the whole buffer. The subclass supplies the default
 * entry, the fill and the pairwise check. This class caps the count, pads the unused entries and
 * exposes the buffer and the count under fixed shader names to both the evolve and the render
 * passes.
 */
namespace Cyrotor.Unity.Graphics
{
	using UnityEngine;

	/// <summary>
	/// Feeds the light sources of an HxFx system to its passes: each frame the subclass fills the
	/// light-source buffer (up to maxLightSource), the lights are checked in order pair by pair,
	/// and the buffer and the count are bound to the evolve and render passes.
	/// </summary>
	public abstract class HxFxSystemComponentAbstractLightManager<T> : HxFxSystemComponent where T : struct
	{
		/// <summary>
		/// Shader names under which the buffer and the count are bound; their ids are looked up in
		/// Load.
		/// </summary>
		public static readonly string LightSourceBufferName = "_LightSources";
		public static readonly string LightSourceCountParameterName = "_LightSourceCount";

		[SerializeField]
		private int maxLightSource = 256;

		private HxFxRWBuffer<T> lightSourceComputeBuffer;
		private int lightSourceBufferNameId = -1;
		private int lightSourceCountParameterNameId = -1;
		private int lightSourceCount;

		public int LightSourceCount
		{
			get
			{
				return this.lightSourceCount;
			}
		}

		public override void Load(IHxFxSystem hxFxSystemManager)
		{
			base.Load(hxFxSystemManager);
			// Until Load runs, both ids stay -1.
			this.lightSourceBufferNameId = HxFxSystemManager.EvolvePart.GetStringId(LightSourceBufferName);
			this.lightSourceCountParameterNameId = HxFxSystemManager.EvolvePart.GetStringId(LightSourceCountParameterName);
			this.lightSourceComputeBuffer = new HxFxRWBuffer<T>(LightSourceBufferName, this.maxLightSource, this.DefaultParticleValue(), HxFxRwBufferOption.CPUWritable | HxFxRwBufferOption.MaterialParameters);
			this.lightSourceComputeBuffer.Create(true);
		}

		public override void Unload()
		{
			if (this.lightSourceComputeBuffer != null)
			{
				this.lightSourceComputeBuffer.Release();
				this.lightSourceComputeBuffer = null;
			}

			base.Unload();
		}

		public override void PreEvolve(IHxFxSystem hxFxSystemManager, int[] globalIndexBuffer, float[] globalFloatBuffer)
		{
			base.PreEvolve(hxFxSystemManager, globalIndexBuffer, globalFloatBuffer);
			if (this.lightSourceComputeBuffer == null)
			{
				return;
			}

			T[] lights = this.lightSourceComputeBuffer.WriteContent;
			// The subclass returns how many lights it wrote, and the count is capped at the buffer
			// length: a fill reporting 300 into 256 entries keeps 256.
			this.lightSourceCount = Mathf.Min(this.FillLightSourceComputeBufferData(lights), lights.Length);
			// Adjacent pairs among the first lightSourceCount entries are passed in order, entry 0
			// with 1, then 1 with 2; with 0 or 1 lights no call is made.
			for (int index = 0; index + 1 < this.lightSourceCount; index++)
			{
				this.EnsureParticleAreOrdered(lights[index], lights[index + 1]);
			}

			// Entries past the count are reset to the default every frame, so lights written in an
			// earlier frame don't stay in the buffer.
			for (int index = this.lightSourceCount; index < lights.Length; index++)
			{
				lights[index] = this.DefaultParticleValue();
			}

			// Uploaded after padding so the passes read this frame's complete content.
			this.lightSourceComputeBuffer.Apply();
		}

		public override void AddEvolveParameters(IHxFxSystem hxFxSystemManager, HxFxSystemManager.EvolvePart evolvePart)
		{
			evolvePart.SetFrontBuffer(this.lightSourceBufferNameId, LightSourceBufferName, this.lightSourceComputeBuffer, HxFxSystemManager.EvolvePart.SetUniformOptions.gpuReadonly);
			evolvePart.SetInt(this.lightSourceCountParameterNameId, LightSourceCountParameterName, this.lightSourceCount);
		}

		public override void AddRenderParameters(IHxFxSystem hxFxSystemManager, int rendererContextIndex, Material renderMaterial, MaterialPropertyBlock materialPropertyBlock)
		{
			if (this.lightSourceComputeBuffer != null && materialPropertyBlock != null)
			{
				this.lightSourceComputeBuffer.AddToMaterialPropertyBlock(this.lightSourceBufferNameId, materialPropertyBlock);
				// The count goes to the render material as a float, while the evolve pass gets it
				// through SetInt.
				materialPropertyBlock.SetFloat(this.lightSourceCountParameterNameId, this.lightSourceCount);
			}
		}

		protected abstract T DefaultParticleValue();

		protected abstract void EnsureParticleAreOrdered(T lightParticle, T nextLightParticle);

		protected abstract int FillLightSourceComputeBufferData(T[] lightSourceComputeBufferData);
	}
}
