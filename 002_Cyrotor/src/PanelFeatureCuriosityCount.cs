/*
 * Shows how many curiosities the target reports as searchable, and hides the panel when that count
 * is zero or negative. Otherwise the panel fits to its last visible child and stays at least
 * minimumHeight tall.
 */
using UnityEngine;

public class PanelFeatureCuriosityCount : GuiPanelFeature
{
	public AgePrimitiveLabel Count;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			this.FailAndHide("Target is null.", new object[0]);
			return;
		}
		IVisibleCuriosityCountProvider visibleCuriosityCountProvider = this.target as IVisibleCuriosityCountProvider;
		if (visibleCuriosityCountProvider == null)
		{
			this.FailAndHide("Target '{0}' is not a IVisibleCuriosityCountProvider.", new object[]
			{
				this.target
			});
			return;
		}
		if (visibleCuriosityCountProvider.SearchableCuriosityCount <= 0)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		Count.Text = visibleCuriosityCountProvider.SearchableCuriosityCount.ToString();
		base.AgeTransform.FitToLastVisibleChildVertically();
		base.AgeTransform.Height = Mathf.Max(base.AgeTransform.Height, minimumHeight);
	}
}
