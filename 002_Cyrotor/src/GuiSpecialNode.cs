/*
 * Wraps a special map node for the GUI, taking its title, category, image and descriptors from the
 * node and its definition. When a star system influences the node, the title, subcategory and
 * color come from that system's empire. Standing effects come from the definition and
 * encounter-wide effects from the node. Time bubbles at the node's position are wrapped on demand.
 */
using System.Collections;
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Framework;

using UnityEngine;

public class GuiSpecialNode : GuiWrapper, IDescriptorEffectProvider, IDescriptorSpecialEffectProvider, ITimeBubblesProvider
{
    public GuiSpecialNode(SpecialNode specialNode)
        : base(specialNode.SpecialNodeDefinition.Name)
    {
        Gui.AssertNotNull(specialNode);
        this.SpecialNode = specialNode;
    }

    public SpecialNode SpecialNode { get; private set; }
    public ColonizedStarSystem ColonizedStarSystem { get; set; }

    /// <summary>
    /// Falls back to GameEntityGUID.Zero when no node is set.
    /// </summary>
    public virtual GameEntityGUID GUID
    {
        get
        {
            if (this.SpecialNode != null)
                return this.SpecialNode.GUID;
            return GameEntityGUID.Zero;
        }
    }

    public override string TooltipClass
    {
        get
        {
            return "SpecialNode";
        }
    }

    public override string Title
    {
        get
        {
            // An influenced node is titled "<localized node name> - <leader name>", with the
            // leader name resolved for the influencing empire as the player sees it. Otherwise
            // LocalizedName is returned without going through Gui.Localize.
            if (this.SpecialNode.SystemWhichInfluences != null)
                return string.Format("{0} - {1}", Gui.Localize(this.SpecialNode.LocalizedName), Gui.GuiWrapperProviderService.GetGuiEmpire(this.SpecialNode.SystemWhichInfluences.Empire).GetLeaderName(this.SpecialNode.GUID, Gui.PlayerEmpire, false, true, true, "%EmpireYouTitle"));
            return this.SpecialNode.LocalizedName;
        }
    }

    public override string Category
    {
        get
        {
            return "CategorySpecialNode";
        }
    }

    public override string CategoryTitle
    {
        get
        {
            return Gui.GetLocalizedTitle(this.SpecialNode.SpecialNodeDefinition.Name);
        }
    }

    public override string SubCategory
    {
        get
        {
            if (this.SpecialNode.SystemWhichInfluences != null)
                return Gui.GuiWrapperProviderService.GetGuiEmpire(this.SpecialNode.SystemWhichInfluences.Empire).GetLeaderName(Gui.PlayerEmpire, false, true, true, false, "%EmpireYouTitle");
            return string.Empty;
        }
    }

    public override Color Color
    {
        get
        {
            if (this.SpecialNode.SystemWhichInfluences != null)
                return this.SpecialNode.SystemWhichInfluences.Empire.Color;
            // An uninfluenced node is drawn in white.
            return Color.white;
        }
    }

    public StaticString DefaultClass
    {
        get
        {
            return this.SpecialNode.SpecialNodeDefinition.DefaultClass;
        }
    }

    /// <summary>
    /// The full title ignores the label and the wrap flag and is the same string as Title.
    /// </summary>
    public override string GetFullTitle(AgePrimitiveLabel label, bool wordWrap = false)
    {
        return Title;
    }

    public override Texture2D GetImage(StaticString size)
    {
        return Gui.GetTexture(this.SpecialNode.SpecialNodeDefinition.Name, size);
    }

    public IEnumerable<SimulationDescriptor> GetDescriptors()
    {
        return this.SpecialNode.SpecialNodeDefinition.GetDescriptors();
    }

    public IEnumerable<SimulationDescriptor> GetSpecialDescriptors()
    {
        return this.SpecialNode.GetEncounterGlobalEffectDescriptors();
    }

    /// <summary>
    /// The repository service is looked up only when enumeration starts. Every enumeration makes a
    /// new GuiTimeBubble for each bubble at the node's position.
    /// </summary>
    IEnumerable<GuiTimeBubble> ITimeBubblesProvider.GetTimeBubbles()
    {
        ITimeBubbleRepositoryService timeBubbleRepo = Services.GetService<ITimeBubbleRepositoryService>();
        foreach (TimeBubble timeBubble in timeBubbleRepo.GetTimeBubbles(SpecialNode.NodePosition))
        {
            yield return new GuiTimeBubble(timeBubble);
        }
    }
}
