/*
 * Describes one ground troop type. Bind stores the type through the base class, then looks up the
 * troop's GUI element by its built name to set the large image, localized name and stats
 * highlight. RefreshValues later binds the miniature and stats to the player empire, or clears the
 * troop and miniature when there is no player empire. The hint callback first hides the troop
 * management window.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class GroundTroopDescription : GroundTroopParametrer
{
	/// <summary>
	/// Fills "Troop{0}Common" with the enum name, so a type named X gives "TroopXCommon".
	/// </summary>
	public static string BuildGuiElementName(GroundBattleTroopType type)
	{
		return string.Format(GroundTroopDescription.TroopTypeGuiElementName, type.ToString());
	}

	public override void Bind(GroundBattleTroopType type)
	{
		base.Bind(type);
		this.troopGuiElement = Gui.GetGuiElement(GroundTroopDescription.BuildGuiElementName(type));
		// The element found is asserted non-null before its texture and title are read.
		Gui.AssertNotNull(this.troopGuiElement);
		this.TypeImage.Image = Gui.GetTexture(this.troopGuiElement, Gui.ImageSize.Large, null);
		this.NameLabel.Text = Gui.Localize(this.troopGuiElement.Title, new object[0]);
		this.TroopStats.ShowDetails = false;
		if (this.StatsHighlight != null)
		{
			this.StatsHighlight.Specify(type.ToString());
		}
	}

	public void RefreshValues()
	{
		if (Gui.PlayerEmpire != null)
		{
			this.guiTroop = new GuiTroop(Gui.PlayerEmpire, base.TroopType);
			this.TypeMiniature.Image = this.guiTroop.GetImage(Gui.ImageSize.Small);
			this.TroopStats.Bind(base.TroopType.ToString(), this.guiTroop, Gui.PlayerEmpire);
		}
		else
		{
			this.guiTroop = null;
			this.TypeMiniature.Image = null;
		}
	}

	private void OnHintCb(GameObject obj = null)
	{
		Cyrotor.Unity.Gui.IGuiService guiService = Gui.GuiService;
		guiService.HideWindow<GroundTroopManagementModalWindow>(false);
		// The hint is activated only when IsHintActive reports it for this button.
		if (Gui.IsHintActive(this.HintButton.AgeTransform))
		{
			Gui.ActivateHint(this.HintButton.AgeTransform);
		}
	}

	public static readonly string TroopTypeGuiElementName = "Troop{0}Common";

	public AgePrimitiveImage TypeMiniature;

	public AgePrimitiveImage TypeImage;

	public AgePrimitiveLabel NameLabel;

	public PanelFeatureTroopStats TroopStats;

	public GuiHighlightBaseTarget StatsHighlight;

	public AgeControlButton HintButton;

	private GuiTroop guiTroop;

	private GuiElement troopGuiElement;
}
