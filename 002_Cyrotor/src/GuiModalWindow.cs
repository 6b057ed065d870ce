/*
 * A modal window that can blank out the GUI behind it. When HideGuiBehind is set and the GUI
 * service is loaded, the screens behind it are disabled when showing starts and hidden when
 * showing ends. Hiding reverses this: they are shown again when hiding starts and re-enabled when
 * it ends. A right-click or exit input closes the window.
 */
using System.Collections;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Input;

public class GuiModalWindow : GuiWindow, IInputHandler
{
	public bool HideGuiBehind;
	private IGuiService guiService;

	[GuiBoundAttribute]
	protected AgeTransform BackgroundGroup
	{
		get;
		set;
	}

	[GuiBoundAttribute]
	protected AgePrimitiveImage Background
	{
		get;
		set;
	}

	[GuiBoundAttribute]
	protected AgeTransform MainContainer
	{
		get;
		set;
	}

	/// <summary>
	/// Looks the service up lazily and caches it; while the lookup returns null, it is retried on
	/// every access.
	/// </summary>
	private IGuiService GuiService
	{
		get
		{
			if (guiService == null)
			{
				guiService = Services.GetService<IGuiService>();
			}
			return guiService;
		}
	}

	private bool IsGuiServiceAvailable
	{
		get
		{
			return GuiService != null && GuiService.Loaded;
		}
	}

	public virtual bool HandleInput(StaticString inputAction)
	{
		if (((inputAction == InputAction.RightClick) || (inputAction == InputAction.Exit)))
		{
			Gui.GuiService.HideWindow(this, false);
			// Returning true marks the input as consumed; any other action returns false.
			return true;
		}
		return false;
	}

	protected override IEnumerator Load()
	{
		yield return base.Load();
		// Runs only after the base loading finishes, so the GuiBound properties are resolved last.
		GuiBoundAttribute.BindAllProperties(this);
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		BackgroundGroup.StartAllModifiers(true, false);
		MainContainer.StartAllModifiers(true, false);
		var buttonAligners = GetComponentsInChildren<GuiButtonAligner>();
		for (int i = 0; i < buttonAligners.Length; i++)
		{
			buttonAligners[i].Align();
		}
		NotifyVisibilityChanged();
		if (HideGuiBehind && IsGuiServiceAvailable)
		{
			GuiService.DisableAllAgeScreensBehind(AgeTransform.Screen);
		}
	}

	protected override void OnEndShow()
	{
		base.OnEndShow();
		if (HideGuiBehind && IsGuiServiceAvailable)
		{
			GuiService.HideAllAgeScreensBehind(AgeTransform.Screen);
		}
	}

	protected override void OnBeginHide(bool instant)
	{
		if (HideGuiBehind && IsGuiServiceAvailable)
		{
			GuiService.ShowAllAgeScreensBehind(AgeTransform.Screen);
		}
		// An instant hide skips the closing modifiers; they start in the reverse order of
		// OnBeginShow.
		if (instant == false)
		{
			MainContainer.StartAllModifiers(false, false);
			BackgroundGroup.StartAllModifiers(false, false);
		}
		base.OnBeginHide(instant);
		NotifyVisibilityChanged();
	}

	protected override void OnEndHide()
	{
		if (HideGuiBehind && IsGuiServiceAvailable)
		{
			GuiService.EnableAllAgeScreensBehind(AgeTransform.Screen);
		}
		base.OnEndHide();
	}

	protected virtual void OnCancelCb(GameObject obj = null)
	{
		// Cancelling goes through HandleInput, so an override of it also decides what cancel does.
		HandleInput(InputAction.Exit);
	}
}
