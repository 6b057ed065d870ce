/*
 * Times each frame as the interval between consecutive OnPreCull calls and shows the raw and
 * smoothed times in an OnGUI label; Start initialises the counter frequency first.
 */
#define ENABLE_DIAGNOSTICS

using UnityEngine;

namespace Cyrotor.Unity.Graphics
{
	public class PreciseFrameRateGUI : HxFxBehaviour
	{
		private double lastFrameTimeInms;
		private double lastFrameSmoothedTimeInms;
		private Cyrotor.Debug.HighPerformanceCounter highPerfCounter;
		protected void OnGUI()
		{
			GUILayout.Label(string.Format("{0} / {1}", this.lastFrameTimeInms.ToString("000.000"), this.lastFrameSmoothedTimeInms.ToString("000.000")), new GUILayoutOption[0]);
		}
		protected void OnPreCull()
		{
			if (this.highPerfCounter.Started)
			{
				this.highPerfCounter.Stop();
				this.lastFrameTimeInms = 1000.0 * (double)this.highPerfCounter.Duration;
				double smoothingFactor = 0.01;
				// This is an exponential moving average with 1% weight per frame. It starts from
				// zero, so a steady 16 ms frame reads 0.16 after one frame and climbs slowly
				// toward 16.
				this.lastFrameSmoothedTimeInms = this.lastFrameSmoothedTimeInms * (1.0 - smoothingFactor) + this.lastFrameTimeInms * smoothingFactor;
				this.highPerfCounter.Clear();
			}
			this.highPerfCounter.Start();
		}
		protected void Start()
		{
			this.Load();
		}
		private void Load()
		{
			this.loaded = true;
			Cyrotor.Debug.HighPerformanceCounter.InitFreq();
		}
	}
}
