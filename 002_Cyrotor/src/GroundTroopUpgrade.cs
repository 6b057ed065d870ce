/*
 * Displays one manpower upgrade of a troop type, with a header showing either its cost or the
 * technology that unlocks it, and a toggle for selecting it. Bind stores the definition, fills the
 * header and effects, then calls RefreshState. RefreshState maps the definition's computed state
 * to this item's State, updates visibility, fading and tooltip, and may force the toggle on or
 * off. State changes raise UpgradeStateChanged through the CurrentState setter, and toggle changes
 * raise UpgradeSelectionChanged through OnToggledCb. One static InterpreterContext serves every
 * instance when costs are evaluated.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class GroundTroopUpgrade : GroundTroopParametrer
{
    #region Static Readonly
    /// <summary>
    /// Localization keys for the disabled-item tooltip; RefreshTooltip picks one by whether the
    /// troop type is unlocked.
    /// </summary>
    public static readonly StaticString MissingUpgradePrereq = "%TroopUpgradeLockedUpgradePrereqDescription";

    public static readonly StaticString LockedTroopTypePrereq = "%TroopUpgradeLockedTypeLockedDescription";
    #endregion


    #region Events
    public event Action<StaticString, State> UpgradeStateChanged;
    public event Action<StaticString, bool> UpgradeSelectionChanged;
    #endregion

    #region Properties
    public ManpowerUpgradeDefinition UpgradeDefinition { get; private set; }

    public StaticString UpgradeName
    {
        get
        {
            return this.UpgradeDefinition.Name;
        }
    }

    /// <summary>
    /// Assigning the current value raises no event.
    /// </summary>
    public State CurrentState
    {
        get
        {
            return this.currentState;
        }
        private set
        {
            if (this.currentState != value)
            {
                this.currentState = value;
                if (this.UpgradeStateChanged != null)
                {
                    this.UpgradeStateChanged(this.UpgradeName, this.currentState);
                }
            }
        }
    }
    #endregion

    #region Methods
    /// <summary>
    /// The toggle is cleared before the first RefreshState, so a rebound item starts unselected
    /// unless its state forces selection.
    /// </summary>
    public void Bind(GroundBattleTroopType troopType, ManpowerUpgradeDefinition upgrade)
    {
        base.Bind(troopType);
        this.UpgradeDefinition = upgrade;
        this.Toggle.State = false;
        this.InitializeHeader();
        this.FillEffects();
        this.RefreshState(null);
    }

    /// <summary>
    /// When given, tmpUnlockedDescriptors is passed to ComputeState and then updated with this
    /// upgrade's descriptors: added while toggled, removed otherwise.
    /// GroundTroopUpgradeList.RefreshUpgrades calls the items in order with one shared set, so each
    /// item is evaluated with the selections of the items before it.
    /// </summary>
    public void RefreshState(HashSet<StaticString> tmpUnlockedDescriptors = null)
    {
        // Without a player empire or a definition, only the header and fading change; state,
        // toggle and tooltip keep their values.
        if (Gui.PlayerEmpire == null || this.UpgradeDefinition == null)
        {
            this.HeaderGroup.Enable = false;
            this.ContentGroup.Alpha = this.ContentGroup.FadeOnDisableFactor;
        }
        else
        {
            ManpowerUpgradeDefinition.State state = this.UpgradeDefinition.ComputeState(Gui.PlayerEmpire, tmpUnlockedDescriptors);
            this.UnlockedGroup.Visible = (ManpowerUpgradeDefinition.State.Unlocked == state);
            this.RequirementGroup.Visible = !this.UnlockedGroup.Visible;
            DepartmentOfDefense departmentOfDefense = Gui.PlayerEmpire.GetAgency<DepartmentOfDefense>();
            // A Locked upgrade still gets an enabled header if its troop type is unlocked and
            // InitializeHeader showed a technology prerequisite; every other state enables it.
            bool enable = state != ManpowerUpgradeDefinition.State.Locked || (departmentOfDefense.HasUnlockedTroopType(base.TroopType, null) && this.TechnologyGroup.Visible);
            this.HeaderGroup.Enable = enable;
            this.ContentGroup.Alpha = ((!enable) ? this.ContentGroup.FadeOnDisableFactor : 1f);
            bool previousToggleState = this.Toggle.State;
            // Locked forces the toggle off and AutoUnlocked forces it on. Available keeps the
            // player's choice, and Unlocked leaves the toggle alone.
            switch (state)
            {
                case ManpowerUpgradeDefinition.State.Locked:
                    this.Toggle.State = false;
                    this.CurrentState = State.Locked;
                    break;
                case ManpowerUpgradeDefinition.State.Available:
                    this.CurrentState = ((!this.Toggle.State) ? State.Available : State.TmpUnlocked);
                    break;
                case ManpowerUpgradeDefinition.State.AutoUnlocked:
                    this.Toggle.State = true;
                    this.CurrentState = State.TmpUnlocked;
                    break;
                case ManpowerUpgradeDefinition.State.Unlocked:
                    this.CurrentState = State.Unlocked;
                    break;
            }
            if (tmpUnlockedDescriptors != null)
            {
                SimulationDescriptor[] descriptors = this.UpgradeDefinition.Descriptors;
                int i = 0;
                int descriptorCount = descriptors.Length;
                while (i < descriptorCount)
                {
                    StaticString name = descriptors[i].Name;
                    if (this.Toggle.State)
                    {
                        tmpUnlockedDescriptors.Add(name);
                    }
                    else
                    {
                        tmpUnlockedDescriptors.Remove(name);
                    }
                    i++;
                }
            }
            this.RefreshTooltip();
            // If the switch changed the toggle, OnToggledCb runs so that listeners and the header
            // background follow the forced value.
            if (previousToggleState != this.Toggle.State)
            {
                this.OnToggledCb(null);
            }
        }
    }

    public void Reset()
    {
        this.Toggle.State = false;
        this.HeaderBackgroundModifier.StartModifiers(true);
        this.RefreshState(null);
    }

    /// <summary>
    /// Costs take precedence. The technology row appears only when there are no costs, and then
    /// only for the first TechnologyPrerequisite. Both groups start hidden and the tooltip data is
    /// released, so a rebind keeps nothing of the previous upgrade.
    /// </summary>
    private void InitializeHeader()
    {
        this.TechnologyGroup.Visible = false;
        this.TechnologyGroup.AgeTooltip.ReleaseData();
        this.CostGroup.Visible = false;
        if (this.UpgradeDefinition.Costs != null && this.UpgradeDefinition.Costs.Length > 0)
        {
            this.CostGroup.Visible = true;
            this.FillCosts(this.UpgradeDefinition.Costs);
        }
        else
        {
            Prerequisite[] prerequisites = this.UpgradeDefinition.Prerequisites;
            if (prerequisites != null)
            {
                for (int i = 0; i < prerequisites.Length; i++)
                {
                    TechnologyPrerequisite technologyPrerequisite = prerequisites[i] as TechnologyPrerequisite;
                    if (technologyPrerequisite != null)
                    {
                        this.TechnologyGroup.Visible = true;
                        this.FillTechnologyPrerequisite(technologyPrerequisite.PrerequisiteContent);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Enabled items get empty content, so the text shows only on disabled ones.
    /// </summary>
    private void RefreshTooltip()
    {
        if (base.AgeTransform.AgeTooltip != null)
        {
            AgeTooltip ageTooltip = base.AgeTransform.AgeTooltip;
            if (base.AgeTransform.Enable)
            {
                ageTooltip.Content = string.Empty;
            }
            else
            {
                DepartmentOfDefense departmentOfDefense = Gui.PlayerEmpire.GetAgency<DepartmentOfDefense>();
                if (!departmentOfDefense.HasUnlockedTroopType(base.TroopType, null))
                {
                    ageTooltip.Content = Gui.Localize((string)GroundTroopUpgrade.LockedTroopTypePrereq);
                }
                else
                {
                    ageTooltip.Content = Gui.Localize((string)GroundTroopUpgrade.MissingUpgradePrereq);
                }
            }
        }
    }

    /// <summary>
    /// Rows are recreated only when the count differs; otherwise the existing rows are refilled in
    /// place.
    /// </summary>
    private void FillCosts(ICost[] costs)
    {
        if (costs.Length != this.CostTable.Children.Count)
        {
            this.CostTable.DestroyAllChildren();
            this.CostTable.ReserveChildren(costs.Length, this.ResourceItemPrefab.transform, "Item");
        }
        this.CostTable.RefreshChildrenArray(costs, new AgeTransform.RefreshTableItem<ICost>(this.RefreshCostItem));
    }

    /// <summary>
    /// StockLocation is registered only while this cost is evaluated, then cleared so the next item
    /// starts from an empty context.
    /// </summary>
    private void RefreshCostItem(AgeTransform item, ICost cost, int index)
    {
        ResourceItem component = item.GetComponent<ResourceItem>();
        if (component != null)
        {
            GroundTroopUpgrade.interpreterContext.Register("StockLocation", Gui.PlayerEmpire.SimulationObject);
            GuiLocatedResource resource = new GuiLocatedResource(cost.ResourceName, Gui.PlayerEmpire.SimulationObject, Gui.PlayerEmpire.GetAgency<DepartmentOfTheTreasury>());
            component.Bind(resource, cost.GetValue(GroundTroopUpgrade.interpreterContext), false, true);
            GroundTroopUpgrade.interpreterContext.Clear();
        }
    }

    /// <summary>
    /// Several technologies may grant one descriptor. The first one whose prerequisites the player
    /// empire meets is shown, checked with ConstructionFlags.Discard. If none qualifies, an error
    /// is logged and the label and tooltip keep their previous content.
    /// </summary>
    private void FillTechnologyPrerequisite(StaticString descriptorName)
    {
        GuiTechnology2 guiTechnology = null;
        List<StaticString> technologyNamesByDescriptor = ScienceConstructibleElement.GetTechnologyNamesByDescriptor(descriptorName);
        for (int i = 0; i < technologyNamesByDescriptor.Count; i++)
        {
            GuiTechnology2 candidateTechnology = Gui.GuiWrapperProviderService.GetGuiTechnology2(technologyNamesByDescriptor[i], false);
            if (candidateTechnology != null && Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(Gui.PlayerEmpire, candidateTechnology.TechnologyDefinition, ConstructionFlags.Discard))
            {
                guiTechnology = candidateTechnology;
                break;
            }
        }
        if (guiTechnology != null)
        {
            Cyrotor.Unity.Gui.GuiElement guiElement = Gui.GetGuiElement(guiTechnology.Name);
            Gui.AssertNotNull(guiElement);
            this.TechnologyName.Text = Gui.Localize(guiElement.Title);
            this.TechnologyGroup.AgeTooltip.Target = guiTechnology;
            this.TechnologyGroup.AgeTooltip.Context = Gui.PlayerEmpire;
        }
        else
        {
            Gui.LogError("No technology found for descriptor {0}", descriptorName);
        }
    }

    private void FillEffects()
    {
        this.Effects.Unbind();
        this.Effects.Bind((string)this.UpgradeName, this.UpgradeDefinition, Gui.PlayerEmpire);
    }

    /// <summary>
    /// RefreshState also calls this when it changes the toggle. The header modifiers receive the
    /// inverted toggle state.
    /// </summary>
    private void OnToggledCb(GameObject obj = null)
    {
        this.HeaderBackgroundModifier.StartModifiers(!this.Toggle.State);
        if (this.UpgradeSelectionChanged != null)
        {
            this.UpgradeSelectionChanged(this.UpgradeName, this.Toggle.State);
        }
        if (this.Toggle.State)
        {
            Gui.PlaySound(2730977701u);
        }
        else
        {
            Gui.PlaySound(3379045860u);
        }
    }
    #endregion

    #region Fields
    private static InterpreterContext interpreterContext = new InterpreterContext();
    public AgeTransform HeaderGroup;
    public AgeTransform ContentGroup;
    public AgeTransform UnlockedGroup;
    public AgeTransform RequirementGroup;
    public AgeModifierSet HeaderBackgroundModifier;
    public AgeTransform TechnologyGroup;
    public AgePrimitiveLabel TechnologyName;
    public GameObject ResourceItemPrefab;
    public AgeTransform CostGroup;
    public AgeTransform CostTable;
    public AgeControlToggle Toggle;
    public PanelFeatureEffects Effects;
    private State currentState;
    #endregion

    #region Nested Types
    /// <summary>
    /// TmpUnlocked covers an Available upgrade whose toggle is on and any AutoUnlocked upgrade.
    /// </summary>
    public enum State
    {
        Locked,
        Available,
        TmpUnlocked,
        Unlocked
    }
    #endregion
}
