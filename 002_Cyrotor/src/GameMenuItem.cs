/*
 * Switches a menu entry between two mirrored layouts. ShowRightLabel shows the right label and
 * anchors the button, blur and icon groups to the left, and ShowLeftLabel does the reverse. Each
 * method clears one attach flag and sets the other, so after either call exactly one side is
 * anchored.
 */
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GameMenuItem : GuiBehaviour
{
	public void ShowRightLabel()
	{
		this.LabelRight.Visible = true;
		this.LabelLeft.Visible = false;
		this.ButtonAgeTransform.AttachRight = false;
		this.ButtonAgeTransform.AttachLeft = true;
		this.BlurGroup.AttachRight = false;
		this.BlurGroup.AttachLeft = true;
		this.IconGroup.AttachRight = false;
		this.IconGroup.AttachLeft = true;
	}

	public void ShowLeftLabel()
	{
		this.LabelLeft.Visible = true;
		this.LabelRight.Visible = false;
		this.ButtonAgeTransform.AttachLeft = false;
		this.ButtonAgeTransform.AttachRight = true;
		this.BlurGroup.AttachLeft = false;
		this.BlurGroup.AttachRight = true;
		this.IconGroup.AttachLeft = false;
		this.IconGroup.AttachRight = true;
	}

	public AgeTransform ButtonAgeTransform;

	public AgeTransform BlurGroup;

	public AgeTransform IconGroup;

	public AgePrimitiveLabel LabelRight;

	public AgePrimitiveLabel LabelLeft;

	public AgeModifierSet Modifier;
}
