/*
 * Describes a technology as a droppable reward: it can be granted to an empire, checked for
 * eligibility and shown in the GUI. The technology element is looked up by Name in the
 * ScienceConstructibleElement database on first use and then cached. Eligibility asks the empire's
 * DepartmentOfScience for the technology's state. Granting unlocks it there and then refreshes
 * node visibility. The tooltip and sub-category colour come from a GuiTechnology2 wrapper that is
 * also resolved once and then reused.
 */
#region Using Directives

using System;

using Cyrotor;
using Cyrotor.Unity.Framework;

using UnityEngine;

#endregion

public class DroppableReferenceTechnology : DroppableReference<TechnologyDefinition>, IDroppableWithConstraint, IDroppableWithRewardAllocation
{
    #region Member fields

    /// <summary>
    /// Cache behind ConstructibleElement; stays null until the first successful lookup, or until it
    /// is assigned directly.
    /// </summary>
    protected ScienceConstructibleElement constructibleElement;
    /// <summary>
    /// Cache behind GuiTechnology; filled on first access from the element's name.
    /// </summary>
    private GuiTechnology2 guiTech;

    #endregion

    #region Constructors

    public DroppableReferenceTechnology()
    {
        // Defaults to constrained so that XML without the attribute matches the DefaultValue(true)
        // declared on the property.
        this.Constrained = true;
    }

    #endregion

    #region Properties

    [System.Xml.Serialization.XmlAttribute("Constrained")]
    [System.ComponentModel.DefaultValue(true)]
    public bool Constrained { get; set; }

    [System.Xml.Serialization.XmlIgnore]
    public override string Category
    {
        get
        {
            return TechnologyDefinition.ReadOnlyCategory;
        }
    }

    public override Texture2D CategoryIcon
    {
        get
        {
            return Gui.GetTexture(this.Category, Gui.ImageSize.Small, null);
        }
    }

    public override Color SubCategoryColor
    {
        get
        {
            if (this.GuiTechnology != null)
            {
                return Gui.GetColor(this.GuiTechnology.SubCategory, false);
            }
            return Color.white;
        }
    }

    [System.Xml.Serialization.XmlIgnore]
    public ScienceConstructibleElement ConstructibleElement
    {
        get
        {
            // Looks up only while nothing is cached and a Name exists, so a failed lookup is
            // retried and logged again on the next access.
            if (this.constructibleElement == null && !string.IsNullOrEmpty(this.Name))
            {
                IDatabase<ScienceConstructibleElement> database = Databases.GetDatabase<ScienceConstructibleElement>(false);
                if (!database.TryGetValue(this.Name, out this.constructibleElement))
                {
                    Diagnostics.LogError("Could not find constructible {0} for droppable {1}", new object[] { this.Name, this.ToString() });
                }
            }
            return this.constructibleElement;
        }
        set
        {
            this.constructibleElement = value;
        }
    }

    [System.Xml.Serialization.XmlIgnore]
    public override string LocalizedReferenceName
    {
        get
        {
            // The cast yields null when the cached element is some other
            // ScienceConstructibleElement type.
            TechnologyDefinition technologyDefinition = this.ConstructibleElement as TechnologyDefinition;
            return AgeLocalizer.Instance.LocalizeString(Gui.GetTitle(technologyDefinition.Name), null);
        }
    }

    private GuiTechnology2 GuiTechnology
    {
        get
        {
            if (this.guiTech == null)
            {
                // Dereferences ConstructibleElement, so this needs a resolvable Name.
                this.guiTech = Gui.GuiWrapperProviderService.GetGuiTechnology2(this.ConstructibleElement.Name, true);
            }
            return this.guiTech;
        }
    }

    #endregion

    #region IDroppableWithRewardAllocation Members

    void IDroppableWithRewardAllocation.AllocateRewardTo(Empire empire, params object[] parameters)
    {
        if (empire == null)
        {
            throw new ArgumentNullException("empire");
        }
        var departmentOfScience = empire.GetAgency<DepartmentOfScience>();
        Game.AssertNotNull(departmentOfScience);

        // Unlocks the technology directly through the science department, with no research step;
        // the boolean flags are passed as shown.
        departmentOfScience.UnlockTechnology(this.ConstructibleElement, false, false, false, true, true, false);

        var visibilityManagementService = Services.GetService<INodesVisibilityManagementService>();
        Game.AssertNotNull(visibilityManagementService);

        // Runs after the unlock so the nodes' visibility is recomputed against the newly unlocked
        // technology.
        visibilityManagementService.RefreshGameNodesVisibility();
    }

    #endregion

    #region IDroppableWithConstraint Members

    bool IDroppableWithConstraint.CanBePicked(Empire empire, params object[] parameters)
    {
        if (empire == null)
        {
            return false;
        }

        // A Name that cannot be resolved makes the drop unpickable instead of throwing.
        if (this.ConstructibleElement == null)
        {
            return false;
        }

        var departmentOfScience = empire.GetAgency<DepartmentOfScience>();
        if (departmentOfScience == null)
        {
            return false;
        }

        // Rejects technologies that are unavailable, disabled, being researched or already
        // researched; any other state falls through to true.
        switch (departmentOfScience.GetTechnologyState(this.ConstructibleElement))
        {
            case ScienceConstructibleElement.State.NotAvailable:
            case ScienceConstructibleElement.State.Disabled:
            case ScienceConstructibleElement.State.InProgress:
            case ScienceConstructibleElement.State.Researched:
                return false;
        }

        return true;
    }

    #endregion

    #region Overrides

    public override void ComputeToolTipContent(AgeTooltip tooltip, Empire empire)
    {
        if (this.GuiTechnology != null)
        {
            tooltip.Class = this.GuiTechnology.TooltipClass;
            tooltip.Content = this.GuiTechnology.Title;
            tooltip.Target = this.GuiTechnology;
            tooltip.Context = empire;
        }
        else
        {
            // Clears every tooltip field so that nothing from an earlier target is left behind
            // when no GUI wrapper exists.
            tooltip.Class = string.Empty;
            tooltip.Content = string.Empty;
            tooltip.Target = null;
            tooltip.Context = null;
        }
    }

    public override string ToString()
    {
        return string.Format("Droppable Technology (Name: {0})", this.Name);
    }

    #endregion
}
