/*
 * Picks the entities a battle effect applies to. The owner, the initiator and the initiator's
 * target are each tested in turn against EntityFilter under their role. The last one that passes
 * is the one kept. Optionally the choice is redirected to a filtered parent, then expanded into
 * its filtered sub-entities. Two variants share the same steps: one yields results lazily, the
 * other appends them to a caller's list. The nested sub-entity filter decides whether the first,
 * one random, or all matching sub-entities are kept.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor.Unity.Simulation;

public class BattleEffectTargetFilterDefinition
{
    #region Properties
    /// <summary>
    /// Required. When it is null, both GetFilteredTargets variants produce nothing.
    /// </summary>
    [XmlElement(Type = typeof(EncounterEntityFilterDefinition_BattleActionRole), ElementName = "EntityFilter")]
    public EncounterEntityFilterDefinition_BattleActionRole EntityFilter { get; set; }

    /// <summary>
    /// When set, the matched entity is replaced by its parent that passes this filter.
    /// </summary>
    [XmlElement(Type = typeof(EncounterEntityFilterDefinition), ElementName = "ParentEntityFilter")]
    [System.ComponentModel.DefaultValue(null)]
    public EncounterEntityFilterDefinition ParentEntityFilter { get; set; }

    /// <summary>
    /// When set, the matched entity is replaced by its filtered sub-entities. When null, the entity
    /// itself is the result.
    /// </summary>
    [XmlElement(Type = typeof(SubEntityFilterDefinition), ElementName = "SubEntityFilter")]
    [System.ComponentModel.DefaultValue(null)]
    public SubEntityFilterDefinition SubEntityFilter { get; set; }
    #endregion

    #region Methods
    /// <summary>
    /// Roles are tested in the order Owner, Initiator, InitiatorTarget, and each pass overwrites
    /// target. If both owner and initiator pass, the initiator is used. At most one entity is
    /// chosen before parent and sub-entity filtering. actionOwner and activationContext are
    /// dereferenced without null checks.
    /// </summary>
    public IEnumerable<IBattleSimulationEntity> GetFilteredTargets(IBattleSimulationEntity actionOwner, BattleSimulationEvent activationContext)
    {
        if (this.EntityFilter == null)
        {
            yield break;
        }

        IBattleSimulationEntity target = null;

        EncounterEntityType potentialTargetType = actionOwner.Type;
        // Tags are always computed relative to actionOwner, so the same entity can match
        // differently depending on who owns the action.
        EncounterEntityTags potentialTargetTags = EncounterEntity.GetEntityTags(actionOwner, actionOwner);
        if (this.EntityFilter.IsEntityValid(BattleActionEntityRole.Owner, potentialTargetType, potentialTargetTags, actionOwner.PrerequisiteContext))
        {
            target = actionOwner;
        }

        if (activationContext.Initiator != null)
        {
            potentialTargetType = activationContext.Initiator.Type;
            potentialTargetTags = EncounterEntity.GetEntityTags(activationContext.Initiator, actionOwner);
            if (this.EntityFilter.IsEntityValid(BattleActionEntityRole.Initiator, potentialTargetType, potentialTargetTags, activationContext.Initiator.PrerequisiteContext))
            {
                target = activationContext.Initiator;
            }
        }

        if (activationContext.Target != null)
        {
            potentialTargetType = activationContext.Target.Type;
            potentialTargetTags = EncounterEntity.GetEntityTags(activationContext.Target, actionOwner);
            // The event's Target is tested under the InitiatorTarget role.
            if (this.EntityFilter.IsEntityValid(BattleActionEntityRole.InitiatorTarget, potentialTargetType, potentialTargetTags, activationContext.Target.PrerequisiteContext))
            {
                target = activationContext.Target;
            }
        }

        if (target != null)
        {
            if (this.ParentEntityFilter != null)
            {
                // If no parent matches, or the parent is not an IBattleSimulationEntity, target
                // becomes null and nothing is yielded.
                target = target.GetFilteredParent(this.ParentEntityFilter, actionOwner) as IBattleSimulationEntity;
            }

            if (target != null)
            {
                if (this.SubEntityFilter != null)
                {
                    // Sub-entities are yielded one by one as the caller enumerates, without
                    // building a list.
                    foreach (IBattleSimulationEntity subEntity in this.SubEntityFilter.GetFilteredSubEntities(target, actionOwner))
                    {
                        yield return subEntity;
                    }
                }
                else
                {
                    yield return target;
                }
            }
        }
    }

    /// <summary>
    /// Same selection as the lazy variant, but results are appended to result without clearing it.
    /// result must be non-null when SubEntityFilter is null, since Add is called on it directly.
    /// </summary>
    public void GetFilteredTargets(IBattleSimulationEntity actionOwner, BattleSimulationEvent activationContext, ref List<IEncounterEntity> result)
    {
        if (this.EntityFilter == null)
        {
            return;
        }

        IBattleSimulationEntity target = null;
        EncounterEntityType potentialTargetType = actionOwner.Type;
        EncounterEntityTags potentialTargetTags = EncounterEntity.GetEntityTags(actionOwner, actionOwner);
        if (this.EntityFilter.IsEntityValid(BattleActionEntityRole.Owner, potentialTargetType, potentialTargetTags, actionOwner.PrerequisiteContext))
        {
            target = actionOwner;
        }

        if (activationContext.Initiator != null)
        {
            potentialTargetType = activationContext.Initiator.Type;
            potentialTargetTags = EncounterEntity.GetEntityTags(activationContext.Initiator, actionOwner);
            if (this.EntityFilter.IsEntityValid(BattleActionEntityRole.Initiator, potentialTargetType, potentialTargetTags, activationContext.Initiator.PrerequisiteContext))
            {
                target = activationContext.Initiator;
            }
        }

        if (activationContext.Target != null)
        {
            potentialTargetType = activationContext.Target.Type;
            potentialTargetTags = EncounterEntity.GetEntityTags(activationContext.Target, actionOwner);
            if (this.EntityFilter.IsEntityValid(BattleActionEntityRole.InitiatorTarget, potentialTargetType, potentialTargetTags, activationContext.Target.PrerequisiteContext))
            {
                target = activationContext.Target;
            }
        }

        if (target != null)
        {
            if (this.ParentEntityFilter != null)
            {
                target = target.GetFilteredParent(this.ParentEntityFilter, actionOwner) as IBattleSimulationEntity;
            }

            if (target != null)
            {
                if (this.SubEntityFilter != null)
                {
                    // The sub-filter itself limits its trimming to the entries it adds, so entries
                    // already in result are left untouched.
                    this.SubEntityFilter.GetFilteredSubEntities(target, actionOwner, ref result);
                }
                else
                {
                    result.Add(target);
                }
            }
        }
    }
    #endregion

    /// <summary>
    /// Narrows an entity's sub-entities with EntityFilter, then keeps the first match, one random
    /// match, or every match, according to SelectionMethod.
    /// </summary>
    public class SubEntityFilterDefinition
    {
        #region Properties
        [XmlAttribute("SelectionMethod")]
        public SubEntitySelectionMethod SelectionMethod { get; set; }

        [XmlElement(Type = typeof(EncounterEntityFilterDefinition), ElementName = "EntityFilter")]
        public EncounterEntityFilterDefinition EntityFilter { get; set; }
        #endregion

        #region Enumerations
        public enum SubEntitySelectionMethod
        {
            First,
            Random,
            All
        }
        #endregion

        #region Methods
        /// <summary>
        /// Lazy variant. A null sequence from the parent yields nothing.
        /// </summary>
        public IEnumerable<IEncounterEntity> GetFilteredSubEntities(IEncounterEntity parent, IEncounterEntity referenceEntity)
        {
            IEnumerable<IEncounterEntity> subEntities = parent.GetFilteredSubEntities(parent.SubEntities, this.EntityFilter, referenceEntity);
            if (subEntities != null)
            {
                switch (this.SelectionMethod)
                {
                    case SubEntitySelectionMethod.First:
                        // Only the first element is taken, so the rest of the sequence is never
                        // enumerated.
                        using (var iterator = subEntities.GetEnumerator())
                        {
                            if (iterator.MoveNext())
                            {
                                yield return iterator.Current;
                            }
                        }
                        break;

                    case SubEntitySelectionMethod.Random:
                        {
                            // Two passes over the sequence: the first counts the matches, the
                            // second walks to the chosen index. With 3 matches and a random pick
                            // of 1, the first element is skipped and the second is yielded.
                            IEnumerator<IEncounterEntity> iterator = subEntities.GetEnumerator();
                            int subEntitiesCount = 0;
                            while (iterator.MoveNext())
                            {
                                subEntitiesCount++;
                            }

                            if (subEntitiesCount > 0)
                            {
                                // The integer overload of Unity's Random.Range excludes its upper
                                // bound, so the pick is always a valid index from 0 to count minus
                                // 1.
                                int subEntityToSelect = global::UnityEngine.Random.Range(0, subEntitiesCount);
                                iterator = subEntities.GetEnumerator();
                                while (iterator.MoveNext())
                                {
                                    if (subEntityToSelect == 0)
                                    {
                                        yield return iterator.Current;
                                        break;
                                    }

                                    subEntityToSelect--;
                                }
                            }
                        }
                        break;

                    case SubEntitySelectionMethod.All:
                        foreach (IEncounterEntity entity in subEntities)
                        {
                            yield return entity;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// List variant. startIndex records how many entries the caller already had, so selection
        /// touches only what the parent appends. A null list starts at 0.
        /// </summary>
        public void GetFilteredSubEntities(IEncounterEntity parent, IEncounterEntity referenceEntity, ref List<IEncounterEntity> result)
        {
            int startIndex = result != null ? result.Count : 0;
            parent.GetFilteredSubEntities(parent.SubEntitiesList, this.EntityFilter, referenceEntity, ref result);

            // Nothing happens when the parent added no entries, which also covers a null list.
            if (result != null && result.Count > startIndex)
            {
                switch (this.SelectionMethod)
                {
                    case SubEntitySelectionMethod.First:
                        // Keeps only the first newly added entry.
                        result.RemoveRange(startIndex + 1, result.Count - startIndex - 1);
                        break;
                    case SubEntitySelectionMethod.Random:
                        // The index is drawn among the new entries only, from 0 to the number
                        // added minus 1.
                        int randomIndex = global::UnityEngine.Random.Range(0, result.Count - startIndex);
                        // Drops every newly added entry before the chosen index, then keeps only the new head.
                        // With 5 entries and index 3, two remain, and the first of them is the
                        // original entry 3.
                        result.RemoveRange(startIndex, randomIndex);
                        result.RemoveRange(startIndex + 1, result.Count - startIndex - 1);
                        break;
                    // All, and any other value, keep every newly added entry.
                    case SubEntitySelectionMethod.All:
                    default:
                        break;
                }
            }
        }
        #endregion
    }
}
