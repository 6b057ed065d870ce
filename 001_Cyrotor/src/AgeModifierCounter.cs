/*
 * Shows an integer counting from StartValue to EndValue in a sibling label. Each interpolated
 * value is rounded to the nearest whole number, and the write is skipped when there is no label.
 */
using UnityEngine;

public class AgeModifierCounter : AgeModifier
{
	private AgePrimitiveLabel controlLabel;

	public int StartValue = 1;

	public int EndValue = 10;

	protected override void SpecificUpdate()
	{
		string text = string.Empty;
		text += Mathf.RoundToInt(base.EvaluateValue(this.StartValue, this.EndValue));
		if (this.controlLabel != null)
		{
			this.controlLabel.Text = text;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		this.controlLabel = base.GetComponent<AgePrimitiveLabel>();
	}
}
