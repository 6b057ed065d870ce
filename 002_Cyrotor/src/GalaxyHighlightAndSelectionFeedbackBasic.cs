/*
 * Shows the game object only while selected and hides it otherwise.
 */
using UnityEngine;

public class GalaxyHighlightAndSelectionFeedbackBasic : GalaxyHighlightAndSelectionFeedback
{
	protected override void OnSelectedChanged()
	{
		base.OnSelectedChanged();
		base.gameObject.SetActive(this.Selected);
	}
}
