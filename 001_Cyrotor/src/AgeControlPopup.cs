/*
 * Drives a popup menu whose items are rows of a Table transform, cloned from an ItemTemplate.
 * Callers fill the rows with SetLabels, SetImages or SetColors. These reserve enough clones, send
 * each value to its row's hierarchy by SendMessage and arrange the table again. Tooltips, enabled
 * state and toggle selection can then be set per row index. OpenMenu places and shows the popup,
 * pulls it back inside the screen and resets the rows' interaction, and CloseMenu hides it. The
 * filling methods do nothing outside play mode.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Extensions;
using UnityEngine;

[ExecuteInEditMode]
public class AgeControlPopup : AgeControl
{
	protected override void Awake()
	{
		base.Awake();
		if (Application.isPlaying)
		{
			if (this.Table == null)
			{
				Age.LogError("The AgeControlPopup '{0}' doesn't have any Table bound.", new object[]
				{
					base.gameObject.GetPath(string.Empty)
				});
			}
			if (this.ItemTemplate == null)
			{
				Age.LogError("The AgeControlPopup '{0}' doesn't have any ItemTemplate bound.", new object[]
				{
					base.gameObject.GetPath(string.Empty)
				});
			}
			if (this.WithScrollView && this.ScrollView == null)
			{
				Age.LogError("The AgeControlPopup '{0}' says it uses a scrollview but doesn't have any ScrollView bound.", new object[]
				{
					base.gameObject.GetPath(string.Empty)
				});
				// The flag is cleared so the popup acts as one without a scroll view.
				this.WithScrollView = false;
			}
		}
		// The popup starts disabled and the template hidden, in edit mode too. Only OpenMenu shows
		// the menu, and the template itself never appears as a row.
		this.AgeTransform.SetEnableUnsafe(false);
		if (this.ItemTemplate != null)
		{
			this.ItemTemplate.SetVisibleUnsafe(false);
		}
	}

	public int IndexOfItem(AgeTransform item)
	{
		for (int i = 0; i < this.Table.Children.Count; i++)
		{
			if (this.Table.Children[i] == item)
			{
				return i;
			}
		}
		// A missing item is logged and reported as index 0, so callers cannot tell it apart from
		// the first row.
		Age.LogError("Could not find index of item '{0}' in AgeControlPopup '{1}'", new object[]
		{
			item.name,
			base.gameObject.GetPath(string.Empty)
		});
		return 0;
	}

	public void ReserveItems(int count)
	{
		// Before cloning, high definition is switched off and the table is scaled down by the
		// inverse of the optimal scale; afterwards it is scaled back up. This way, new clones of
		// the unscaled template receive the same scaling as the existing rows. The saved flag
		// makes the restore happen only if high definition was on.
		bool highDefinition = AgeUtils.HighDefinition;
		if (AgeUtils.HighDefinition)
		{
			AgeUtils.HighDefinition = false;
			this.Table.ApplyHighDefinitionHierarchical(1f / AgeUtils.ComputeOptimalScale());
		}
		this.Table.ReserveChildren(count, this.ItemTemplate.transform, "Item");
		if (highDefinition)
		{
			AgeUtils.HighDefinition = true;
			this.Table.ApplyHighDefinitionHierarchical(AgeUtils.ComputeOptimalScale());
		}
	}

	public void SetLabels(List<string> labels)
	{
		if (!Application.isPlaying)
		{
			return;
		}
		if (labels != null && labels.Count > 0 && this.ItemTemplate != null)
		{
			bool highDefinition = AgeUtils.HighDefinition;
			if (AgeUtils.HighDefinition)
			{
				AgeUtils.HighDefinition = false;
				this.Table.ApplyHighDefinitionHierarchical(1f / AgeUtils.ComputeOptimalScale());
			}
			this.Table.ReserveChildren(labels.Count, this.ItemTemplate.transform, "Item");
			if (highDefinition)
			{
				AgeUtils.HighDefinition = true;
				this.Table.ApplyHighDefinitionHierarchical(AgeUtils.ComputeOptimalScale());
			}
			// Each row is filled by RefreshLabel, then the table's children are arranged again.
			this.Table.RefreshChildrenIList<string>(labels, new AgeTransform.RefreshTableItem<string>(this.RefreshLabel));
			this.ResizePopup();
		}
	}

	public void SetImages(List<Texture2D> images)
	{
		if (!Application.isPlaying)
		{
			return;
		}
		if (images != null && images.Count > 0 && this.ItemTemplate != null)
		{
			bool highDefinition = AgeUtils.HighDefinition;
			if (AgeUtils.HighDefinition)
			{
				AgeUtils.HighDefinition = false;
				// A fixed pair of factors is used here instead of the computed scale. Since 2/3
				// times 1.5 is 1, the existing rows end at their former size.
				this.Table.ApplyHighDefinitionHierarchical(2f / 3f);
			}
			this.Table.ReserveChildren(images.Count, this.ItemTemplate.transform, "Item");
			if (highDefinition)
			{
				AgeUtils.HighDefinition = true;
				this.Table.ApplyHighDefinitionHierarchical(1.5f);
			}
			this.Table.RefreshChildrenIList<Texture2D>(images, new AgeTransform.RefreshTableItem<Texture2D>(this.RefreshImage));
			this.ResizePopup();
		}
	}

	public void SetColors(List<Color> colors)
	{
		if (!Application.isPlaying)
		{
			return;
		}
		if (colors != null && colors.Count > 0 && this.ItemTemplate != null)
		{
			bool highDefinition = AgeUtils.HighDefinition;
			if (AgeUtils.HighDefinition)
			{
				AgeUtils.HighDefinition = false;
				this.Table.ApplyHighDefinitionHierarchical(2f / 3f);
			}
			this.Table.ReserveChildren(colors.Count, this.ItemTemplate.transform, "Item");
			if (highDefinition)
			{
				AgeUtils.HighDefinition = true;
				this.Table.ApplyHighDefinitionHierarchical(1.5f);
			}
			this.Table.RefreshChildrenIList<Color>(colors, new AgeTransform.RefreshTableItem<Color>(this.RefreshColor));
			this.ResizePopup();
		}
	}

	public void SetTooltips(List<string> tooltips)
	{
		if (!Application.isPlaying)
		{
			return;
		}
		if (tooltips != null && tooltips.Count > 0)
		{
			for (int i = 0; i < this.Table.Children.Count; i++)
			{
				if (i < tooltips.Count)
				{
					// Rows past the end of the list keep their tooltip, and null or empty entries
					// send an empty string. DontRequireReceiver lets rows without a tooltip
					// handler ignore the message.
					this.Table.Children[i].gameObject.SendMessage("OnSetTooltip", (!string.IsNullOrEmpty(tooltips[i])) ? tooltips[i] : string.Empty, SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}

	public void SetTooltips(List<AgeTooltipTarget> tooltipTargets)
	{
		if (!Application.isPlaying)
		{
			return;
		}
		if (tooltipTargets != null && tooltipTargets.Count > 0)
		{
			for (int i = 0; i < this.Table.Children.Count && i < tooltipTargets.Count; i++)
			{
				// A null target clears the row's tooltip target instead of setting one.
				if (tooltipTargets[i] != null)
				{
					this.Table.Children[i].gameObject.SendMessage("OnSetTarget", tooltipTargets[i], SendMessageOptions.DontRequireReceiver);
				}
				else
				{
					this.Table.Children[i].gameObject.SendMessage("OnResetTarget", SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}

	public void EnableItem(int itemIndex, bool enable, bool fadeOnDisable = false)
	{
		if (Application.isPlaying)
		{
			// An index past the last row is logged and ignored.
			if (itemIndex >= this.Table.Children.Count)
			{
				Age.LogWarning("Trying to enable the AgeControlPopUp item index '{0}', while the it only has {1} children", new object[]
				{
					itemIndex,
					this.Table.Children.Count
				});
				return;
			}
			AgeTransform ageTransform = this.Table.Children[itemIndex];
			ageTransform.Enable = enable;
			AgePrimitiveLabel componentInChildren = this.Table.Children[itemIndex].GetComponentInChildren<AgePrimitiveLabel>();
			if (componentInChildren != null)
			{
				// The row's label gets alpha 1 unless it is being disabled with fadeOnDisable, in
				// which case it takes its FadeOnDisableFactor.
				componentInChildren.AgeTransform.Alpha = ((!fadeOnDisable || enable) ? 1f : componentInChildren.AgeTransform.FadeOnDisableFactor);
			}
		}
	}

	public void SetSelection(int itemIndex)
	{
		if (Application.isPlaying)
		{
			for (int i = 0; i < this.Table.Children.Count; i++)
			{
				AgeControlToggle component = this.Table.Children[i].GetComponent<AgeControlToggle>();
				if (component != null)
				{
					// Only the toggle at itemIndex is turned on. An index outside the rows, such
					// as -1, turns all of them off.
					component.State = (i == itemIndex);
				}
			}
		}
	}

	public void OpenMenu(float x, float y)
	{
		this.AgeTransform.Enable = true;
		this.AgeTransform.Z = 0.99f;
		this.AgeTransform.X = x;
		this.AgeTransform.Y = y;
		// FitToScreen reads the global rectangle, so it runs only after X and Y are applied.
		this.FitToScreen();
		for (int i = 0; i < this.Table.Children.Count; i++)
		{
			// Clears each row's hover or press state left over from an earlier opening.
			this.Table.Children[i].OnResetInteraction();
		}
		this.AgeTransform.StartAllModifiers(true, false);
	}

	public void CloseMenu(bool instant)
	{
		if (instant)
		{
			// Instant close skips the fade, hides by alpha and disables the control.
			this.AgeTransform.ResetAllModifiers(true, false, false);
			this.AgeTransform.Alpha = 0f;
			this.AgeTransform.Enable = false;
		}
		else
		{
			// Unlike the instant path, alpha is left to the modifiers started here, though the
			// control is still disabled right away.
			this.AgeTransform.StartAllModifiers(false, false);
			this.AgeTransform.Enable = false;
		}
	}

	private void FitToScreen()
	{
		Rect globalPosition = this.AgeTransform.GetGlobalPosition();
		// A popup wider than the screen is moved so its left edge is at 0. Otherwise, one that
		// overflows the right edge is moved left by the overflow: on a 1920-wide screen, a
		// rectangle from 1800 to 2100 is shifted left by 180 so it ends at 1920. The vertical
		// check works the same way, using yMin, yMax and the screen height.
		if (globalPosition.width >= Screen.width)
		{
			this.AgeTransform.X -= globalPosition.xMin;
			Age.LogWarning("The popup menu '{0}' is larger than the screen.", new object[]
			{
				base.gameObject.GetPath(string.Empty)
			});
		}
		else if (globalPosition.xMax > Screen.width)
		{
			this.AgeTransform.X -= globalPosition.xMax - Screen.width;
		}
		if (globalPosition.height >= Screen.height)
		{
			this.AgeTransform.Y -= globalPosition.yMin;
			Age.LogWarning("The popup menu '{0}' is higher than the screen.", new object[]
			{
				base.gameObject.GetPath(string.Empty)
			});
		}
		else if (globalPosition.yMax > Screen.height)
		{
			this.AgeTransform.Y -= globalPosition.yMax - Screen.height;
		}
	}

	private void ResizePopup()
	{
		this.Table.ArrangeChildren(false);
	}

	private void RefreshLabel(AgeTransform tableItem, string itemText, int index)
	{
		tableItem.Visible = true;
		tableItem.Enable = true;
		tableItem.gameObject.SendMessage(AgeControlPopup.OnApplyTextHierarchical, itemText, SendMessageOptions.DontRequireReceiver);
	}

	private void RefreshImage(AgeTransform tableItem, Texture2D image, int index)
	{
		tableItem.Visible = true;
		tableItem.Enable = true;
		// A null image is replaced by the manager's transparent texture, so the row still receives
		// an image message.
		if (image == null)
		{
			image = AgeManager.Instance.TransparentTexture;
		}
		tableItem.gameObject.SendMessage(AgeControlPopup.OnApplyImageSpecialHierarchical, image, SendMessageOptions.DontRequireReceiver);
	}

	private void RefreshColor(AgeTransform tableItem, Color color, int index)
	{
		tableItem.Visible = true;
		tableItem.Enable = true;
		tableItem.gameObject.SendMessage(AgeControlPopup.OnApplyColorSpecialHierarchical, color, SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Names of the messages sent to each row's hierarchy; receivers are matched by these strings.
	/// </summary>
	public static string OnApplyTextHierarchical = "OnApplyTextHierarchical";

	public static string OnApplyImageSpecialHierarchical = "OnApplyImageSpecialHierarchical";

	public static string OnApplyColorSpecialHierarchical = "OnApplyColorSpecialHierarchical";

	public AgeTransform Table;

	public AgeTransform ItemTemplate;

	public bool WithScrollView;

	public AgeControlScrollView ScrollView;
}
