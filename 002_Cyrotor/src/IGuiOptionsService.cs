/*
 * Defines the interface options service. Each setting is a get/set property whose attribute gives
 * the widget kind, the option key, a Priority and a Latent flag.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Options;

public interface IGuiOptionsService : IService
{
	/// <summary>
	/// The drop-list choices come from the comma-separated string, which gives four entries.
	/// </summary>
	[OptionTypeDropList("UserInterfaceSize", "Adaptive,Custom,Sd,Hd", Priority = 11, Latent = false)]
	string UserInterfaceSize { get; set; }

	/// <summary>
	/// The slider runs from 0.5 to 1 in steps of 0.05, with a default of 1, which gives 11
	/// positions. It is constrained by CheckUserInterfaceSize and is the only option here with
	/// Latent set to true.
	/// </summary>
	[OptionTypeSlider("CustomInterfaceScale", Priority = 15, MinValue = 0.5f, MaxValue = 1f, Default = 1f, Increment = 0.05f, Latent = true)]
	[OptionTypeConstrained("CheckUserInterfaceSize")]
	float CustomInterfaceScale { get; set; }

	[OptionTypeEmpireColorPaletteDropList("EmpireColorPalette", Priority = 20, Latent = false)]
	string EmpireColorPalette { get; set; }

	[OptionTypeSlider("TooltipDisplayDelay", Priority = 30, MinValue = 0f, MaxValue = 1f, Default = 0.3f, Increment = 0.05f, Latent = false)]
	float TooltipDisplayDelay { get; set; }

	[OptionTypeDropList("TooltipDetail", "Compact,Progressive,Full", Priority = 40, Latent = false)]
	string TooltipDetail { get; set; }

	/// <summary>
	/// The slider runs from 0 to 5 in steps of 0.1, with a default of 3, which gives 51 positions.
	/// </summary>
	[OptionTypeSlider("ProgressiveTooltipDelay", Priority = 50, MinValue = 0f, MaxValue = 5f, Default = 3f, Increment = 0.1f, Latent = false)]
	float ProgressiveTooltipDelay { get; set; }

	[OptionTypeToggle("DisplayResearchKey", Priority = 60, Latent = false)]
	bool DisplayResearchKey { get; set; }

	[OptionTypeToggle("ExpandSystemPanels", Priority = 70, Latent = false)]
	bool ExpandSystemPanels { get; set; }

	[OptionTypeToggle("ExpandFleetPanels", Priority = 80, Latent = false)]
	bool ExpandFleetPanels { get; set; }
}
