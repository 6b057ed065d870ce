/*
 * Shows the pirate empire's banner for a game node. It also shows the power level, a circular
 * gauge toward the next level and a countdown to the next fleet spawn. Bind looks up the pirate
 * service, and it must run before Refresh or RefreshTimerLabel, which both read that service.
 * Unbind clears the service again. Both refreshes tie the timer group's visibility to this
 * element's own visibility.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;
using AI;

public class PirateGroup : GuiBehaviour
{

	public GuiEmpire GuiPirateEmpire { get; private set; }

	public GameNode GameNode { get; private set; }

	public void Bind(GameNode gameNode)
	{
		this.pirateService = Services.GetService<IPiratesManagementService>();
		Gui.AssertNotNull(this.pirateService);
		this.GuiPirateEmpire = Gui.GuiWrapperProviderService.GetGuiEmpire(this.pirateService.PirateEmpire);
		Gui.AssertNotNull(this.GuiPirateEmpire);
		this.GameNode = gameNode;
		Gui.AssertNotNull(this.GameNode);
		this.PirateEmpireImage.Image = this.GuiPirateEmpire.GetImage(Gui.ImageSize.Medium);
		this.PirateEmpireImage.TintColor = this.GuiPirateEmpire.Color;
	}

	public void Unbind()
	{
		this.pirateService = null;
		this.GameNode = null;
		this.GuiPirateEmpire = null;
	}

	public void Refresh()
	{
		// The child groups mirror this element's visibility, and when it is hidden nothing else is
		// refreshed.
		this.PirateFleetTimerGroup.Visible = base.AgeTransform.Visible;
		this.PiratePowerGroup.Visible = base.AgeTransform.Visible;
		if (!base.AgeTransform.Visible)
		{
			return;
		}
		this.PiratePowerLabel.Text = this.pirateService.PowerLevel.PowerLevel.ToString();
		if (this.PirateFleetTimerLabel.AgeTransform.Width != this.PirateFleetTimerGroup.Width)
		{
			this.PirateFleetTimerGroup.Width = this.PirateFleetTimerLabel.AgeTransform.Width;
		}
		// Both values are made relative to the current level's minimum stock. For example, stock
		// 130, minimum 100 and next threshold 160 give a gauge of 30 out of 60.
		int powerPoints = (int)this.pirateService.PowerPointsStock - (int)this.pirateService.PowerLevel.MinimumPowerPointsStock;
		int nextThreshold = (int)this.pirateService.GetNextPowerPointsThreshold() - (int)this.pirateService.PowerLevel.MinimumPowerPointsStock;
		this.PiratePowerGauge.Refresh(powerPoints, nextThreshold);
		IDownloadableContentService service = Services.GetService<IDownloadableContentService>();
		// The group is enabled only when the named downloadable content is shared.
		base.AgeTransform.Enable = service.IsShared(DownloadableContent9.ReadOnlyName);
	}

	public void RefreshTimerLabel()
	{
		string text = string.Empty;
		PirateLair pirateLair = null;
		// The last lair whose node GUID matches this group's node is kept, and no match leaves it
		// null.
		for (int i = 0; i < this.pirateService.Lairs.Count; i++)
		{
			if (this.pirateService.Lairs[i].Node.GUID == this.GameNode.GUID)
			{
				pirateLair = this.pirateService.Lairs[i];
			}
		}
		this.PirateFleetTimerGroup.AgeTooltip.Content = Gui.Localize(PirateGroup.StarSystemPirateFleetDescription);
		// A lair at or above its maximum fleet count shows "-" with the maxed tooltip. Otherwise a
		// zero or negative countdown is shown as 1 turn.
		if (pirateLair != null && pirateLair.PirateFleetCount >= pirateLair.MaximumPirateFleetCount)
		{
			text = "-";
			this.PirateFleetTimerGroup.AgeTooltip.Content = Gui.Localize(PirateGroup.StarSystemPirateFleetCountMaxedDescription);
		}
		else if (this.pirateService.TurnsBeforeFleetSpawn <= 0)
		{
			text = "1[turn]";
		}
		else
		{
			text = this.pirateService.TurnsBeforeFleetSpawn + "[turn]";
		}
		this.PirateFleetTimerLabel.Text = text;
		this.PirateFleetTimerGroup.Visible = base.AgeTransform.Visible;
	}

	private static readonly StaticString StarSystemPirateFleetDescription = new StaticString("%StarSystemPirateFleetDescription");

	private static readonly StaticString StarSystemPirateFleetCountMaxedDescription = new StaticString("%StarSystemPirateFleetCountMaxedDescription");

	public AgeTransform PirateFleetTimerGroup;

	public AgeTransform PiratePowerGroup;

	public AgePrimitiveImage PirateEmpireImage;

	public AgePrimitiveLabel PirateFleetTimerLabel;

	public AgePrimitiveLabel PiratePowerLabel;

	public ProgressCircularGauge PiratePowerGauge;

	private IPiratesManagementService pirateService;

	private string pirateIconString;
}
