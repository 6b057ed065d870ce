/*
 * Holds a mutable copy of a definition's weighted improvement entries and draws them one at a time
 * without replacement. Pick chooses an entry at random with probability proportional to its weight
 * and removes it. It then resolves the entry's name through the constructible repository, drawing
 * again if the name does not resolve to an industry constructible. Both the remaining entries and
 * the definition reference are serialized, so a partly used list survives save and load.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ImprovementList : ISerializable
{
    /// <summary>
    /// The entries still available. The list shrinks by one on every pick, including picks whose
    /// name fails to resolve.
    /// </summary>
    List<ImprovementListDefinition.ImprovementListItem> improvements;

    /// <summary>
    /// Leaves both fields unset until SerializeElements fills them.
    /// </summary>
    public ImprovementList()
    {
    }

    public ImprovementList(ImprovementListDefinition definition)
    {
        Game.AssertNotNull(definition);
        this.ImprovementListDefinition = definition;
        // Copies the items so that removals never touch the definition's array.
        improvements = new List<ImprovementListDefinition.ImprovementListItem>(definition.Items);
    }

    public void SerializeAttributes(IAttributesSerializer serializer, global::Cyrotor.Serialization.IVersionProvider versionProvider)
    {
    }

    public void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, global::Cyrotor.Serialization.IVersionProvider versionProvider)
    {
        improvements = serializer.SerializeElement<ImprovementListDefinition.ImprovementListItem>("Improvements", improvements);
        this.ImprovementListDefinition = serializer.SerializeElement
        (
            "ImprovementListDefinitionReference",
            new Cyrotor.Serialization.DatabaseElementSerializer<ImprovementListDefinition>(this.ImprovementListDefinition, Databases.GetDatabase<ImprovementListDefinition>())
        );
    }

    public ImprovementListDefinition ImprovementListDefinition { get; private set; }

    /// <summary>
    /// Returns null when the list is empty or every remaining weight is zero.
    /// </summary>
    public IndustryConstructibleElement Pick()
    {
        if (improvements.Count == 0)
        {
            return null;
        }
        int totalWeight = 0;
        for (int i = 0; i < improvements.Count; i++)
        {
            totalWeight += improvements[i].Weight;
        }
        if (totalWeight == 0)
        {
            return null;
        }
        // Weighted draw: with weights 3, 0 and 5 the total is 8, and Range returns 0 to 7. Values
        // 0 to 2 pick the first entry, and 3 to 7 skip the zero-weight entry and pick the third.
        int value = UnityEngine.Random.Range(0, totalWeight);
        int index = 0;
        for (; index < improvements.Count; index++)
        {
            if (value < improvements[index].Weight)
            {
                break;
            }
            value -= improvements[index].Weight;
        }
        Game.Assert(index < improvements.Count);
        StaticString improvementName = improvements[index].Name;
        // remove the improvement from the list
        improvements.RemoveAt(index);
        IConstructible constructible = null;
        var constructibleRepositoryService = Services.GetService<IConstructibleRepositoryService>();
        Game.AssertNotNull(constructibleRepositoryService);
        IndustryConstructibleElement improvement = null;
        if (!constructibleRepositoryService.TryGetValue(improvementName, out constructible))
        {
            Data.LogWarning("[ImprovementListDefinition] In list {0} an item has an invalid improvement name {1}", this.ImprovementListDefinition.Name, improvementName);
            // Each retry has already removed one entry, so the recursion ends once the list is
            // empty or only zero weights remain.
            return this.Pick();
        }
        improvement = constructible as IndustryConstructibleElement;
        if (improvement == null)
        {
            Data.LogWarning("[ImprovementListDefinition] In list {0} the name {1} is not an industry constructible", this.ImprovementListDefinition.Name, improvementName);
            return this.Pick();
        }
        return improvement;
    }

    public bool IsEmpty()
    {
        return improvements.Count == 0;
    }
}
