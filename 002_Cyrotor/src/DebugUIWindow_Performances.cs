/*
 * Shows a smoothed frame time and frame rate, the managed heap size, the heap change over the last
 * second, and worst-case values in a small debug window. Update rebuilds every display string each
 * frame but samples memory only when the wall-clock second changes. RenderWindowBody only draws
 * those cached strings, along with buttons that force a garbage collection or clear the worst-case
 * figures.
 */
using UnityEngine;
using System.Text;

public class DebugUIWindow_Performances : DebugUIWindow_Draggable
{
	#region Fields

	private int lastSecond;

	private long lastMemory;

	/// <summary>
	/// Holds an exponential moving average of frame time in seconds, not the duration of the last
	/// frame.
	/// </summary>
	private float deltaTime;

	private long maxMemoryDelta;

	private StringBuilder stringBuilder;

	private float fps;

	private string memoryText = string.Empty;

	private string deltaText = string.Empty;

	private string fpsText = string.Empty;
	
	private string cacheText = string.Empty;

	private float minFps = float.MaxValue;

	#endregion

	#region Methods

	protected override void Awake()
	{
		size = new Vector2(200, 150);
		stringBuilder = new StringBuilder(20);
	}

	protected override void RenderWindowBody()
	{
			GUI.skin = DebugUIController.ContentSkin;

			// The label is red at 30 fps or below and white at 60 or above. At 45 fps the clamp
			// gives 0.5, a halfway blend.
			GUI.color = Color.Lerp(Color.red, Color.white, Mathf.Clamp01((fps - 30f) / 30f));
			GUILayout.Label(fpsText);
			GUI.color = Color.white;

			GUILayout.BeginHorizontal();
			GUILayout.Label(memoryText);
			if(GUILayout.Button("Collect"))
			{
				System.GC.Collect();
			}
			GUILayout.EndHorizontal();
			GUILayout.Label(deltaText);

			GUILayout.BeginHorizontal();
			GUILayout.Label(cacheText);
			if (GUILayout.Button("Reset"))
			{
				// Sets the same sentinel the field starts with, so the next Update takes its fps
				// as the new minimum.
				minFps = System.Single.MaxValue;
				maxMemoryDelta = 0;
			}
			GUILayout.EndHorizontal();
	}

	void Update()
	{
		// Moves 10% of the way toward each new frame time. With steady 20 ms frames it settles at
		// 0.02, so the label reads 20.0 ms (50 fps).
		deltaTime += (Time.deltaTime - deltaTime) * 0.1f;

		float ms = deltaTime * 1000.0f;
		fps = 1.0f / deltaTime;

		if (fps < minFps)
		{
			minFps = fps;
		}

		// One builder is reused for every string, so it is cleared first to keep the previous text
		// out.
		stringBuilder.Remove(0, stringBuilder.Length);
		stringBuilder.AppendFormat("{0:0.0} ms ({1:0.} fps)", ms, fps);
		fpsText = stringBuilder.ToString();

		// Memory is read at most once per wall-clock second, so the memory and delta texts stay
		// empty until the second first changes.
		int currentSecond = System.DateTime.Now.Second;
		if (currentSecond != lastSecond)
		{
			long memory = System.GC.GetTotalMemory(false);
			long delta = memory - lastMemory;
			
			stringBuilder.Remove(0, stringBuilder.Length);
			stringBuilder.Append("Memory:");
			// Each comma before the end of the format divides by 1000, so 52,428,800 bytes prints
			// as "52M".
			stringBuilder.Append(memory.ToString("#,##0,,M"));
			memoryText = stringBuilder.ToString();

			stringBuilder.Remove(0, stringBuilder.Length);
			stringBuilder.Append(" Delta:");
			stringBuilder.Append(delta.ToString("#,##0,,M"));
			deltaText = stringBuilder.ToString();

			lastSecond = currentSecond;
			lastMemory = memory;
			// Only growth is recorded, so a shrinking heap never raises the worst delta.
			if (delta > maxMemoryDelta)
			{
				maxMemoryDelta = delta;
			}
		}
		stringBuilder.Remove(0, stringBuilder.Length);
		stringBuilder.AppendFormat("Worst: {0:0.} fps  {1:#,##0,,M}", minFps, maxMemoryDelta);
		cacheText = stringBuilder.ToString();
	}

	#endregion
}
