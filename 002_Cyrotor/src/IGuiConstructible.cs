/*
 * GUI constructible contract that merges eight provider interfaces covering category, effects,
 * costs, prerequisites and upkeep. It adds the IConstructible, a name, titles and a tooltip class,
 * a settable Construction, images by size, and an industry cost.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

public interface IGuiConstructible : IGuiCategoryProvider, IDescriptorEffectProviderExtended, ICostProvider,
                                     IFinalCostsProvider, IPrerequisiteProvider, IMetaPrerequisiteProvider,
                                     IDescriptorEffectInQueueProvider, IUpkeepProvider
{
    IConstructible Constructible { get; }

    StaticString Name { get; }

    string Title { get; }

    string TooltipClass { get; }

    Construction Construction { get; set; }

    /// <summary>
    /// wordWrap defaults to false.
    /// </summary>
    string GetFullTitle(AgePrimitiveLabel label, bool wordWrap = false);

    Texture2D GetImage(StaticString imageSize);

    /// <summary>
    /// Takes the same ICostResolutionContext type that GetFinalCostsString takes in
    /// IFinalCostsProvider.
    /// </summary>
    float GetIndustryCost(ICostResolutionContext context);
}
