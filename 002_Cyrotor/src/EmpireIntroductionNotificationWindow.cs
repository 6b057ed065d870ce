/*
 * Introduces the player's own empire with its faction portrait, a typed-out description and an
 * info panel opened by a toggle. OnBeginShow binds the panel and portrait, then refreshes
 * immediately. OnEndHide unbinds both and resets the toggle, so the next show starts with the
 * panel closed.
 */
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;

public class EmpireIntroductionNotificationWindow : NotificationWindow
{
    public AgeControlScrollView DescriptionScrollView;

    public AgeTransform DescriptionGroup;

    public AnimatedPortraitDisplay PortraitDisplay;

    public AgeControlToggle EmpireInfoToggle;

    public NegotiationEmpireInfoPanel EmpireInfoPanel;

    /// <summary>
    /// Start delay for the next typewriter label; it is reset to 0 on each show and advanced by
    /// increment for every configured label.
    /// </summary>
    private float delay;
    private float increment = 0.2f;

    protected override void OnBeginShow(bool instant)
    {
        base.OnBeginShow(instant);
        this.delay = 0;
        this.EmpireInfoPanel.Bind(Gui.PlayerGuiEmpire);
        this.EmpireInfoToggle.AgeTransform.ResetAllModifiers(true);
        RefreshPortrait();
        RefreshNow();
        AgeModifierTypewriter component = this.NotificationDescription.GetComponent<AgeModifierTypewriter>();
        // Typing restarts on the first show, or on a later show if the previous animation had not
        // completed.
        if (FirstShow || !component.Completed)
        {
            component.StartAnimation();
        }
    }

    protected override void OnEndHide()
    {
        base.OnEndHide();
        this.PortraitDisplay.Unbind();
        this.EmpireInfoPanel.Unbind();
        this.EmpireInfoToggle.State = false;
    }

    protected override void Refresh()
    {
        base.Refresh();

        this.DescriptionScrollView.VirtualArea.ArrangeChildren();
        AgeTransform descriptionGroupAgeTransform = this.DescriptionScrollView.AgeTransform;
        // Height is capped at 120 scaled by the upscale factor. At factor 1, content of 80 with
        // margins of 10 and 10 gives 100, while content of 200 is capped at 120.
        this.DescriptionGroup.Height = Mathf.Min(120f * AgeUtils.CurrentUpscaleFactor(), this.DescriptionScrollView.VirtualArea.Height + descriptionGroupAgeTransform.PixelMarginTop + descriptionGroupAgeTransform.PixelMarginBottom);
        this.DescriptionGroup.Parent.ArrangeChildren();

        if (this.FirstShow)
        {
            this.ConfigureModifier(this.NotificationDescription);
        }
    }

    /// <summary>
    /// Uses the animated portrait when the faction model loads, otherwise shows the still
    /// notification image.
    /// </summary>
    private void RefreshPortrait()
    {
        GameObject model = Gui.PlayerGuiEmpire.GuiFaction.LoadModel();
        if (model != null)
        {
            bool playIdle = true;

            this.PortraitDisplay.Bind(model, null, playIdle, true, null, Gui.PlayerEmpire, Gui.PlayerEmpire);
            this.NotificationImage.AgeTransform.Visible = false;
        }
        else
        {
            this.NotificationImage.AgeTransform.Visible = true;
        }
    }

    private void OnEmpireInfoCb(GameObject obj = null)
    {
        if (EmpireInfoToggle.State == true)
        {
            EmpireInfoPanel.Show();
            EmpireInfoToggle.AgeTransform.StartAllModifiers(true);
        }
        else
        {
            EmpireInfoPanel.Hide();
            EmpireInfoToggle.AgeTransform.StartAllModifiers(false);
        }
    }

    /// <summary>
    /// Each call starts its label increment later than the previous one, so successive labels start
    /// at 0, 0.2, 0.4 and so on.
    /// </summary>
    private void ConfigureModifier(AgePrimitiveLabel label)
    {
        var modifier = label.GetComponent<AgeModifierTypewriter>();
        modifier.SetupModifier(label.Text, 0, 50.0f);
        modifier.StartDelay = delay;
        delay += increment;
    }
}
