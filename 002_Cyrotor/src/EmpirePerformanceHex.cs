/*
 * Shows one empire performance value inside a hex and animates the hex when that value changes
 * between refreshes. Bind picks the title from the tracker's extended GUI element and resets the
 * first-refresh flag. Each later Refresh reads the player empire's properties named by the
 * tracker's variables.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class EmpirePerformanceHex : GuiBehaviour
{
	#region Editor
	public AgePrimitiveCurve Hex;
	public AgePrimitiveImage TitleIcon;
	public AgePrimitiveLabel TitleLabel;
	public AgePrimitiveLabel ValueLabel;
	#endregion

	/// <summary>
	/// Set by Bind so that the first Refresh after it writes the value without starting the change
	/// animation.
	/// </summary>
	private bool firstRefresh;

	#region Bind
	public void Bind(EmpirePerformanceTracker empirePerformance)
	{
		// The title falls back in this order: small icon texture, symbol string, element title,
		// then the tracker name. The tooltip uses the element's description, or is emptied when no
		// element exists.
		ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(empirePerformance.Name);
		if (extendedGuiElement != null)
		{
			Texture2D iconTexture = Gui.GetTexture(extendedGuiElement, Gui.ImageSize.Small);
			if (iconTexture != null)
			{
				this.TitleIcon.Visible = true;
				this.TitleLabel.Visible = false;

				this.TitleIcon.Image = iconTexture;
				this.TitleIcon.TintColor = extendedGuiElement.Color;
			}
			else
			{
				this.TitleIcon.Visible = false;
				this.TitleLabel.Visible = true;

				if (!string.IsNullOrEmpty(extendedGuiElement.SymbolString))
				{
					this.TitleLabel.Text = extendedGuiElement.SymbolString;
				}
				else if (!string.IsNullOrEmpty(extendedGuiElement.Title))
				{
					this.TitleLabel.Text = extendedGuiElement.Title;
				}
				else
				{
					this.TitleLabel.Text = empirePerformance.Name;
				}
			}

			this.AgeTransform.AgeTooltip.Content = extendedGuiElement.Description;
		}
		else
		{
			this.TitleIcon.Visible = false;
			this.TitleLabel.Visible = true;
			this.TitleLabel.Text = empirePerformance.Name;
			this.AgeTransform.AgeTooltip.Content = string.Empty;
		}

		this.firstRefresh = true;
		this.ValueLabel.AgeTransform.Alpha = 1f;
	}
	#endregion

	#region Refresh
	public void Refresh(EmpirePerformanceTracker empirePerformance)
	{
		// Starting from the current text means that an unknown type or too few variables leaves
		// the value unchanged and starts no animation.
		string value = this.ValueLabel.Text;
		if (empirePerformance.Type == EmpirePerformanceTracker.PerformanceType.SingleValue && empirePerformance.Variables.Length > 0)
		{
			// SingleValue shows the first variable. MinMax shows the first and second variables, for
			// example "3/10".
			value = Gui.PlayerEmpire.GetPropertyValue(empirePerformance.Variables[0]).ToString(0, false, false);
		}
		else if (empirePerformance.Type == EmpirePerformanceTracker.PerformanceType.MinMax && empirePerformance.Variables.Length > 1)
		{
			string minValue = Gui.PlayerEmpire.GetPropertyValue(empirePerformance.Variables[0]).ToString(0, false, false);
			string maxValue = Gui.PlayerEmpire.GetPropertyValue(empirePerformance.Variables[1]).ToString(0, false, false);
			value = string.Format("{0}/{1}", minValue, maxValue);
		}

		// Tendency animation
		if (!this.firstRefresh && (value != this.ValueLabel.Text))
		{
			this.Hex.AgeTransform.StartAllModifiers();
			this.ValueLabel.AgeTransform.StartAllModifiers();
		}

		this.ValueLabel.Text = value;
		this.firstRefresh = false;
	}
	#endregion
}
