/*
 * Shows a senator who won an election, with a circular support gauge animated in two stages. The
 * first sector grows from zero to the intermediate support. A coroutine then waits for it to
 * finish, shows a second sector that grows on to the final support, and starts the group of
 * miniatures for redirected votes placed around the gauge. The experience gauge is cut back so the
 * gain shows as a separate bar. animationCoroutine holds the pending coroutine so that a new
 * Refresh or Unbind can cancel it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Session;

public class WinnerSenatorCard : SenatorBaseCard
{
    public AgeTooltip NameTooltip;
    public AgePrimitiveImage PoliticsIconImage;
    public AgeTransform PoliticsExperienceGaugeGain;

    public AgeModifierSet SupportCircularGaugeModifierSet;
    public AgeModifierSet SecondarySupportCircularGaugeModifierSet;

    public AgeTransform AdditionalPoliticsGroup;
    public AgePrimitiveLineRadial AdditionalPoliticsLine;
    public Transform AdditionalPoliticsPrefab;
    public AgeTransform AdditionalPoliticsContainer;
    /// <summary>
    /// Pending secondary gauge animation, or null; StopPostponing clears it.
    /// </summary>
    private UnityEngine.Coroutine animationCoroutine;

    /// <summary>
    /// Time for a full 360° turn; each stage takes its share of support multiplied by this value.
    /// </summary>
    public float GaugeAnimationDuration = 1.2f;
    public float RadiusIconAwayFromGauge = 2f;
    public float AngleIconsSeparation = 1f;
    
    public Senator Senator
    {
        get;
        private set;
    }

    public void Bind(Senator senator)
    {
        this.Senator = senator;
        
        this.Bind(Gui.GuiWrapperProviderService.GetGuiPolitics(this.Senator.Politics.Name));
        this.PoliticsIconImage.Image = this.GuiPolitics.GetImage(Gui.ImageSize.Large);
        this.NameTooltip.Copy(this.PoliticsTooltip);

        // The hero experience group is shown only when the base card has a representative hero.
        if (base.RepresentativeGuiHero != null)
        {
            this.HeroExperienceGroup.Visible = true;
        }
        else
        {
            this.HeroExperienceGroup.Visible = false;
        }

        // Both stay hidden until a Refresh with election data shows them.
        this.AdditionalPoliticsGroup.Visible = false;
        this.SecondarySupportCircularGaugeModifierSet.AgeTransform.Visible = false;
    }

    public override void Unbind()
    {
        // Cancels any pending secondary animation so it cannot reveal the gauge on a card that has
        // been unbound.
        this.StopPostponing();
        this.AdditionalPoliticsGroup.Visible = false;
        this.SecondarySupportCircularGaugeModifierSet.AgeTransform.Visible = false;

        base.Unbind();
    }
    
    public override void Refresh()
    {
        base.Refresh();
        float support = this.Senator.GetPropertyValue(SimulationProperties.Senator.Support);
        // Support is a fraction of a full turn: a support of 0.25 animates the sector from 0° to
        // 90°.
        this.SupportCircularGaugeModifierSet.Animate("AgePrimitiveSector", "MaxAngle", 0f, 360f * support);
    }
    public void Refresh(ElectionFinalPanel.CandidateDataOffline data, List<ElectionResult.VoteRedirection> redirectedVotes=null)
    {
        base.Refresh();
        // Any previous pending animation is stopped before a new one is scheduled.
        this.StopPostponing();
        float intermediateAngle = data.IntermediateSupport * 360f;
        float maxAngle = data.FinalSupport * 360f;
        float primaryDuration = data.IntermediateSupport * GaugeAnimationDuration;
        // Example: with IntermediateSupport 0.4, FinalSupport 0.6 and a duration of 1.2, the
        // angles are 144° and 216°. The first stage lasts 0.48 s and the second 0.24 s, so both
        // sectors grow at the same rate.
        float secondaryDuration = (data.FinalSupport - data.IntermediateSupport) * GaugeAnimationDuration;

        AgeModifierItem modifierItem = this.SupportCircularGaugeModifierSet.GetModifierItem("AgePrimitiveSector", "MaxAngle");
        modifierItem.Duration = primaryDuration;
        modifierItem.Animate(0f, intermediateAngle, false);

        // Prepare the animation of the second gauge
        AgePrimitiveSector item = this.SecondarySupportCircularGaugeModifierSet.GetComponent<AgePrimitiveSector>();
        // Starts one degree past the first sector's end, leaving a one-degree gap; an end of 144°
        // gives a start of 145°.
        item.MinAngle = intermediateAngle + 1f;
        // The wait equals primaryDuration, so the secondary sector starts once the primary one has
        // finished.
        this.animationCoroutine = StartCoroutine(this.PostponeSecondarySupportAnimation(intermediateAngle + 1f, maxAngle, secondaryDuration, primaryDuration));

        GuiGovernment gov = Gui.GuiWrapperProviderService.GetGuiGovernment(Gui.PlayerEmpire.GetSenat().Government.Definition.Name);
        
        // Miniatures appear only when the redirection list is non-empty and the player's
        // government can redirect votes.
        if (redirectedVotes != null && redirectedVotes.Count > 0 && gov.CanRedirectVotes(Gui.PlayerEmpire))
        {
            // The line marks where the first sector ends, and RefreshPoliticsMiniature lays the
            // miniatures out from this angle.
            this.AdditionalPoliticsLine.Angle = intermediateAngle;
            AdditionalPoliticsContainer.ReserveChildren(redirectedVotes.Count, this.AdditionalPoliticsPrefab, "Item");
            this.AdditionalPoliticsContainer.RefreshChildrenIList<ElectionResult.VoteRedirection>(redirectedVotes, new AgeTransform.RefreshTableItem<ElectionResult.VoteRedirection>(this.RefreshPoliticsMiniature));

            // The modifiers are reset here so the coroutine can start them once the first stage
            // ends.
            this.AdditionalPoliticsGroup.ResetAllModifiers(true, false, true);
            this.AdditionalPoliticsGroup.Visible = true;
        }

        this.PoliticsExperienceGaugeGain.Visible = false;
        if (data.ExperienceGain > 0)
        {
            float experienceGain = data.ExperienceGain;
            // Gains of 0.1 or less leave the gain bar hidden.
            if (experienceGain > 0.1f)
            {
                float currentExperience = 0f;
                float maximumExperience = 0f;
                string experienceTitle = string.Empty;
                this.GuiPolitics.FindExperienceInformation(out currentExperience, out maximumExperience, out experienceTitle);
                // The gain bar is shown only when the maximum is positive, since it divides the
                // gain.
                if (maximumExperience > 0f)
                {
                    // The gain as a percentage of maximumExperience, e.g. 20 of 200 gives 10. The gauge's right
                    // edge moves in by that much, and the gain bar fills the slice between the new
                    // and the old edge.
                    float gainPercent = 100f * (experienceGain / maximumExperience);
                    this.PoliticsExperienceGaugeGain.Visible = true;
                    this.PoliticsExperienceGaugeGain.PercentRight = this.PoliticsExperienceGauge.PercentRight;
                    PoliticsExperienceGauge.PercentRight -= gainPercent;
                    this.PoliticsExperienceGaugeGain.PercentLeft = this.PoliticsExperienceGauge.PercentRight;
                }
            }
        }
    }

    /// <summary>
    /// Places one miniature per redirection in a row just outside the gauge, starting from the
    /// line's angle.
    /// </summary>
    private void RefreshPoliticsMiniature(AgeTransform child, ElectionResult.VoteRedirection redirection, int index)
    {
        PoliticsMiniature widget = child.GetComponent<PoliticsMiniature>();
        Gui.AssertNotNull(widget);
        widget.Refresh(redirection.From.Name, redirection.To.Name);

        AgePrimitiveSector mainBar = SupportCircularGaugeModifierSet.GetComponent<AgePrimitiveSector>();
        // Half the bar's width scaled by MaxRadius gives the gauge's outer radius.
        var mainBarRadius = mainBar.AgeTransform.Width * 0.5f * mainBar.MaxRadius; ;

        // compute the distance which separates the political box from the middle of the camembert
        float radius = widget.EnglobingRadius;
        float distance = mainBarRadius + this.RadiusIconAwayFromGauge + radius;
        // alpha is half the angle the miniature covers as seen from the gauge centre. With a bar
        // radius of 40, a gap of 2 and a miniature radius of 10, distance is 52 and alpha is about
        // 0.19 rad.
        float alpha = Mathf.Atan2(radius, distance);

        // compute the angle from the middle of the camembert to the beginning of the new bar and the angle between the two endings of the bars
        float startAngle = (this.AdditionalPoliticsLine.Angle - 90.0f) * Mathf.Deg2Rad + alpha;
        // Each miniature takes 2·alpha plus one separation. Index 0 sits at start plus one
        // separation, and index 1 at start plus two separations plus 2·alpha.
        float angleBorder = startAngle + ((index + 1) * (this.AngleIconsSeparation  * Mathf.Deg2Rad)) + (index * (2 * alpha));

        // finally compute the offset the box
        float offset_x = distance * Mathf.Cos(-angleBorder);
        // The angle is negated before cos and sin, which reverses the direction of travel around
        // the gauge.
        float offset_y = distance * Mathf.Sin(-angleBorder);

        // apply the angle to the miniature + offset
        widget.RotatingFrame.TiltAngle = angleBorder * Mathf.Rad2Deg - 90;
        // The container centre plus the polar offset gives the miniature's centre, and subtracting
        // radius from both coordinates places the child by its corner.
        child.X = AdditionalPoliticsContainer.Width * 0.5f + offset_x - radius;
        child.Y = AdditionalPoliticsContainer.Height * 0.5f - offset_y - radius ;
    }

    /// <summary>
    /// time is the wait before the second stage and equals the first stage's duration; start and
    /// end are angles in degrees.
    /// </summary>
    private IEnumerator PostponeSecondarySupportAnimation(float start, float end, float duration, float time)
    {
        yield return new WaitForSeconds(time);

        this.SecondarySupportCircularGaugeModifierSet.AgeTransform.Visible = true;
        this.AdditionalPoliticsGroup.StartAllModifiers(true, false);
        AgeModifierItem alphaItme = this.AdditionalPoliticsGroup.AgeFirstModifierSet.ModifierItems[0];
        AgeModifierItem maxAngleModifier = this.SecondarySupportCircularGaugeModifierSet.GetModifierItem("AgePrimitiveSector", "MaxAngle");
        maxAngleModifier.Duration = duration;
        // The second sector starts growing once the first modifier of the miniatures group has run
        // its duration.
        maxAngleModifier.StartDelay = alphaItme.Duration;
        maxAngleModifier.Animate(start, end, false);
        yield return null;
    }

    private void StopPostponing()
    {
        if (this.animationCoroutine != null)
        {
            // Cancels potential postponed CircularGauge animation
            StopCoroutine(this.animationCoroutine);
            this.animationCoroutine = null;
        }
    }

}
