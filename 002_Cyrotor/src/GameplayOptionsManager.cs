/*
 * Keeps the player's gameplay preferences in private fields with built-in defaults and mirrors
 * changes into the application registry. Keys are built from the shared "UserOptions/Gameplay/"
 * prefix. BindServices registers the manager as IGameplayOptionsService and then loads the stored
 * value of every option declared for that service, so anything read before that sees the field
 * defaults. The boolean setters write only when the value changes, AutosavesMax writes on every
 * set, and TutorialMode is read lazily from a game-setting key rather than the gameplay prefix.
 */
using System.Collections;
using Cyrotor;
using Cyrotor.Unity.Options;
using Cyrotor.Game;

public class GameplayOptionsManager : global::Cyrotor.Unity.Framework.Manager, IGameplayOptionsService, global::Cyrotor.Unity.Framework.IService
{
    /// <summary>
    /// Full registry keys, e.g. "UserOptions/Gameplay/AutosavesMax". Reading
    /// GameplayOptionsManager.RegistryPathPrefix here runs the outer class's static initializer
    /// first, so the prefix is set before these keys are built.
    /// </summary>
    public static class Registers
    {
        public static StaticString AutosavesMax = new StaticString(GameplayOptionsManager.RegistryPathPrefix + "AutosavesMax");
        public static StaticString EnableFactionIntroductionVideos = new StaticString(GameplayOptionsManager.RegistryPathPrefix + "EnableFactionIntroductionVideos");
        public static StaticString EnableDiscoveryCutscenes = new StaticString(GameplayOptionsManager.RegistryPathPrefix + "EnableDiscoveryCutscenes");
        public static StaticString EnableColonizationCutscenes = new StaticString(GameplayOptionsManager.RegistryPathPrefix + "EnableColonizationCutscenes");
        public static StaticString EnablePlanetDestructionCutscenes = new StaticString(GameplayOptionsManager.RegistryPathPrefix + "EnablePlanetDestructionCutscenes");
        public static StaticString DisplaySubtitles = new StaticString(GameplayOptionsManager.RegistryPathPrefix + "DisplaySubtitles");
    }

