/*
 * Drives one toggle in the control banner that opens or closes a GuiScreen. Bind must run first:
 * it sets the client and screen, the icon, the tutorial disabler hook and the Chroma colour
 * subscription, and Unbind undoes them. Refresh syncs the toggle state, the enabled state and
 * tooltip, the Senate and Diplomacy badges and the keyboard colours; clicks go to the banner only
 * when the screen is accessible.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Input;
using System;
using UnityEngine;

public class ControlBannerToggle : GuiBehaviour
{
    public AgeControlToggle Toggle;
    public AgePrimitiveImage ImageIcon;
    public AgePrimitiveImage AdditionalIcon;
    public AgeTransform ContextualAlertGroup;
    public GuiHighlightBaseTarget HighlightTarget;
    public GuiTutorialDisablerTarget DisablerTarget;

    [HideInInspector]
    public ControlBanner Client;

    [HideInInspector]
    public GuiScreen Screen;

    private IChromaService chromaService;

    public ControlBannerToggle() { }

    // Methods
    public void Bind(ControlBanner client, GuiScreen screen)
    {
        this.Client = client;
        this.Screen = screen;
        base.AgeTransform.AgeTooltip.Anchor = client.TogglesTable;
        this.ImageIcon.Image = Gui.GetTexture(this.Screen.GetType().Name, Gui.ImageSize.Small, null);
        // The refresh callback is hooked only if the disabler target is not already initialized.
        if (this.DisablerTarget != null && !this.DisablerTarget.Initialized)
        {
            this.DisablerTarget.OnRefresh = new GuiTutorialDisablerTarget.OnRefreshAuto(this.DisablerTarget_RefreshEnable);
        }

        chromaService = Gui.ChromaService;
        // Subscribes only when the Chroma SDK is available; Unbind unsubscribes under the same
        // check.
        if (chromaService != null && chromaService.SdkAvailable)
        {
            chromaService.DefaultChromaColorChanged += ChromaService_DefaultChromaColorChanged;
        }
    }

    public void Unbind()
    {
        if (this.chromaService != null && this.chromaService.SdkAvailable)
        {
            this.chromaService.DefaultChromaColorChanged -= ChromaService_DefaultChromaColorChanged;
        }
        this.chromaService = null;

        if (this.HighlightTarget != null)
        {
            this.HighlightTarget.Unregister();
        }

        if (this.DisablerTarget != null)
        {
            this.DisablerTarget.OnRefresh = null;
            this.DisablerTarget.Unregister();
        }

        this.Client = null;
        this.Screen = null;
    }

    public void Refresh()
    {
        if (this.HighlightTarget != null && !this.HighlightTarget.IsRegistered)
        {
            // Registers under the screen's full type name, while the icon and chroma binding use
            // the short name.
            this.HighlightTarget.Specify(this.Screen.GetType().ToString());
        }
        if (this.DisablerTarget != null && !this.DisablerTarget.IsRegistered)
        {
            this.DisablerTarget.Specify(this.Screen.GetType().ToString());
        }

        this.Toggle.State = this.Screen.Shown;
        // With a disabler target, enabling goes through it, since Bind hooked
        // DisablerTarget_RefreshEnable, which calls RefreshEnabled; otherwise RefreshEnabled is
        // called directly.
        if (this.DisablerTarget != null)
        {
            this.DisablerTarget.Refresh();
        }
        else
        {
            this.RefreshEnabled();
        }

        // The extra icon and alert badge are reset on every refresh, and only the Senate and
        // Diplomacy branches below turn them back on.
        this.AdditionalIcon.Visible = false;
        this.AdditionalIcon.Image = null;
        this.AdditionalIcon.AgeTransform.AgeTooltip.Content = string.Empty;

        this.ContextualAlertGroup.Visible = false;
        IGameplayLockedScreen lockedScreen = this.Screen as IGameplayLockedScreen;
        DepartmentOfDomesticAffairs departmentOfDomesticAffairs;
        // The Senate check needs the exact type, while the Diplomacy check below also matches
        // derived screens.
        if (this.Screen.GetType() == typeof(SenateScreen))
        {
            departmentOfDomesticAffairs = Gui.PlayerEmpire.GetAgency<DepartmentOfDomesticAffairs>();
            Gui.AssertNotNull(departmentOfDomesticAffairs);
            Senator primeSenator = departmentOfDomesticAffairs.Senate.PrimeSenator;
            if (primeSenator != null)
            {
                this.AdditionalIcon.Visible = true;
                this.AdditionalIcon.Image = Gui.GetTexture(primeSenator.Politics.Name, Gui.ImageSize.Small, null);
                this.AdditionalIcon.TintColor = Gui.GetColor(primeSenator.Politics.Name, false);
                this.AdditionalIcon.AgeTransform.AgeTooltip.Content = "%SenateScreenAdditionalIconDescription";
            }
            // Shows the alert when new law slots opened and the screen can be opened.
            if (departmentOfDomesticAffairs.Senate.NumberOfNewlyActiveLawSlots > 0 && lockedScreen.IsAccessible)
            {
                this.ContextualAlertGroup.Visible = true;
            }
        }
        else if (this.Screen is DiplomacyScreen)
        {
            IContextualDiplomacyService contextualDiplomacyService = Services.GetService<IContextualDiplomacyService>();
            int newlyAvailableTermCount = contextualDiplomacyService.GetNewlyAvailableTermCount(Gui.PlayerEmpire);
            if (newlyAvailableTermCount > 0 && lockedScreen.IsAccessible)
            {
                this.ContextualAlertGroup.Visible = true;
            }
        }

        RefreshChroma();
    }

    public void RefreshChroma()
    {
        if (chromaService == null || !chromaService.SdkAvailable)
        {
            return;
        }

        // Screens with no input binding have no key to colour.
        var screenInputBinding = Gui.InputOptionsService.GetInputBinding(Screen.GetType().Name);
        if (screenInputBinding == null)
        {
            return;
        }

        // While the game is not ready the key gets the default colour and the keyboard is not
        // updated.
        if (Gui.GuiGameWindowServiceAvailable && Gui.GuiGameWindowService.GameReady)
        {
            if (base.AgeTransform.Enable && Gui.GuiGameWindowService.IsInNormalView)
            {
                // Active colour when the screen is shown, default when hidden, and the disabled
                // colour when the button is disabled or the view is not normal.
                chromaService.RecordChromaColorForInputBinding(Toggle.State ? Gui.ChromaColors.Active : chromaService.DefaultChromaColor, screenInputBinding);
            }
            else
            {
                chromaService.RecordChromaColorForInputBinding(Gui.ChromaColors.Disabled, screenInputBinding);
            }
        }
        else
        {
            chromaService.RecordChromaColorForInputBinding(chromaService.DefaultChromaColor, screenInputBinding);
            return;
        }
        chromaService.UpdateChromaKeyboardKeys();
    }

    /// <summary>
    /// Disabler callback: hands back this button and its tooltip so the tutorial can override them,
    /// after applying the normal enabled state.
    /// </summary>
    private void DisablerTarget_RefreshEnable(out AgeTransform target, out AgeTooltip tooltip)
    {
        target = base.AgeTransform;
        tooltip = base.AgeTransform.AgeTooltip;
        this.RefreshEnabled();
    }

    private void RefreshEnabled()
    {
        IGameplayLockedScreen lockedScreen = this.Screen as IGameplayLockedScreen;
        Cyrotor.StaticString screenName = this.Screen.GetType().Name;
        // The tooltip is the localized title and description on two lines, plus the shortcut key
        // of the screen's binding.
        string tooltipContent = string.Format("{0}\n{1}", Gui.GetLocalizedTitle(screenName), Gui.GetLocalizedDescription(screenName));
        IInputOptionsService inputOptionsService = Services.GetService<IInputOptionsService>();
        InputBinding inputBinding = inputOptionsService.GetInputBinding(screenName);
        Gui.AddShortcutToLocalizedString(inputBinding, ref tooltipContent);
        // Locked screens disable the button and add the failure reason, unless the GUI is in god
        // mode.
        if (lockedScreen != null && !lockedScreen.IsAccessible && !GodGalaxyCursor.IsGuiInGodMode())
        {
            base.AgeTransform.Enable = false;
            base.AgeTransform.AgeTooltip.Content = Gui.FormatFailureInfo(tooltipContent, lockedScreen.InaccessibilityFailureInfo);
        }
        else
        {
            base.AgeTransform.Enable = true;
            base.AgeTransform.AgeTooltip.Content = tooltipContent;
        }
    }

    private void OnToggleCb(GameObject obj = null)
    {
        // Resets the toggle to the screen's real state, so a click alone never flips it; the
        // banner decides whether the screen opens.
        this.Toggle.State = this.Screen.Shown;
        IGameplayLockedScreen lockedScreen = this.Screen as IGameplayLockedScreen;
        if (lockedScreen != null && !lockedScreen.IsAccessible && !GodGalaxyCursor.IsGuiInGodMode())
        {
            return;
        }
        this.Client.OnControlBannerToggle(this.Screen);
    }

    /// <summary>
    /// Re-records the key colour when the default Chroma colour changes.
    /// </summary>
    private void ChromaService_DefaultChromaColorChanged(object sender, EventArgs e)
    {
        RefreshChroma();
    }
}
