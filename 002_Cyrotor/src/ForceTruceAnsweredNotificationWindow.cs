/*
 * Reports the answer to a forced truce. It fills the winner and loser sections, the war-score
 * label and the gauge inherited from ForceTruceBaseNotificationWindow.
 */
using Cyrotor;

public class ForceTruceAnsweredNotificationWindow : ForceTruceBaseNotificationWindow
{
    private NotificationForceTruceAnswered NotificationForceTruceAnswered
    {
        get;
        set;
    }

    #region Methods

    protected override void OnBeginShow(bool instant)
    {
        this.NotificationForceTruceAnswered = this.GuiNotification as NotificationForceTruceAnswered;
        Gui.Assert(this.NotificationForceTruceAnswered != null);

        // Tributes with neither a providing nor a receiving empire set are loaded against Gui.Game
        // before the base show runs.
        for (int i = 0; i < this.NotificationForceTruceAnswered.DiplomaticTributes.Length; i++)
        {
            DiplomaticTribute tribute = this.NotificationForceTruceAnswered.DiplomaticTributes[i];
            if (tribute.EmpireWhichProvides == null && tribute.EmpireWhichReceives == null)
            {
                tribute.LoadGame(Gui.Game);
            }
        }

        base.OnBeginShow(instant);
    }

    protected override void Refresh()
    {
        this.NotificationForceTruceAnswered = this.GuiNotification as NotificationForceTruceAnswered;
        Gui.AssertNotNull(this.NotificationForceTruceAnswered);

        SetParticipantLabel(this.WinnerTitle, this.WinnerLabel, this.WinnerGradientBackground, this.NotificationForceTruceAnswered.EmpiresWhichReceives);
        SetParticipantLabel(this.LooserTitle,  this.LooserLabel, this.LooserGradientBackground, this.NotificationForceTruceAnswered.EmpiresWhichProvides);

        // The sign follows the outcome: a compensation of 30 shows as 30 for the winner and as -30
        // otherwise.
        this.WarScoreLabel.Text = string.Format("{0}[warPoint]", this.NotificationForceTruceAnswered.TotalWarExhaustCompensation * (this.NotificationForceTruceAnswered.IsWinner ? 1f : -1f));

        // Gauge out of 100, coloured with the first receiving and the first providing empire. The
        // value passed is 100 minus the compensation, clamped to 0 to 100, so 30 gives 70 and 130
        // gives 0. Both empire lists need at least one entry.
        this.WarScoreGauge.Refresh(100f, 
                                    this.NotificationForceTruceAnswered.EmpiresWhichReceives[0].Color, 
                                    UnityEngine.Mathf.Clamp(100f - this.NotificationForceTruceAnswered.TotalWarExhaustCompensation, 0f, 100f), 
                                    this.NotificationForceTruceAnswered.EmpiresWhichProvides[0].Color,
                                    0.5f,
                                    false
                                   );

        // The base refresh runs after the participant labels and the gauge are set.
        base.Refresh();
    }

    #endregion
}
