/*
 * Presents an empire improvement definition in the interface, reading its category and
 * sub-category from the definition held by the base unlock wrapper. It exposes the definition's
 * simulation descriptors for effect display, with "ClassEmpire" as the default class.
 * Resource-exploitation improvements take their colour from their category instead of the base
 * rule, and the image prefers a skinned texture for the element before falling back to the base
 * image.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Xml;
using Cyrotor.Xml;
using UnityEngine;

public class GuiEmpireImprovement : GuiUnlock, IDescriptorEffectProvider
{
    public static StaticString SubCategoryResourceExploitation = "SubCategoryResourceExploitation";

    public static StaticString StrategicResourceTag = "CategoryStrategic";

    public GuiEmpireImprovement(EmpireImprovementDefinition empireImprovement) : base(empireImprovement)
    {
    }

    public EmpireImprovementDefinition EmpireImprovement
    {
        get
        {
            // Casts the stored unlock back to the definition type that the constructor passed to
            // the base.
            return (EmpireImprovementDefinition)this.Unlock;
        }
    }

    public override string Category
    {
        get
        {
            return this.EmpireImprovement.Category;
        }
    }

    public override Color CategoryColor
    {
        get
        {
            // The sub-category string is converted to StaticString so it can be compared with the
            // exploitation key.
            if ((StaticString)this.SubCategory == GuiEmpireImprovement.SubCategoryResourceExploitation)
            {
                return Gui.GetColor(this.Category, false);
            }

            return base.CategoryColor;
        }
    }

    public override string SubCategory
    {
        get
        {
            return this.EmpireImprovement.SubCategory;
        }
    }

    public override string TooltipClass
    {
        get
        {
            return "EmpireImprovement";
        }
    }

    StaticString IDescriptorEffectProvider.DefaultClass
    {
        get
        {
            return "ClassEmpire";
        }
    }

    public override Texture2D GetImage(StaticString size)
    {
        Texture2D texture = null;
        // A skinned texture for the element wins. The base image is used only when none is found.
        if (!Gui.TryGetSkinnedTexture(this.guiElement, size, out texture))
        {
            texture = base.GetImage(size);
        }

        return texture;
    }

    IEnumerable<SimulationDescriptor> IDescriptorEffectProvider.GetDescriptors()
    {
        return this.EmpireImprovement.GetDescriptors();
    }
}
