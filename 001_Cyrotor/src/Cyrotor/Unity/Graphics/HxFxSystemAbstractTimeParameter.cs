/*
 * Stores the time and delta that the subclass updates in each PreEvolve, then stamps the Unity
 * frame count. Every hook added with AddHook then receives OnPreEvolve with the delta, the time,
 * the frame index and the quality level. Readers outside that call get the same values through
 * CurrentTime, CurrentDeltaTime or GetTimingInfo.
 */
namespace Cyrotor.Unity.Graphics
{
	using Cyrotor.Collections;

	using UnityEngine;

	/// <summary>
	/// The clock of an HxFx system: once a rendered frame it advances its time (as the subclass
	/// says) and steps the hooked updatables with it.
	/// </summary>
	public abstract class HxFxSystemAbstractTimeParameter : HxFxSystemComponent
	{
		private readonly InplaceLinkedList<IHxFxTimeUpdatable> hooks = new InplaceLinkedList<IHxFxTimeUpdatable>();
		protected double currentTime;
		private float deltaTime;

		public int FrameRenderedIndex { get; private set; }

		public double CurrentTime
		{
			get { return this.currentTime; }
		}

		public float CurrentDeltaTime
		{
			get { return this.deltaTime; }
		}

		public void AddHook(IHxFxTimeUpdatable updatable)
		{
			this.hooks.Register(updatable);
		}

		public void RemoveHook(IHxFxTimeUpdatable updatable)
		{
			this.hooks.UnregisterIFN(updatable);
		}

		public void GetTimingInfo(ref double currentTime, ref float deltaTime)
		{
			currentTime = this.currentTime;
			deltaTime = this.deltaTime;
		}

		public override void PreEvolve(IHxFxSystem hxFxSystemManager, int[] globalIndexBuffer, float[] globalFloatBuffer)
		{
			base.PreEvolve(hxFxSystemManager, globalIndexBuffer, globalFloatBuffer);
			// The fields are passed by ref, so the subclass sees the previous frame's values while
			// writing new ones, and this runs before any hook reads them.
			this.FillCurrentTimeAndDeltaTime(ref this.currentTime, ref this.deltaTime);
			this.FrameRenderedIndex = UnityEngine.Time.frameCount;
			// Read once so that every hook in the frame gets the same quality level.
			int qualityLevel = QualitySettings.GetQualityLevel();
			this.hooks.Start();
			for (IHxFxTimeUpdatable updatable = this.hooks.Next(); updatable != null; updatable = this.hooks.Next())
			{
				updatable.OnPreEvolve(this.deltaTime, this.currentTime, this.FrameRenderedIndex, qualityLevel);
			}

			this.hooks.End();
		}

		protected abstract void FillCurrentTimeAndDeltaTime(ref double currentTime, ref float deltaTime);
	}
}
