/*
 * Fleet action button for colonizing: clicking posts no order itself but selects the star system
 * node the fleet sits at in the galaxy view. The button is unavailable while the game window has a
 * star system node focused. Its tooltip adds an over-colonization warning once the empire's system
 * count reaches the threshold.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;

public class FleetActionButtonColonize : FleetActionButton
{
	private Cyrotor.WeakReference<IGuiGameWindowService> gameWindowService;

	/// <summary>
	/// Fetches the game window service lazily as a weak reference. If the lookup returns null, it
	/// is retried on the next access and the property yields null until then.
	/// </summary>
	private IGuiGameWindowService GameWindowService
	{
		get
		{
			if (this.gameWindowService == null)
			{
				this.gameWindowService = Services.GetServiceWeakRef<IGuiGameWindowService>();
			}
			return (this.gameWindowService != null) ? this.gameWindowService.Target : null;
		}
	}

	protected override bool CanBeExecuted()
	{
		if (!base.CanBeExecuted())
		{
			return false;
		}
		// Even when the base checks pass, the action is blocked once any star system node is
		// focused in the game window.
		if (this.GameWindowService != null && this.GameWindowService.FocusedStarSystemNode != null)
		{
			return false;
		}
		return true;
	}

	protected override void RefreshTooltip()
	{
		base.RefreshTooltip();
		if (this.AgeTransform.AgeTooltip == null)
		{
			return;
		}
		string text = Gui.GetLocalizedDescription(this.EntityActionDefinition.Name);
		int overColonizationThreshold = (int)PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.OverColonizationThreshold);
		int systemCount = (int)PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.SystemCount);
		// The constant is negated for display, so a constant of -2 shows as 2. All three values
		// are truncated to int.
		int overColonizationPenalty = (int)PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.OverColonizationConstant) * -1;
		// Example: a threshold of 4 with 4 systems gives 4 >= 4, so the warning is appended to the
		// description.
		if (systemCount >= overColonizationThreshold)
		{
			text = text + "\n" + Gui.Localize("%OverColonizationWarningDescription", Gui.HighlightText(overColonizationPenalty.ToString()));
		}
		// Overwrites the content that base.RefreshTooltip set, while keeping the current failure
		// list.
		this.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfos(text, this.failureInfos);
	}

	protected override void OnClickCb(global::UnityEngine.GameObject obj = null)
	{
		StarSystemNode starSystemNode = Gui.Game.Galaxy.GameNodes[this.Fleet.Position.NodePosition.NodeIndex] as StarSystemNode;
		Game.AssertNotNull(starSystemNode);
		IViewService viewService = Services.GetService<IViewService>();
		GalaxyView galaxyView = viewService.CurrentView as GalaxyView;
		Gui.AssertNotNull(galaxyView);
		Gui.AssertNotNull(viewService);
		Gui.AssertNotNull(viewService.CurrentView);
		Gui.PlaySound(2880363973u);
		galaxyView.SelectGameNode(starSystemNode);
	}
}
