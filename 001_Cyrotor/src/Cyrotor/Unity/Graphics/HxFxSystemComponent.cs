namespace Cyrotor.Unity.Graphics
{
	using UnityEngine;

	/// <summary>
	/// A component of an HxFx system. The system loads its components, then each rendered frame
	/// lets them prepare (PreEvolve), set the parameters of the evolve, sort and render passes, add
	/// their new particles and read back after the evolve (PostEvolve). ComputeNeededFlags tells the system which of these a component
	/// takes part in.
	/// </summary>
	public class HxFxSystemComponent : HxFxBehaviour
	{
		/// <summary>
		/// The flags as ComputeNeededFlags last answered, when the component loaded or reset them.
		/// </summary>
		public int NeededFlags { get; private set; }

		public virtual void Load(IHxFxSystem hxFxSystemManager)
		{
			this.ResetNeededFlags();
			this.loaded = true;
		}

		protected void ResetNeededFlags()
		{
			this.NeededFlags = this.ComputeNeededFlags();
		}

		public virtual void Unload()
		{
			this.loaded = false;
		}

		/// <summary>
		/// Drops the particles the component holds, when its system kills all its particles.
		/// </summary>
		public virtual void Restart()
		{
		}

		/// <summary>
		/// A component destroyed while loaded unloads first.
		/// </summary>
		protected virtual void OnDestroy()
		{
			if (this.loaded)
			{
				this.Unload();
			}
		}

		public virtual int ComputeNeededFlags()
		{
			return 0;
		}

		public virtual void PreEvolve(IHxFxSystem hxFxSystemManager, int[] globalIndexBuffer, float[] globalFloatBuffer)
		{
		}

		public virtual void PostEvolve(IHxFxSystem hxFxSystemManager)
		{
		}

		public virtual void AddEvolveParameters(IHxFxSystem hxFxSystemManager, HxFxSystemManager.EvolvePart evolvePart)
		{
		}

		public virtual void AddSortParameters(IHxFxSystem hxFxSystemManager, HxFxSystemManager.EvolvePart evolvePart)
		{
		}

		public virtual void AddRenderParameters(IHxFxSystem hxFxSystemManager, int rendererContextIndex, Material renderMaterial, MaterialPropertyBlock materialPropertyBlock)
		{
		}

		public virtual void AddDebugRenderParameters(IHxFxSystem hxFxSystemManager, int rendererContextIndex, int renderLayerIndex, Material renderMaterial, MaterialPropertyBlock materialPropertyBlock)
		{
		}

		public static class ComputeNeededFlagsHelper
		{
			public const int AnimationSettingsParameters = (int)HxFxEvolverNeededFlags.AnimationSettingsParameters;
		}

		public virtual int AddParticles(IHxFxSystem hxFxSystemManager, HxFxSystemManager.EvolvePart evolvePart)
		{
			return 0;
		}
	}
}
