/*
 * Shows one selectable encounter play as a toggle item. Bind stores the client window, encounter
 * group, play and index, and takes the empire from the group leader. It fills the title and a
 * tooltip with how often that empire has picked this play, then calls Refresh. Refresh sets the
 * toggle and rebinds the trajectory preview. It then lists the modifiers estimated from pairing
 * this play with the other side's play, or shows the no-effects label when none result. Refresh
 * reads fields that only Bind sets, so Bind must run first.
 */
using System.Collections.Generic;

using Cyrotor.Extensions;

using UnityEngine;

public class PlaySelectionItem : GuiBehaviour
{
    public AgeControlToggle Toggle;

    public AgeTooltip Tooltip;

    public AgePrimitiveLabel PlayTitleLabel;

    public EncounterPlayTrajectoryContainer PlayTrajectoryContainer;

    public GuiEffectMapper FamilyEffectsMapper;

    public AgePrimitiveLabel NoEffectsLabel;

    public EncounterPlayDefinition PlayDefinition { get; private set; }

    public EncounterGroup EncounterGroup { get; set; }

    public int Index { get; private set; }

    public Empire Empire { get; set; }

    private GuiWindow Client { get; set; }

    public void Bind(GuiWindow client, EncounterGroup encounterGroup, EncounterPlayDefinition playDefinition, int index, bool selected, EncounterPlayDefinition otherPlayDefinition)
    {
        this.Client = client;
        this.EncounterGroup = encounterGroup;
        this.PlayDefinition = playDefinition;
        this.Index = index;
        this.Empire = this.EncounterGroup.Leader.Empire;
        this.Toggle.OnSwitchObject = this.Client.gameObject;
        this.PlayTitleLabel.Text = Gui.GetLocalizedTitle(playDefinition.Name);
        DepartmentOfDefense departmentOfDefense = this.EncounterGroup.Leader.Empire.GetAgency<DepartmentOfDefense>();
        float playSelectionsCount = departmentOfDefense.GetPlaySelectionsCount(this.PlayDefinition.Name);
        float playSelectionsCountOverall = departmentOfDefense.PlaySelectionsCountOverall;
        // Share of this play among all of the empire's selections. For example, 3 picks out of 12
        // gives 0.25. When no selections are recorded yet the rate is 0, which avoids dividing by
        // zero.
        float selectionRate = (playSelectionsCountOverall > 0f) ? (playSelectionsCount / playSelectionsCountOverall) : 0f;
        // The tooltip key differs depending on whether the bound empire is the local player's or
        // an enemy.
        this.Tooltip.Content = Gui.Localize((this.Empire == Gui.PlayerEmpire) ? "%AdvancedPlayPlayerSelectionRateTitle" : "%AdvancedPlayEnemySelectionRateTitle", selectionRate.ToString(0, true, false));
        this.Refresh(selected, otherPlayDefinition);
    }

    public void Refresh(bool selected, EncounterPlayDefinition otherPlayDefinition)
    {
        this.Toggle.State = selected;
        this.PlayTrajectoryContainer.Bind(this.Client, null, this.EncounterGroup, null, this.Empire != Gui.PlayerEmpire, true, this.PlayDefinition, null);
        this.PlayTrajectoryContainer.Bind(this.Client, null, this.EncounterGroup, null, this.Empire != Gui.PlayerEmpire, true, this.PlayDefinition, null);
        this.PlayTrajectoryContainer.OnShow();
        List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription> list = new List<Cyrotor.Unity.Gui.SimulationEffect.EffectDescription>();
        SimulationEffectParser simulationEffectParser = new SimulationEffectParser();
        // Fills list with effect descriptions parsed from the modifiers estimated for this play
        // against otherPlayDefinition.
        simulationEffectParser.ParseSimulationDescriptors(this.EncounterGroup.Setup.GetEstimatedModifiersFromEnemyPlay(this.PlayDefinition, otherPlayDefinition), ref list, "ClassEmpire", null, null, true, false, 0, 1f);
        this.FamilyEffectsMapper.LoadEffects(list, true, false, true);
        if (list.Count > 0)
        {
            this.FamilyEffectsMapper.EffectLinesTable.Visible = true;
            this.NoEffectsLabel.Visible = false;
            // If the effect table plus its top and bottom margins is taller than the mapper's
            // area, it is pinned at the top margin; otherwise it is centred. For example, a table
            // of 120 with margins 10 and 10 in an area of 100 is pinned at Y = 10.
            if (this.FamilyEffectsMapper.EffectLinesTable.Height + this.FamilyEffectsMapper.EffectLinesTable.PixelMarginTop + this.FamilyEffectsMapper.EffectLinesTable.PixelMarginBottom > this.FamilyEffectsMapper.AgeTransform.Height)
            {
                this.FamilyEffectsMapper.EffectLinesTable.Y = this.FamilyEffectsMapper.EffectLinesTable.PixelMarginTop;
                return;
            }
            this.FamilyEffectsMapper.EffectLinesTable.CenterOnParentVertically();
            return;
        }
        else
        {
            // With no effects, the table is hidden and the no-effects label takes its place.
            this.FamilyEffectsMapper.EffectLinesTable.Visible = false;
            this.NoEffectsLabel.Visible = true;
        }
    }
}
