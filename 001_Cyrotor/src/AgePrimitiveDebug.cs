/*
 * Fires a chosen debug action from a GUI primitive whenever one of the events selected in
 * DebugEvent occurs. The action can log, pause, break, broadcast a message or run a profiler
 * command. Each override runs its base method first and then tests its flag.
 */
using System.Diagnostics;
using UnityEngine;

public class AgePrimitiveDebug : AgePrimitive
{
	/// <summary>
	/// Values start at 1 &lt;&lt; 1, so bit 0 is unused. Flags combine: OnShow | OnHide fires on
	/// both transitions.
	/// </summary>
	[System.Flags]
	public enum EventFlag
	{
		None = 0,
		OnShow = 1 << 1,
		OnHide = 1 << 2,
		OnInit = 1 << 3,
		OnClean = 1 << 4,
		OnMove = 1 << 5,
		OnResize = 1 << 6
	}

	public enum Action
	{
		LogError,
		PauseAge,
		PauseUnity,
		BreakDebugger,
		BroadcastMessage,
		ExecuteAgeCommand
	}
	
	// Members
	public EventFlag DebugEvent;
	public Action DebugAction;
	public string LogMessage;
	public string Message;
	public string AgeCommand;
	
	/// <summary>
	/// Stays false until the first UpdateGUI, so the first frame only records values and never
	/// fires OnMove or OnResize.
	/// </summary>
	private bool isPositionOrSizeAssigned;
	private Vector2 previousPosition;
	private Vector2 previousSize;
	
	
	public override void OnVisible (bool visible)
	{
		base.OnVisible (visible);
		if ((DebugEvent & EventFlag.OnShow)!=0)
		{
			if (visible==true)
			{
				ExecuteDebugAction();
			}
		}
		
		if ((DebugEvent & EventFlag.OnHide)!=0)
		{
			if (visible==false)
			{
				ExecuteDebugAction();
			}
		}
	}
	
	public override void UpdateGUI ()
	{
		base.UpdateGUI ();
		
		if ((DebugEvent & EventFlag.OnMove)!=0)
		{
			if (isPositionOrSizeAssigned)
			{
				// Compares against the previous frame, so a continuous move fires the action on
				// every frame.
				if (this.previousPosition != this.AgeTransform.Position.position)
				{
					ExecuteDebugAction();
				}
			}
		}
		
		if ((DebugEvent & EventFlag.OnResize)!=0)
		{
			if (isPositionOrSizeAssigned)
			{
				if (this.previousSize != this.AgeTransform.Position.size)
				{
					ExecuteDebugAction();
				}
			}
		}
		
		// The snapshot is taken every frame, after the checks and whatever the flags are.
		isPositionOrSizeAssigned = true;
		previousPosition = AgeTransform.Position.position;
		previousSize = AgeTransform.Position.size;
		
	}
	
	public override void InitGUI ()
	{
		base.InitGUI ();
		
		if ((DebugEvent & EventFlag.OnInit)!=0)
		{
			ExecuteDebugAction();
		}
	}
	
	public override void CleanGUI (AgeCleanFlags cleanFlags = AgeCleanFlags.AllRecursive)
	{
		base.CleanGUI (cleanFlags);
		
		if ((DebugEvent & EventFlag.OnClean)!=0)
		{
			ExecuteDebugAction();
		}
	}
	
	// Private Methods
	private void ExecuteDebugAction()
	{
		switch (DebugAction)
		{
			case Action.LogError:
				Age.LogError(this.Message);
			break;
			case Action.PauseAge:
				// Nothing here restores the time scale.
				AgeManager.Time.TimeScale = 0;
			break;
			case Action.PauseUnity:
				UnityEngine.Debug.Break ();
			break;
			case Action.BreakDebugger:
				if (Debugger.IsAttached == true)
				{
					Debugger.Break ();
				}
				else
				{
					Age.LogError ("AgePrimitveDebug in {0} was triggered but no debugger is attached... could not break");
				}
			break;
			case Action.BroadcastMessage:
				// Message is used as the method name, and this primitive is passed as the
				// argument.
				BroadcastMessage (this.Message, this, SendMessageOptions.DontRequireReceiver);
			break;
			case Action.ExecuteAgeCommand:
				// The profiler is shown first if it is hidden.
				if (AgeHelper.IsProfilerVisible==false)
				{
					AgeHelper.SwitchProfiler();
				}
				// The command text comes from AgeCommand.
				AgeProfiler.ExecuteCommand(this.AgeCommand);
			break;
			default:
				Age.LogError ("Unsupported debug action");
			break;
		}
	}
}
