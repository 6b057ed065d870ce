/*
 * Configures a colour switch from a named preset. ApplyPreset replaces the Normal, Hover, On and
 * HoverOn colours with fixed values for the chosen preset. It runs on construction, in Awake, when
 * Preset changes, and on each interaction update outside play mode. A preset with no branch,
 * including None, changes nothing.
 */
using UnityEngine;
using Application = UnityEngine.Application;

using Cyrotor.Unity.Framework;
public class PresetModifierColorSwitch : AgeModifierColorSwitch
{
  /// <summary>
  /// The values come in spaced groups (1, 10 to 13, 30 to 31, 90). Because the field is serialized
  /// as a number, renumbering would change which preset stored objects load as.
  /// </summary>
  public enum Presets
  {
    None,
    TabBackground = 1,
    GameplayButtonBackground = 10,
    GameplayButtonIcon = 11,
    GameplayButtonIconDoking = 12,
    GameplayButtonBackgroundDocking = 13,
    RoundButtonIcon = 30,
    RoundButtonCircle = 31,
    WhiteForegroundHighlight = 90
  }

  [SerializeField]
  private PresetModifierColorSwitch.Presets privatePreset;

  public PresetModifierColorSwitch.Presets Preset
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

  public PresetModifierColorSwitch()
  {
    this.ApplyPreset();
  }

  public override void OnUpdateInteraction(AgeControl.AgeControlInteractionState state)
  {
    base.OnUpdateInteraction(state);
    // In the editor the serialized preset can change without the setter running, so the colours
    // are reapplied on every interaction update there.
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
    if (this.Preset == PresetModifierColorSwitch.Presets.TabBackground)
    {
      // Normal is a faint tint at alpha 0.25 and hover raises the alpha to 0.75. The On state uses
      // a colour with different RGB components from the normal and hover tint.
      this.NormalColor = new
        Color(0.684f
            , 0.584f
            , 0.457f
            , 0.25f
        );
      this.HoverColor = new
        Color(0.702f
            , 0.584f
            , 0.459f
            , 0.75f
        );
      this.OnColor =
        Gui.ColorFrom255Based(54, 185, 220, 192);
      this.HoverColor =
        new Color(0.702f, 0.584f, 0.459f, 0.75f);
    }
    else if (this.Preset == PresetModifierColorSwitch.Presets.GameplayButtonBackground)
    {
      // One RGB value serves all four states, and only alpha marks the state: 0.5 normal, 0.75
      // hover, 1 for on and hover-on.
      this.NormalColor =
      new Color(0.702f, 0.584f, 0.459f, 0.5f);
      this.HoverColor =
      new Color(0.702f, 0.584f, 0.459f, 0.75f);
      this.OnColor =
      new Color(0.702f, 0.584f, 0.459f, 1f);
      this.HoverOnColor =
      new Color(0.702f, 0.584f, 0.459f, 1f);
    }
    else if (this.Preset == PresetModifierColorSwitch.Presets.GameplayButtonBackgroundDocking)
    {
      // This matches GameplayButtonBackground except for the normal colour, which has slightly
      // different RGB and a fainter alpha of 0.25 instead of 0.5.
      this.NormalColor = new
        Color(0.684f
            , 0.584f
            , 0.457f
            , 0.25f
        );
      this.HoverColor = new
        Color(0.702f
            , 0.584f
            , 0.459f
            , 0.75f
        );
      this.OnColor = new
        Color(0.702f
            , 0.584f
            , 0.459f
            , 1.0f
        );
      this.HoverOnColor = new
        Color(0.702f
            , 0.584f
            , 0.459f
            , 1.0f
        );
    }
    else if (this.Preset == PresetModifierColorSwitch.Presets.GameplayButtonIcon)
    {
      // Every state is fully opaque and only hover changes colour, so the on state looks the same
      // as normal.
      this.NormalColor = new
        Color(0.702f
            , 0.659f
            , 0.569f
            , 1.0f
        );
      this.HoverColor =
        Gui.ColorFrom255Based(249, 230, 196, 255);
      this.OnColor = new
        Color(0.702f
            , 0.659f
            , 0.569f
            , 1.0f
        );
      this.HoverOnColor = new
        Color(0.702f
            , 0.659f
            , 0.569f
            , 1.0f
        );
    }
    else if (this.Preset == PresetModifierColorSwitch.Presets.GameplayButtonIconDoking)
    {
      // Unlike GameplayButtonIcon, normal here uses larger colour components than on and hover-on,
      // which fall back to the GameplayButtonIcon colour.
      this.NormalColor = new
        Color(0.973f
            , 0.9f
            , 0.766f
            , 1.0f
        );
      this.HoverColor =
      Gui.ColorFrom255Based(249, 230, 196, 255);
      this.OnColor =
      new Color(0.702f, 0.659f, 0.569f, 1f);
      this.HoverOnColor =
      new Color(0.702f, 0.659f, 0.569f, 1f);
    }
    else if (this.Preset == PresetModifierColorSwitch.Presets.RoundButtonIcon)
    {
      this.NormalColor =
      Gui.ColorFrom255Based(249, 230, 196, 255);
      this.HoverColor =
      Gui.ColorFrom255Based(249, 230, 196, 255);
      this.OnColor =
      Gui.ColorFrom255Based(255, 255, 255, 255);
      this.HoverOnColor =
      Gui.ColorFrom255Based(255, 255, 255, 255);
    }
    else if (this.Preset == PresetModifierColorSwitch.Presets.RoundButtonCircle)
    {
      // This matches RoundButtonIcon except that its normal alpha argument is 64 instead of 255.
      this.NormalColor =
      Gui.ColorFrom255Based(249, 230, 196, 64);
      this.HoverColor =
      Gui.ColorFrom255Based(249, 230, 196, 255);
      this.OnColor =
      Gui.ColorFrom255Based(255, 255, 255, 255);
      this.HoverOnColor =
      Gui.ColorFrom255Based(255, 255, 255, 255);
    }
    else if (this.Preset == PresetModifierColorSwitch.Presets.WhiteForegroundHighlight)
    {
      // White at every state, with only the alpha changing: 0 at rest, 0.125 on hover, 0.25 when
      // on or hover-on.
      this.NormalColor =
      new Color(1f, 1f, 1f, 0f);
      this.HoverColor =
      new Color(1f, 1f, 1f, 0.125f);
      this.OnColor =
      new Color(1f, 1f, 1f, 0.25f);
      this.HoverOnColor =
      new Color(1f, 1f, 1f, 0.25f);
    }
  }
}
