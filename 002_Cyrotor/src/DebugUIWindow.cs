/*
 * Base class for debug windows. Setvisible runs OnShow or OnHide only when visibility actually
 * changes. Each OnGUI pass renders the window when it is visible and either the controller UI is
 * visible or the window is pinned, provided BuildContext returns true.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;
using Behaviour = Cyrotor.Unity.Framework.Behaviour;
using UnityEngine.Serialization;

public abstract class DebugUIWindow : Cyrotor.Unity.Framework.Behaviour
{
	public Vector2 Anchor { get; set; }

	public DebugUIWindow Parent { get; set; }

	public bool IsVisible { get; private set; }

	public bool IsPinned { get; protected set; }

	[FormerlySerializedAs("Name")]
	public string Title;

	protected DebugUIWindow()
	{
	}

	public virtual bool BuildContext()
	{
		return true;
	}

	public virtual void Setvisible(bool visible, DebugUIWindow parent = null)
	{
		if (this.IsVisible != visible)
		{
			this.IsVisible = visible;
			if (this.IsVisible)
			{
				// Parent is only assigned on show; hiding leaves the previous value in place.
				this.Parent = parent;
				this.OnShow();
			}
			else
			{
				this.OnHide();
			}
		}
	}

	protected virtual void OnShow()
	{
	}

	protected virtual void OnHide()
	{
	}

	private void OnGUI()
	{
		if ((this.IsVisible && DebugUIController.IsVisible) || (this.IsVisible && this.IsPinned))
		{
			if (this.BuildContext())
			{
				this.Render();
			}
		}
	}

	protected virtual void Render()
	{
	}
}
