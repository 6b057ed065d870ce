/*
 * Service contract whose properties each carry an option attribute. Every attribute has a name and
 * a Priority, and all but TutorialMode also set a Default.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Options;

public interface IGameplayOptionsService : IService
{
    /// <summary>
    /// Priorities rise down this list as 10, 20, 30, 40, 41, 50 and 60.
    /// </summary>
    [OptionTypeToggle("DisplaySubtitles", Priority = 10, Default = true)]
    bool DisplaySubtitles { get; set; }

    [OptionTypeToggle("EnableFactionIntroductionVideos", Priority = 20, Default = true)]
    bool EnableFactionIntroductionVideos { get; set; }

    [OptionTypeToggle("EnableDiscoveryCutscenes", Priority = 30, Default = true)]
    bool EnableDiscoveryCutscenes { get; set; }

    [OptionTypeToggle("EnableColonizationCutscenes", Priority = 40, Default = true)]
    bool EnableColonizationCutscenes { get; set; }

    [OptionTypeToggle("EnablePlanetDestructionCutscenes", Priority = 41, Default = true)]
    bool EnablePlanetDestructionCutscenes { get; set; }

    /// <summary>
    /// A slider from 1 to 20 in steps of 1 with a default of 5 and hidden decimals, and a second
    /// attribute names CheckAutosavesMax as its constraint.
    /// </summary>
    [OptionTypeSlider("AutosavesMax", Priority = 50, MinValue = 1, MaxValue = 20, Default = 5, Increment = 1, HideDecimals = true)]
    [OptionTypeConstrained("CheckAutosavesMax")]
    int AutosavesMax { get; set; }

    /// <summary>
    /// Latent is set to false here, and no Default is given.
    /// </summary>
    [OptionTypeTutorialModeDropList("TutorialMode", Priority = 60, Latent = false)]
    string TutorialMode { get; set; }
}