    #region Properties
    /// <summary>
    /// Gets or sets the max number of autosaves.
    /// </summary>
    public int AutosavesMax
    {
        get
        {
            return this.autosavesMax;
        }
        set
        {
            // No equality check: the registry is written even when the same value is assigned
            // again.
            this.autosavesMax = value;
            Cyrotor.Unity.Framework.Application.Registry.SetValue<int>(Registers.AutosavesMax, this.autosavesMax);
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether faction introduction videos should be played or not.
    /// </summary>
    public bool EnableFactionIntroductionVideos
    {
        get
        {
            return this.enableFactionIntroductionVideos;
        }
        set
        {
            // Skips the registry write when the value is unchanged; the same pattern is used by
            // the other boolean options.
            if (this.enableFactionIntroductionVideos != value)
            {
                this.enableFactionIntroductionVideos = value;
                Cyrotor.Unity.Framework.Application.Registry.SetValue<bool>(Registers.EnableFactionIntroductionVideos, this.enableFactionIntroductionVideos);
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether discovery cutscenes should be played or not.
    /// </summary>
    public bool EnableDiscoveryCutscenes
    {
        get
        {
            return this.enableDiscoveryCutscenes;
        }
        set
        {
            if (this.enableDiscoveryCutscenes != value)
            {
                this.enableDiscoveryCutscenes = value;
                Cyrotor.Unity.Framework.Application.Registry.SetValue<bool>(Registers.EnableDiscoveryCutscenes, this.enableDiscoveryCutscenes);
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether colonization cutscenes should be played or not.
    /// </summary>
    public bool EnableColonizationCutscenes
    {
        get
        {
            return this.enableColonizationCutscenes;
        }
        set
        {
            if (this.enableColonizationCutscenes != value)
            {
                this.enableColonizationCutscenes = value;
                Cyrotor.Unity.Framework.Application.Registry.SetValue<bool>(Registers.EnableColonizationCutscenes, this.enableColonizationCutscenes);
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether planet destruction cutscenes should be played or not.
    /// </summary>
    public bool EnablePlanetDestructionCutscenes
    {
        get
        {
            return this.enablePlanetDestructionCutscenes;
        }
        set
        {
            if (this.enablePlanetDestructionCutscenes != value)
            {
                this.enablePlanetDestructionCutscenes = value;
                Cyrotor.Unity.Framework.Application.Registry.SetValue<bool>(Registers.EnablePlanetDestructionCutscenes, this.enablePlanetDestructionCutscenes);
            }
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether the subtitles should be displayed or not.
    /// </summary>
    public bool DisplaySubtitles
    {
        get
        {
            return this.displaySubtitles;
        }
        set
        {
            if (this.displaySubtitles != value)
            {
                this.displaySubtitles = value;
                Cyrotor.Unity.Framework.Application.Registry.SetValue<bool>(Registers.DisplaySubtitles, this.displaySubtitles);
            }
        }
    }

    public string TutorialMode
    {
        get
        {
            // An empty string marks the value as not yet loaded. It is read from
            // GameSettingDefinition.RegistryPathPrefix + "/TutorialMode", with "None" when the key
            // is absent.
            if (string.IsNullOrEmpty(this.tutorialMode))
            {
                this.tutorialMode = Cyrotor.Unity.Framework.Application.Registry.GetValue<string>(GameSettingDefinition.RegistryPathPrefix + "/TutorialMode", "None");
                // A stored beginner value is swapped for none both in memory and in the registry.
                // The getter therefore never returns beginner straight from a load.
                if (this.tutorialMode == GameSettingsConstants.TutorialBeginner)
                {
                    this.tutorialMode = GameSettingsConstants.TutorialNone;
                    Cyrotor.Unity.Framework.Application.Registry.SetValue(GameSettingDefinition.Registers.TutorialMode, this.tutorialMode);
                }
            }
            return this.tutorialMode;
        }
        set
        {
            // Writes only on change; assigning an empty string makes the next get reload the value
            // from the registry.
            if (this.tutorialMode != value)
            {
                this.tutorialMode = value;
                Cyrotor.Unity.Framework.Application.Registry.SetValue(GameSettingDefinition.Registers.TutorialMode, this.tutorialMode);
            }
        }
    }
    #endregion

    public override IEnumerator BindServices()
    {
        // Base binding completes before this manager registers itself.
        yield return base.BindServices();

        Cyrotor.Unity.Framework.Services.AddService<IGameplayOptionsService>(this);

        // Apply saved options
        var options = Option.GetOptions<IGameplayOptionsService>();
        // For each option, the stored value under the prefix plus its PropertyName is passed to
        // SetValue, falling back to the option's current Value when no key exists. An option named
        // DisplaySubtitles reads "UserOptions/Gameplay/DisplaySubtitles", the same key
        // Registers.DisplaySubtitles writes.
        for (int i = 0; i < options.Length; i++)
        {
            Option option = options[i];
            object value = Cyrotor.Unity.Framework.Application.Registry.GetValue<object>(GameplayOptionsManager.RegistryPathPrefix + option.PropertyName, option.Value);
            option.SetValue(value);
        }

        yield return null;
    }

    /// <summary>
    /// Always reports success here; it is virtual so a derived manager can supply a real constraint
    /// check.
    /// </summary>
    protected virtual OptionTypeConstrainedResult CheckAutosavesMax()
    {
        return OptionTypeConstrainedResult.Success;
    }

    /// <summary>
    /// Shared by Registers and the option-loading loop in BindServices, which keeps their keys
    /// identical.
    /// </summary>
    private static readonly StaticString RegistryPathPrefix = "UserOptions/Gameplay/";

    /// <summary>
    /// The boolean options all default to true until BindServices applies stored values.
    /// </summary>
    private bool enableFactionIntroductionVideos = true;

    private bool enableDiscoveryCutscenes = true;

    private bool enableColonizationCutscenes = true;

    private bool enablePlanetDestructionCutscenes = true;

    private bool displaySubtitles = true;

    /// <summary>
    /// Empty rather than null so the TutorialMode getter treats it as not yet loaded.
    /// </summary>
    private string tutorialMode = string.Empty;

    /// <summary>
    /// Default autosave cap until a stored value is applied.
    /// </summary>
    private int autosavesMax = 5;
}
