/*
 * Copies tags, properties, modifiers and property values from a model SimulationObject onto
 * another object, or builds a new object from a model. Every method here except CopyTags and
 * DuplicateWithHierarchy takes SimulationObject.SyncObject itself around its calls to the Unsafe_
 * members. Copy rebuilds the target from the model's tag descriptors and then aligns base values,
 * while CopyFlat and DuplicateFlat create the matching properties directly and solve for base
 * values so that each computed value matches the model's. DuplicateWithHierarchy applies
 * DuplicateFlat recursively down the children.
 */
using System;
using System.Linq;
using Cyrotor.Collections;
using Cyrotor.Unity.Framework;

namespace Cyrotor.Unity.Simulation.Advanced
{
    /// <summary>Defines a set of extension methods for the <see cref="SimulationObject"/> class.</summary>
    public static class SimulationObjectExtension
    {
        /// <summary>
        /// Tolerance for comparing float property values; values whose difference stays within it
        /// count as equal and their base value is not rewritten.
        /// </summary>
        private const float Epsilon = (float)1e-10;

        /// <summary>Copies all the tags from a <see cref="SimulationObject"/>.</summary>
        /// <param name="simulationObject">The <see cref="SimulationObject"/>.</param>
        /// <param name="simulationObjectModel">The model <see cref="SimulationObject"/> to copy the tags from.</param>
        public static void CopyTags(this SimulationObject simulationObject, SimulationObject simulationObjectModel) {
            if (simulationObjectModel == null) {
                throw new ArgumentNullException("simulationObjectModel");
            }

            Tags currentTags = simulationObjectModel.Tags;
            // A model with no Tags leaves the target unchanged.
            if (currentTags != null) {
                FastList_StaticString tags = currentTags.tagsList;
                Tags targetTags = simulationObject.Tags;
                // Reserves room for the model's tag count up front; tags the target already has
                // are skipped by the Contains check, so no tag is added twice.
                targetTags.tagsList.EnsureCapacity(tags.Count);
                for (int i = 0; i < tags.Count; i++) {
                    StaticString tag = tags.Data[i];
                    if (!targetTags.Contains(tag)) {
                        targetTags.AddTag(tag);
                    }
                }
            }
        }

        /// <summary>Copies all the properties from a <see cref="SimulationObject"/>.</summary>
        /// <param name="simulationObject">The <see cref="SimulationObject"/>.</param>
        /// <param name="simulationObjectModel">The model <see cref="SimulationObject"/> to copy the properties from.</param>
        public static void Copy(this SimulationObject simulationObject, SimulationObject simulationObjectModel) {
            if (simulationObjectModel == null) {
                throw new NullReferenceException("simulationObjectModel");
            }

            // The whole copy runs under the shared simulation lock so the Unsafe_ calls and
            // refreshes are not interleaved with other code locking the same object.
            lock (SimulationObject.SyncObject) {
                IDatabase<SimulationDescriptor> simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);

                // First pass: a tag that names a descriptor in the database creates that
                // descriptor's properties on the target; a tag with no descriptor is copied as a
                // plain tag.
                for (int i = 0; i < simulationObjectModel.Tags.Length; i++) {
                    SimulationDescriptor tagDescriptor = simulationDescriptorDatabase.GetValue(simulationObjectModel.Tags[i]);
                    if (tagDescriptor != null) {
                        simulationObject.Unsafe_CreatePropertiesFrom(tagDescriptor);
                    }
                    else {
                        simulationObject.Tags.AddTag(simulationObjectModel.Tags[i]);
                    }
                }

                // Second pass adds modifiers only after the properties of every descriptor have
                // been created on the target.
                for (int i = 0; i < simulationObjectModel.Tags.Length; i++) {
                    SimulationDescriptor tagDescriptor = simulationDescriptorDatabase.GetValue(simulationObjectModel.Tags[i]);
                    if (tagDescriptor != null) {
                        simulationObject.Unsafe_AddModifiersFrom(tagDescriptor);
                    }
                }

                // Refreshes the target so its base values reflect the descriptors before they are
                // compared with the model's.
                simulationObject.Unsafe_Refresh();
                if (simulationObjectModel.properties != null)
                {
                    // The model is refreshed as well so its base values are read in their current
                    // state.
                    simulationObjectModel.Unsafe_Refresh();
                    for (int i = 0; i < simulationObjectModel.properties.Count; i++) {
                        SimulationProperty simulationProperty = simulationObjectModel.properties.Data[i];
                        float propertyBaseValue = simulationObjectModel.Unsafe_GetPropertyBaseValue(simulationProperty.InternalPropertyNameHandle);
                        float property = simulationObject.Unsafe_GetPropertyBaseValue(simulationProperty.InternalPropertyNameHandle);
                        float dif = System.Math.Abs(propertyBaseValue - property);
                        // Writes only values that differ by more than Epsilon, e.g. model 10
                        // against target 10 is left alone while model 10 against target 8 sets the
                        // target to 10.
                        if (dif > Epsilon) {
                            simulationObject.Unsafe_SetPropertyBaseValue(simulationProperty.InternalPropertyNameHandle, propertyBaseValue);
                        }
                    }
                }
                // Final refresh so the target's computed values follow the base values just
                // written.
                simulationObject.Unsafe_Refresh();
            }
        }

