/*
 * Debug window used as a one-shot action: each time it is shown, it hides itself again and asks
 * the diagnostics service for a dump tagged "DebugUI".
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using UnityEngine;

public class DebugUIWindows_DumpSim : DebugUIWindow_Draggable
{
	protected override void Awake()
	{
		base.Awake();
		size = new Vector2(500, 150);
	}

	protected override void OnShow()
	{
		base.OnShow();
		this.Setvisible(false);
		DumpSimulation();
	}

	protected override void RenderWindowBody() { }

	private void DumpSimulation()
	{
		IGameDiagnosticsService gameDiagnosticsService = Services.GetService<IGameDiagnosticsService>();
		gameDiagnosticsService.Dump("DebugUI");
	}
}
