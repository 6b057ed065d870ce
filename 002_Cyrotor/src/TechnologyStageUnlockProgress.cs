/*
 * A single progress marker placed around a technology stage, showing whether one of the stage's
 * unlock steps has been reached. Bind hooks the marker to the zoom controller, sets its fixed size
 * and registers an optional highlight target. Unbind undoes this. Refresh then sets which icon
 * shows, the background tint and a tooltip built from the current and maximum unlock counts.
 */
using UnityEngine;

public class TechnologyStageUnlockProgress : GuiBehaviour
{
    #region Constants
    public const float StageUnlockNormalizedSize = 6f;
    #endregion

    #region Fields
    public GuiValueObserverMultiplier ZoomMultiplier;
    public AgePrimitiveSector BackgroundDisk;
    public AgePrimitiveImage UnlockedIcon;
    public AgePrimitiveImage LockedIcon;
    public AgeTooltip Tooltip;
    public GuiHighlightBaseTarget HighlightTarget;
    #endregion

    #region Methods
    /// <summary>
    /// Width and height both use the shared size constant. The icon tints are read from colors
    /// keyed by the state-icon prefix plus a state name: the locked icon uses Available and the
    /// unlocked icon uses Researched. HighlightTarget is optional.
    /// </summary>
    public void Bind(GuiValueController zoomController, AgeTransform highlightFrame)
    {
        this.ZoomMultiplier.Bind(zoomController);
        this.ZoomMultiplier.NormalizedWidth = TechnologyStageUnlockProgress.StageUnlockNormalizedSize;
        this.ZoomMultiplier.NormalizedHeight = TechnologyStageUnlockProgress.StageUnlockNormalizedSize;
        string tintKey = TechnologyItem2.TechnologyStateIconPrefix + ScienceConstructibleElement.State.Available;
        this.LockedIcon.TintColor = Gui.GetColor(tintKey);
        tintKey = TechnologyItem2.TechnologyStateIconPrefix + ScienceConstructibleElement.State.Researched;
        this.UnlockedIcon.TintColor = Gui.GetColor(tintKey);

        if (this.HighlightTarget != null)
        {
            this.HighlightTarget.FrameOverride = highlightFrame;
            this.HighlightTarget.Register();
        }
    }

    /// <summary>
    /// Reverses Bind: it unregisters the highlight before clearing its frame override, then
    /// detaches the zoom multiplier.
    /// </summary>
    public void Unbind()
    {
        if (this.HighlightTarget != null)
        {
            this.HighlightTarget.Unregister();
            this.HighlightTarget.FrameOverride = null;    
        }

        this.ZoomMultiplier.Unbind();
    }

    /// <summary>
    /// Exactly one of the two icons is visible at a time. The background tint uses the same
    /// Researched/Available pair through the background prefix.
    /// </summary>
    public void Refresh(bool unlocked, int currentUnlocks, int maxUnlocks, bool unlockedSpecial)
    {
        this.UnlockedIcon.Visible = unlocked;
        this.LockedIcon.Visible = !unlocked;

        string tintKey = TechnologyItem2.TechnologyStateBackgroundPrefix + (unlocked ? ScienceConstructibleElement.State.Researched : ScienceConstructibleElement.State.Available);
        this.BackgroundDisk.TintColor = Gui.GetColor(tintKey);

        // For example, 0 of 3 gives the no-progress text, 1 of 3 gives the single text with only 3
        // passed in, and 2 of 3 gives the plural text with 2 and 3.
        if (currentUnlocks == 0)
        {
            this.Tooltip.Content = Gui.Localize("%TechnologyStageNoUnlockProgressDescription");
        }
        else if (currentUnlocks == 1)
        {
            this.Tooltip.Content = Gui.Localize("%TechnologyStageUnlockProgressSingleDescription", maxUnlocks);
        }
        else
        {
            this.Tooltip.Content = Gui.Localize("%TechnologyStageUnlockProgressPluralDescription", currentUnlocks, maxUnlocks);
        }

        // Appends the special line after a line break, naming the title of the advanced research
        // law.
        if (unlockedSpecial)
        {
            var guiLaw = Gui.GuiWrapperProviderService.GetGuiLaw(DepartmentOfScience.AdvancedResearchLaw);
            this.Tooltip.Content += "\n\r" + string.Format(Gui.Localize("%TechnologyStageUnlockedSpecialDescription"), guiLaw.Title);
        }
    }
    #endregion
}
