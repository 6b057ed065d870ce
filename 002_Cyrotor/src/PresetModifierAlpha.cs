/*
 * Configures an alpha fade by choosing a named preset. ApplyPreset overwrites the time-scale flag,
 * start and end alpha, duration and interpolation mode with fixed values for the chosen preset. It
 * runs on construction, in Awake, whenever Preset changes, and on every interaction update while
 * not playing. None, or any value without a branch, leaves the current settings as they are.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Localization;
using UnityEngine;
using Application = UnityEngine.Application;

public class PresetModifierAlpha : AgeModifierAlpha
{
  /// <summary>
  /// Unity stores serialized enums as their numbers, so renumbering these would change which preset
  /// saved objects load as.
  /// </summary>
  public enum Presets
  {
    None,
    Screen = 1,
    LabelsWindow = 10,
    StarPole = 20,
    TooltipWindow = 100
  }

  [SerializeField]
  private PresetModifierAlpha.Presets privatePreset;

  public PresetModifierAlpha.Presets Preset
  {
    get
    {
      return this.privatePreset;
    }
    set
    {
      if (this.privatePreset != value)
      {
        this.privatePreset = value;
        this.ApplyPreset();
      }
    }
  }

  public PresetModifierAlpha()
  {
    this.ApplyPreset();
  }

  public override void OnUpdateInteraction(AgeControl.AgeControlInteractionState state)
  {
    base.OnUpdateInteraction(state);
    // Outside play mode the serialized field can be edited directly in the inspector without
    // passing through the Preset setter. Reapplying here keeps the fade settings matching it.
    if (!Application.isPlaying)
    {
      this.ApplyPreset();
    }
  }

  protected override void Awake()
  {
    base.Awake();
    this.ApplyPreset();
  }

  protected virtual void ApplyPreset()
  {
    if (this.Preset == PresetModifierAlpha.Presets.Screen)
    {
      this.TimeScaleDependant = false;
      this.StartAlpha = 0f;
      this.EndAlpha = 1f;
      this.Duration = 0.3f;
      this.AnimationMode = AgeInterpolationMode.Linear;
    }
    else if (this.Preset == PresetModifierAlpha.Presets.LabelsWindow)
    {
      this.TimeScaleDependant = false;
      // Start and end are both 1, so this preset keeps the element fully opaque for its 0.3
      // seconds.
      this.StartAlpha = 1f;
      this.EndAlpha = 1f;
      this.Duration = 0.3f;
      this.AnimationMode = AgeInterpolationMode.Linear;
    }
    else if (this.Preset == PresetModifierAlpha.Presets.StarPole)
    {
      this.TimeScaleDependant = false;
      this.StartAlpha = 0f;
      this.EndAlpha = 0.5f;
      this.Duration = 0.3f;
      this.AnimationMode = AgeInterpolationMode.Linear;
    }
    else if (this.Preset == PresetModifierAlpha.Presets.TooltipWindow)
    {
      this.TimeScaleDependant = false;
      this.StartAlpha = 0f;
      this.EndAlpha = 1f;
      this.Duration = 0.3f;
      this.AnimationMode = AgeInterpolationMode.Linear;
    }
  }
}
