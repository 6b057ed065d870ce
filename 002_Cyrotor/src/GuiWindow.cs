/*
 * Adds to the framework window a dirty-flag policy, a clean-up of its transform after hiding,
 * tutorial key registration, and a VisibilityChanged event. The event is raised when showing
 * begins and when hiding ends, and subclasses can raise it through NotifyVisibilityChanged. While
 * a window is shown, the tutorial service holds a key equal to its type name.
 */
using System;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GuiWindow : Cyrotor.Unity.Gui.GuiWindow
{
		[SerializeField]
	private AgeCleanFlags onHideCleanFlags = (AgeCleanFlags.CleanComponent | AgeCleanFlags.CleanVariables);

	
	public event EventHandler VisibilityChanged;

	
	/// <summary>
	/// In dirty-flag mode, the flag is stored only when true and the window is shown. Otherwise,
	/// setting it true on a shown window refreshes at once, and setting it false does nothing.
	/// </summary>
	public override bool Dirty
	{
		get
		{
			return base.Dirty;
		}
		set
		{
			if (Gui.GuiService.UseDirtyFlag)
			{
				if (Gui.GuiService.DebugMode)
				{
					Gui.LogDebug("Dirty '{0}'", new object[]
					{
						base.gameObject.GetPath(string.Empty)
					});
				}
				this.protectedDirty = (value && base.Shown);
			}
			else if (value && base.Shown)
			{
				this.Refresh();
			}
		}
	}

	
	public AgeCleanFlags OnHideFlags
	{
		get
		{
			return this.onHideCleanFlags;
		}
		set
		{
			this.onHideCleanFlags = value;
		}
	}

	
	/// <summary>
	/// Stricter than CanHandleInput: running modifiers, such as an ongoing transition, make the
	/// window not ready while it can still take input.
	/// </summary>
	public virtual bool IsReady
	{
		get
		{
			return base.AgeTransform.Visible && base.AgeTransform.Enable && !base.AgeTransform.ModifiersRunning;
		}
	}

	
	public virtual bool CanHandleInput()
	{
		return base.AgeTransform.Visible && base.AgeTransform.Enable;
	}

	
	protected override void OnBeginHide(bool instant)
	{
		// Cleared before hiding starts, so the hidden window holds no pending dirty state.
		this.Dirty = false;
		base.OnBeginHide(instant);
		ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();

		if (tutorialManagementService != null)
		{
			// The key is the runtime type name, so subclasses add and remove their own keys.
			tutorialManagementService.RemoveKey(base.GetType().ToString());
		}
	}

	
	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);

		if (VisibilityChanged != null)
		{
			VisibilityChanged(this, new EventArgs());
		}
		ITutorialManagementService tutorialManagementService = Services.GetService<ITutorialManagementService>();

		if (tutorialManagementService != null)
		{
			tutorialManagementService.AddKey(base.GetType().ToString());
		}
	}

	
	protected override void OnEndHide()
	{
		// Clean-up runs before the base hide ends; setting the flags to None turns it off.
		if (base.AgeTransform != null && this.onHideCleanFlags != AgeCleanFlags.None)
		{
			base.AgeTransform.PrimitiveCleanGUI(this.onHideCleanFlags);
		}
		base.OnEndHide();

		if (VisibilityChanged != null)
		{
			VisibilityChanged(this, new EventArgs());
		}
	}

	
	protected void NotifyVisibilityChanged()
	{
		if (VisibilityChanged != null)
		{
			VisibilityChanged(this, new EventArgs());
		}
	}
}
