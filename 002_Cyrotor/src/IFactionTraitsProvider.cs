/*
 * Exposes a trait family focus name, an affinity with its mapping, and a List of selected
 * FactionTrait items.
 */
using System.Collections.Generic;
using Cyrotor;

public interface IFactionTraitsProvider
{
    StaticString TraitFamilyFocus { get; }

    FactionAffinity Affinity { get; }

    FactionAffinityMapping AffinityMapping { get; }

    List<FactionTrait> SelectedTraitsList { get; }
}