        /// <summary>Copies all the properties from a <see cref="SimulationObject"/>.</summary>
        /// <param name="simulationObject">The <see cref="SimulationObject"/>.</param>
        /// <param name="simulationObjectModel">The model <see cref="SimulationObject"/> to copy the properties from.</param>
        /// <param name="typeBlackList">Types of tags that shouldn't be copied.</param>
        public static void Copy(this SimulationObject simulationObject, SimulationObject simulationObjectModel, string[] typeBlackList) {
            if (simulationObjectModel == null) {
                throw new NullReferenceException("simulationObjectModel");
            }
            // Same two-pass copy as the other overload, except that descriptors whose Type matches
            // an entry of typeBlackList contribute neither properties nor modifiers.
            lock (SimulationObject.SyncObject) {

                IDatabase<SimulationDescriptor> simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);

                for (int i = 0; i < simulationObjectModel.Tags.Length; i++)
                {
                    SimulationDescriptor tagDescriptor = simulationDescriptorDatabase.GetValue(simulationObjectModel.Tags[i]);
                    if (tagDescriptor != null)
                    {
                        bool ignore = false;
                        // Each entry is converted to a StaticString and compared with the
                        // descriptor's Type; the first match stops the scan.
                        for (int j = 0; j < typeBlackList.Length; j++)
                        {
                            if (tagDescriptor.Type == (StaticString)typeBlackList[j])
                            {
                                ignore = true;
                                break;
                            }
                        }
                        if (ignore)
                            continue;

                        simulationObject.Unsafe_CreatePropertiesFrom(tagDescriptor);
                    }
                    else
                    {
                        // A tag with no descriptor has no Type to test, so it is copied whatever
                        // the black list holds.
                        simulationObject.Tags.AddTag(simulationObjectModel.Tags[i]);
                    }
                }

                // The black-list test is repeated so that a descriptor skipped in the first pass
                // also adds no modifiers here.
                for (int i = 0; i < simulationObjectModel.Tags.Length; i++)
                {
                    SimulationDescriptor tagDescriptor = simulationDescriptorDatabase.GetValue(simulationObjectModel.Tags[i]);
                    if (tagDescriptor != null)
                    {
                        bool ignore = false;
                        for (int j = 0; j < typeBlackList.Length; j++)
                        {
                            if (tagDescriptor.Type == (StaticString)typeBlackList[j])
                            {
                                ignore = true;
                                break;
                            }
                        }
                        if (ignore)
                            continue;

                        simulationObject.Unsafe_AddModifiersFrom(tagDescriptor);
                    }
                }

                simulationObject.Unsafe_Refresh();

                if (simulationObjectModel.properties != null)
                {
                    simulationObjectModel.Unsafe_Refresh();
                    // Walks the target's properties rather than the model's, setting each base
                    // value to the model's base value for the same name handle, with no Epsilon
                    // check.
                    for (int i = 0; i < simulationObject.properties.Count; i++)
                    {
                        SimulationProperty simulationProperty = simulationObject.properties.Data[i];
                        float propertyBaseValue = simulationObjectModel.Unsafe_GetPropertyBaseValue(simulationProperty.InternalPropertyNameHandle);
                        simulationProperty.BaseValue = propertyBaseValue;
                    }
                }
                simulationObject.Unsafe_Refresh();
            }
        }

        /// <summary>
        /// Gives the target at least the model's tags and properties, then sets target base values
        /// so that each computed value ends up equal to the model's, allowing for modifiers the
        /// target already carries.
        /// </summary>
        public static void CopyFlat(this SimulationObject simulationObject, SimulationObject simulationObjectModel, bool silent = false) {
            if (simulationObjectModel == null) {
                throw new ArgumentNullException("simulationObjectModel");
            }

            lock (SimulationObject.SyncObject) {
                CopyTags(simulationObject, simulationObjectModel);

                if (simulationObjectModel.properties != null) {
                    // Both objects are refreshed so that the values read below are current.
                    simulationObjectModel.Unsafe_Refresh();
                    simulationObject.Unsafe_Refresh();

                    int length = simulationObjectModel.properties.Count;
                    simulationObject.properties.EnsureCapacity(length);
                    for (int i = 0; i < length; i++) {
                        SimulationProperty modelProperty = simulationObjectModel.properties.Data[i];
                        // The list is sorted by handle, so a miss decodes to the sorted insertion
                        // point and properties the target already has are left as they are.
                        int index = simulationObject.properties.BinarySearch(modelProperty.InternalPropertyNameHandle);
                        if (index < 0) {
                            index = ~index;
                            simulationObject.Unsafe_AddProperty(index, SimulationHelpers.CreateSimulationProperty(modelProperty.InternalPropertyDescriptor, simulationObject));
                        }
                    }

                    // Proportional properties are linked to the target only once every missing
                    // property has been added.
                    for (int i = 0; i < simulationObject.properties.Count; i++) {
                        SimulationProperty property = simulationObject.properties.Data[i];
                        SimulationProperty_Proportional proportionalProperty = property as SimulationProperty_Proportional;
                        if (proportionalProperty != null) {
                            proportionalProperty.Link(simulationObject);
                        }
                    }

                    // Solve loop: each pass re-checks every model property against the target
                    // after the previous pass's changes, and stops when a pass changes nothing or
                    // after length passes.
                    bool pass;
                    int passCount = 0;
                    do {
                        pass = false;
                        for (int i = 0; i < length; i++) {
                            SimulationProperty modelProperty = simulationObjectModel.properties.Data[i];
                            int index = simulationObject.properties.BinarySearch(modelProperty.InternalPropertyDescriptor.InternalNameHandle);
                            if (index >= 0) {
                                // Proportional properties take the model's ratio instead of having
                                // a base value solved.
                                if (modelProperty.InternalPropertyDescriptor is SimulationPropertyDescriptor_Proportional) {
                                    var INTERNAL_property = simulationObject.properties.Data[index] as SimulationProperty_Proportional;
                                    var simulationProperty_Proportional = modelProperty as SimulationProperty_Proportional;
                                    INTERNAL_property.Ratio = simulationProperty_Proportional.Ratio;
                                }
                                else {
                                    float modelValue = modelProperty.Value;
                                    float localValue = simulationObject.properties.Data[index].ComputedValue;
                                    // Already equal within Epsilon, so this property needs no base
                                    // value.
                                    if (System.Math.Abs(modelValue - localValue) < Epsilon) {
                                        continue;
                                    }
                                    // Setting the base value to 0 and refreshing measures what the
                                    // rest contributes; the base value then becomes the gap, e.g.
                                    // model 15 against a target computing 12 with base 0 gives
                                    // base 3.
                                    simulationObject.Unsafe_SetPropertyBaseValue(modelProperty.InternalPropertyNameHandle, 0f);
                                    simulationObject.Unsafe_Refresh();
                                    localValue = simulationObject.properties.Data[index].ComputedValue;
                                    float localDifference = modelValue - localValue;
                                    if (System.Math.Abs(localDifference) > Epsilon) {
                                        simulationObject.Unsafe_SetPropertyBaseValue(modelProperty.InternalPropertyNameHandle, localDifference);
                                        // A changed base value can move other computed values, so
                                        // another pass is requested.
                                        pass = true;
                                    }
                                }
                            }
                        }
                        simulationObject.Unsafe_Refresh();
                        // With 4 model properties at most 4 passes run; a model with no properties
                        // runs a single pass over nothing.
                        passCount++;
                    } while (pass && passCount < length);
                }
            }
        }

        /// <summary>Duplicates a <see cref="SimulationObject"/> without taking the hierarchy into account.</summary>
        /// <param name="simulationObjectModel">The model <see cref="SimulationObject"/> to duplicate.</param>
        /// <param name="objectName">The unique name of the new <see cref="SimulationObject"/> to create.</param>
        /// <returns>Returns a new instance of <see cref="SimulationObject"/>.</returns>
        public static SimulationObject DuplicateFlat(this SimulationObject simulationObjectModel, StaticString objectName) {
            lock (SimulationObject.SyncObject) {
                // The model is refreshed before any of its values are read for the copy.
                simulationObjectModel.Unsafe_Refresh();
                // The new object takes objectName and starts with the model's tags only;
                // properties are added below.
                SimulationObject simulationObject = new SimulationObject(objectName);
                CopyTags(simulationObject, simulationObjectModel);

                if (simulationObjectModel.properties != null) {
                    int length = simulationObjectModel.properties.Count;
                    for (int i = 0; i < length; i++) {
                        SimulationProperty modelProperty = simulationObjectModel.properties.Data[i];
                        int index = simulationObject.properties.BinarySearch(modelProperty.InternalPropertyDescriptor.InternalNameHandle);
                        if (index < 0) {
                            index = ~index;
                            SimulationProperty property = SimulationHelpers.CreateSimulationProperty(modelProperty.InternalPropertyDescriptor, simulationObject);
                            property.InternalComposition = SimulationPropertyComposition.None;
                            simulationObject.Unsafe_AddProperty(index, property);
                        }
                    }

                    for (int i = 0; i < simulationObject.properties.Count; i++) {
                        SimulationProperty property = simulationObject.properties.Data[i];
                        SimulationProperty_Proportional proportionalProperty = property as SimulationProperty_Proportional;
                        if (proportionalProperty != null) {
                            proportionalProperty.Link(simulationObject);
                        }
                    }

                    // Same solve loop as in CopyFlat, run on the new object: proportional
                    // properties copy the ratio and the others get base values equal to the gap
                    // between model value and computed value.
                    bool pass;
                    int passCount = 0;
                    do {
                        pass = false;
                        for (int i = 0; i < length; i++) {
                            SimulationProperty modelProperty = simulationObjectModel.properties.Data[i];
                            int index = simulationObject.properties.BinarySearch(modelProperty.InternalPropertyNameHandle);
                            if (index >= 0) {
                                if (modelProperty.InternalPropertyDescriptor is SimulationPropertyDescriptor_Proportional) {
                                    var INTERNAL_property = simulationObject.properties.Data[index] as SimulationProperty_Proportional;
                                    var simulationProperty_Proportional = modelProperty as SimulationProperty_Proportional;
                                    INTERNAL_property.Ratio = simulationProperty_Proportional.Ratio;
                                }
                                else {
                                    float modelValue = modelProperty.Value;
                                    float localValue = simulationObject.properties.Data[index].ComputedValue;
                                    if (System.Math.Abs(modelValue - localValue) < Epsilon) {
                                        continue;
                                    }
                                    simulationObject.Unsafe_SetPropertyBaseValue(modelProperty.InternalPropertyNameHandle, 0f);
                                    simulationObject.Unsafe_Refresh();
                                    localValue = simulationObject.properties.Data[index].ComputedValue;
                                    float localDifference = modelValue - localValue;
                                    if (System.Math.Abs(localDifference) > Epsilon) {
                                        simulationObject.Unsafe_SetPropertyBaseValue(modelProperty.InternalPropertyNameHandle, localDifference);
                                        pass = true;
                                    }
                                }
                            }
                        }
                        simulationObject.Unsafe_Refresh();
                        passCount++;
                    } while (pass && passCount < length);
                }

                // When the model has no properties the result carries only the model's tags.
                return simulationObject;
            }
        }

        /// <summary>Copies the sealed properties values.</summary>
        /// <param name="simulationObject">The <see cref="SimulationObject" />.</param>
        /// <param name="simulationObjectModel">The model <see cref="SimulationObject" /> to copy the sealed property values from.</param>
        public static void CopySealedPropertiesValues(this SimulationObject simulationObject, SimulationObject simulationObjectModel) {
            lock (SimulationObject.SyncObject) {
                // A model without properties has nothing sealed to copy.
                if (simulationObjectModel.properties == null) {
                    return;
                }
                for (int index = 0; index < simulationObjectModel.properties.Count; index++) {
                    SimulationProperty property = simulationObjectModel.properties.Data[index];
                    int nameHandle = property.InternalPropertyNameHandle;
                    if (property.InternalIsSealed) {
                        // For sealed properties only, the model's current value, not its base
                        // value, becomes the target's base value; the target is not refreshed
                        // here.
                        simulationObject.Unsafe_SetPropertyBaseValue(nameHandle, simulationObjectModel.Unsafe_GetPropertyValue(nameHandle));
                    }
                }
            }
        }

        /// <summary>Duplicates a <see cref="SimulationObject"/> with its hierarchy.</summary>
        /// <param name="simulationObject">The <see cref="SimulationObject"/> to duplicate.</param>
        /// <returns>The duplicated <see cref="SimulationObject"/>.</returns>
        public static SimulationObject DuplicateWithHierarchy(this SimulationObject simulationObject)
        {
            // The duplicate keeps the source's InternalName; DuplicateFlat takes the lock itself,
            // so this method does not.
            SimulationObject duplicate = simulationObject.DuplicateFlat(simulationObject.InternalName);
            for (int i = 0; i < simulationObject.Children.Count; i++)
            {
                // Recurses depth first; each child duplicate has already been refreshed by its own
                // call before it is attached.
                SimulationObject child = simulationObject.Children[i].DuplicateWithHierarchy();
                duplicate.AddChild(child);
            }

            // One refresh after all children are attached, so the parent's values account for
            // them.
            duplicate.Refresh();
            return duplicate;
        }
    }
}
