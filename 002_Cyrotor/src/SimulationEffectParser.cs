/*
 * Turns simulation descriptors and property modifiers into EffectDescription entries for tooltips.
 * The descriptor path reads optional ignore tags, duration and multiplier from extra interfaces
 * the provider may implement, then hands each descriptor to the base parser. The property path
 * builds a summary per source: ParseBaseValueAndCompound seeds the base value and, for Sum
 * composition, each child class's contribution. The modifier walk then adds each modifier's value
 * under its source key, honoring Force priorities. Sources outranked by the highest Force priority
 * are dropped, and GenerateEffectDescriptionFromSummary emits one addition-style line per
 * remaining source.
 */
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Path;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Gui.SimulationEffect;
using Cyrotor.Unity.Simulation;

public class SimulationEffectParser : Cyrotor.Unity.Gui.SimulationEffect.SimulationEffectParser
{
    /// <summary>
    /// Descriptor type used to look up a child's class name when summing composed values.
    /// </summary>
    private static readonly StaticString ClassTitle = "Class";

    public void ParseDescriptorEffectProvider(IDescriptorEffectProvider descriptorEffectProvider, ref List<EffectDescription> effectDescriptions, SimulationObject source = null, bool isContextTheSource = true, bool forceOn = false)
    {
        if (descriptorEffectProvider == null)
        {
            Gui.LogWarning("Invalid null descriptor effect provider.");
            return;
        }

        // An empty default class only logs a warning; parsing goes on.
        if (StaticString.IsNullOrEmpty(descriptorEffectProvider.DefaultClass))
        {
            Gui.LogWarning("Empty default class.... {0}", descriptorEffectProvider.GetType().ToString());
        }

        IEnumerable<SimulationDescriptor> descriptors = descriptorEffectProvider.GetDescriptors();
        if (descriptors != null)
        {
            IDescriptorEffectProviderExtended descriptorEffectProviderExtended = descriptorEffectProvider as IDescriptorEffectProviderExtended;
            // Each optional interface falls back to a neutral value when not implemented: no
            // ignore tags, a duration of 0 and a multiplier of 1.
            Tags ignoreContextTags = descriptorEffectProviderExtended != null ? descriptorEffectProviderExtended.IgnoreContextTags : null;
            IDescriptorEffectProviderWithDuration durationProvider = descriptorEffectProvider as IDescriptorEffectProviderWithDuration;
            int duration = durationProvider != null ? durationProvider.Duration : 0;
            IDescriptorEffectMultiplierProvider valueMultiplierProvider = descriptorEffectProvider as IDescriptorEffectMultiplierProvider;
            float valueMultiplier = valueMultiplierProvider != null ? valueMultiplierProvider.ValueMultiplier : 1f;
            this.ParseSimulationDescriptors(descriptors, ref effectDescriptions, descriptorEffectProvider.DefaultClass, ignoreContextTags, source, isContextTheSource, forceOn, duration, valueMultiplier);
        }
    }

    /// <summary>
    /// Forwards every descriptor to the base parser with the same class, tags, source, duration and
    /// multiplier settings.
    /// </summary>
    public void ParseSimulationDescriptors(IEnumerable<SimulationDescriptor> descriptors, ref List<EffectDescription> effectDescriptions, StaticString defaultClass, Tags ignoreContextTags = null, SimulationObject source = null, bool isContextTheSource = true, bool forceOn = false, int duration = 0, float valueMultiplier = 1f)
    {
        foreach (SimulationDescriptor descriptor in descriptors)
        {
            base.ParseSimulationDescriptor(descriptor, ref effectDescriptions, defaultClass, ignoreContextTags, false, source, isContextTheSource, forceOn, duration, valueMultiplier);
        }
    }

    /// <summary>
    /// Running total for one source key. Value accumulates contributions, MaxPriority holds the
    /// highest priority seen and ForcePriority the highest Force priority applied; both start at
    /// float.MinValue so any real priority passes the first comparison.
    /// </summary>
    private class TemporaryModifierData
    {
        public TemporaryModifierData(string source, float value)
        {
            Source = source;
            Value = value;
            MaxPriority = float.MinValue;
            ForcePriority = float.MinValue;
        }

        public string Source { get; set; }

        public float Value { get; set; }

        public float MaxPriority { get; set; }

        public float ForcePriority { get; set; }
    }

    /// <summary>
    /// Adds nothing when the source or the property is missing, or when the property's tooltip
    /// element is marked Ignore.
    /// </summary>
    public void ParseSimulationPropertyModifiers(SimulationObject propertySource, StaticString propertyName, List<EffectDescription> effectDescriptions, bool invertOperation = false)
    {
        if (propertySource == null)
        {
            return;
        }

        SimulationProperty property = propertySource.GetProperty(propertyName);

        if (property == null)
        {
            return;
        }

        bool forcePercent = false;

        // Parse tooltip element
        ExtendedGuiElement extendedElement = Gui.GetExtendedGuiElement(propertyName);
        if (extendedElement != null && extendedElement.TooltipElement != null)
        {
            if (extendedElement.TooltipElement.Ignore)
            {
                return;
            }

            // The tooltip element can force percent formatting on every line of this property.
            forcePercent = extendedElement.TooltipElement.Percent;
        }

        // Computing all direct modifiers
        SimulationPropertyRefreshContext context = SimulationPropertyRefreshContext.GetContext(-1);
        Dictionary<string, TemporaryModifierData> valueByClasses = new Dictionary<string, TemporaryModifierData>();
        // Highest Force priority over all sources; if no Force modifier is met it stays negative
        // infinity and the pruning step is skipped.
        float maximumForcePriority = float.NegativeInfinity;

        ParseBaseValueAndCompound(propertySource, property, context, valueByClasses);

        // Define action that should be performed for all modifiers of that product
        Action<SimulationModifierProvider, int, float> action = delegate (SimulationModifierProvider provider, int pathIndex, float intermediateValue)
        {
            SimulationModifierDescriptor modifierDescriptor = provider.ModifierDescriptor;
            // Hidden modifiers add neither a value nor a source line.
            if (modifierDescriptor.TooltipHidden)
                return;

            string className, classTitleKey;
            // Resolves the key the contribution is grouped under. The class title key only seeds a
            // new entry's Source, which is overwritten with the key below.
            this.GetSource(provider, propertySource, pathIndex, out className, out classTitleKey);

            if (valueByClasses.ContainsKey(className) == false)
            {
                valueByClasses.Add(className, new TemporaryModifierData(classTitleKey, 0f));
            }

            var modifierPriority = modifierDescriptor.Priority;
            // A modifier below its source's current Force priority is ignored, so a Force shadows
            // any lower-priority modifiers of that source that come after it.
            if (modifierPriority >= valueByClasses[className].ForcePriority)
            {
                if (modifierDescriptor.Operation == SimulationModifierDescriptor.ModifierOperation.Force)
                {
                    maximumForcePriority = Math.Max(maximumForcePriority, modifierPriority);
                    valueByClasses[className].ForcePriority = modifierPriority;

                    // A Force at a new highest priority replaces the accumulated value, and one at
                    // an already reached priority adds to it. Example: additions totaling 5 at
                    // priority 0, then Force 10 at priority 1, give 10; a second Force 2 at
                    // priority 1 gives 12.
                    if (modifierPriority > valueByClasses[className].MaxPriority)
                    {
                        valueByClasses[className].Value = intermediateValue;
                    }
                    else
                    {
                        valueByClasses[className].Value += intermediateValue;
                    }
                }
                else
                {
                    valueByClasses[className].Value += intermediateValue;
                }

                valueByClasses[className].Source = className;
                valueByClasses[className].MaxPriority = Math.Max(modifierPriority, valueByClasses[className].MaxPriority);
            }
        };

        // Process all modifiers
        context.Process(property, propertySource, action);

        // Process priorities and discard modifiers with lower priority on this source
        if (!float.IsNegativeInfinity(maximumForcePriority))
        {
            List<string> tempClassToBeRemoved = new List<string>();
            foreach (var pair in valueByClasses)
            {
                if (pair.Value.MaxPriority < maximumForcePriority)
                {
                    tempClassToBeRemoved.Add(pair.Key);
                }
            }
            for (int i = 0; i < tempClassToBeRemoved.Count; i++)
            {
                valueByClasses.Remove(tempClassToBeRemoved[i]);
            }
        }

        GenerateEffectDescriptionFromSummary(propertyName, effectDescriptions, valueByClasses, invertOperation, forcePercent);
    }

    private void ParseBaseValueAndCompound(SimulationObject propertySource, SimulationProperty property, SimulationPropertyRefreshContext propertyRefreshContext, Dictionary<string, TemporaryModifierData> valueByClasses)
    {
        SimulationPropertyDescriptor propertyDescriptor = property.PropertyDescriptor;
        // The base value is recorded only when positive, keyed by the property's own name; zero or
        // negative base values produce no line.
        if (property.BaseValue > 0f)
        {
            var s = StaticString.GetStringFromHandle(propertyDescriptor.NameHandle);
            valueByClasses[s] = new TemporaryModifierData(s, property.BaseValue);
        }

        // Self composition has no children to walk.
        if (propertyDescriptor.Composition != SimulationPropertyComposition.Self)
        {
            // Define action that should be performed for all modifiers of that product
            Action<SimulationObject, float> action = delegate (SimulationObject child, float intermediateValue)
            {
                // Only Sum composition records child values; other compositions walk the children
                // without adding anything.
                if (propertyDescriptor.Composition == SimulationPropertyComposition.Sum)
                {
                    StaticString classTitleKey = child.GetDescriptorNameFromType(ClassTitle);
                    // A child without a Class descriptor only logs a warning here.
                    if (string.IsNullOrEmpty(classTitleKey))
                    {
                        Gui.LogWarning("'{0}' has no SimulationDescriptor of type 'Class' and thus cannot be used for Sum composition effect parsing", child.Name);
                    }

                    // Children of the same class are summed into one entry: contributions of 3 and
                    // 4 give 7.
                    if (valueByClasses.ContainsKey(classTitleKey) == false)
                    {
                        valueByClasses[classTitleKey] = new TemporaryModifierData(classTitleKey, 0f);
                    }

                    valueByClasses[classTitleKey].Value += intermediateValue;
                }
            };

            propertyRefreshContext.CompositionProcess(property, propertySource, action);
        }
    }

    private void GenerateEffectDescriptionFromSummary(StaticString propertyName, List<EffectDescription> effectDescriptions, Dictionary<string, TemporaryModifierData> valueByClasses, bool invertOperation, bool forcePercent)
    {
        foreach (KeyValuePair<string, TemporaryModifierData> item in valueByClasses)
        {
            EffectDescription effectDescription = new EffectDescription();

            bool percent = false;
            string format = string.Empty;
            string operatorToken = string.Empty;

            // Every summary line is formatted as an addition, whatever operations produced it; the
            // base call supplies the operator token, the format and the percent flag for the
            // property.
            float comparisonValue = base.ComputeOperationTypeToken(SimulationModifierDescriptor.ModifierOperation.Addition, propertyName, ref operatorToken, ref format, ref percent);
            effectDescription.Operator = operatorToken;
            float displayedValue = item.Value.Value;
            if (invertOperation)
            {
                // The invert flag flips the sign: 5 is displayed as -5.
                displayedValue = -item.Value.Value;
            }
            if (forcePercent)
            {
                // A forced percent format replaces whatever format the base call chose.
                format = "#####0%";
            }
            effectDescription.Value = base.ComputeReadableFloat(displayedValue, percent, format, SimulationModifierDescriptor.ModifierOperation.Addition, comparisonValue);
            effectDescription.ValueFloat = displayedValue;
            effectDescription.Operator = operatorToken;
            if (displayedValue < 0f)
            {
                effectDescription.Operator = string.Empty;
            }
            // Lines whose formatted value is empty are not added.
            if (!(effectDescription == null || string.IsNullOrEmpty(effectDescription.Value)))
            {
                effectDescription.Symbol = base.ComputePropertySymbol(propertyName);
                // The "from" text is the localized alternate title of the entry's Source.
                effectDescription.From = AgeLocalizer.Instance.LocalizeString(Gui.GetAltTitle(item.Value.Source), null);
                effectDescriptions.Add(effectDescription);
            }
        }
    }

    /// <summary>
    /// The default key is the descriptor's name and type. When the modifier sits on the property's
    /// own object or reads its value from the path, the key can switch to the modifier's string
    /// operand (the left one for binary modifiers). Types listed in LocalDescriptorTypeException,
    /// or a path whose tags fail at pathIndex, return early with the defaults and also skip the
    /// population-planet substitution below.
    /// </summary>
    private void GetSource(SimulationModifierProvider provider, SimulationObject propertySource, int pathIndex, out string sourceName, out string sourceClass)
    {
        SimulationDescriptorHolder descriptorHolder = provider.DescriptorHolder;
        SimulationModifierDescriptor modifierDescriptor = provider.ModifierDescriptor;
        SimulationDescriptor descriptor = descriptorHolder.Descriptor;
        sourceClass = descriptor.Type;
        sourceName = descriptor.Name;

        if (descriptorHolder.Context == propertySource || modifierDescriptor.SearchValueFromPath)
        {
            if (LocalDescriptorTypeException != null)
            {
                StaticString type = descriptor.Type;
                for (int n = 0; n < LocalDescriptorTypeException.Count; n++)
                {
                    if (LocalDescriptorTypeException[n] == type)
                        return;
                }
            }
            if (modifierDescriptor.Path.Length > 0 && !modifierDescriptor.Path.ValidateTagsAt(propertySource.Tags, pathIndex))
                return;

            if (modifierDescriptor is Cyrotor.Unity.Simulation.SimulationModifierDescriptors.SingleSimulationModifierDescriptor)
            {
                Cyrotor.Unity.Simulation.SimulationModifierDescriptors.SingleSimulationModifierDescriptor singleModifierDescriptor = modifierDescriptor as Cyrotor.Unity.Simulation.SimulationModifierDescriptors.SingleSimulationModifierDescriptor;
                if (singleModifierDescriptor.IsValueFloat == false)
                {
                    sourceClass = StaticString.GetStringFromHandle(singleModifierDescriptor.ValueAsStaticStringHandle);
                    sourceName = sourceClass;
                }
            }
            else if (modifierDescriptor is Cyrotor.Unity.Simulation.SimulationModifierDescriptors.BinarySimulationModifierDescriptor)
            {
                Cyrotor.Unity.Simulation.SimulationModifierDescriptors.BinarySimulationModifierDescriptor binarySimulationModifierDescriptor = modifierDescriptor as Cyrotor.Unity.Simulation.SimulationModifierDescriptors.BinarySimulationModifierDescriptor;
                if (binarySimulationModifierDescriptor.IsLeftValueFloat == false)
                {
                    sourceClass = StaticString.GetStringFromHandle(binarySimulationModifierDescriptor.LeftValueAsStaticStringHandle);
                    sourceName = sourceClass;
                }
            }
        }

        // Hack necessary as the PopulationPlanet descriptor is a dynamic descriptor @ modifier & context are the same and no part of the path is used
        if (descriptor.Name == "ClassPopulationPlanet")
        {
            // The name is replaced by the context's descriptor of the PopulationPlanet class type;
            // if there is none, the defaults stay and a warning is logged.
            SimulationDescriptor populationDescriptor = descriptorHolder.Context.GetDescriptorFromType(PopulationPlanet.SimulationClass);
            if (populationDescriptor != null)
            {
                sourceClass = populationDescriptor.Name;
                sourceName = sourceClass;
            }
            else
            {
                Diagnostics.LogWarning("Couldn't find descriptor of type {0} on {1}", sourceName, descriptorHolder.Context);
            }
        }
    }

    /// <summary>
    /// Builds override text from the element's EffectOverride key with at most one argument. That
    /// argument is a named temporary effect's duration (adjusted for the player empire when one
    /// exists), or a custom turn count scaled by game speed, or nothing.
    /// </summary>
    protected override EffectDescription GetEffectOverride(SimulationDescriptor descriptor, GuiTooltipElement tooltipElement)
    {
        Gui.AssertNotNull(descriptor);
        Gui.AssertNotNull(tooltipElement);

        EffectDescription description = new EffectDescription();
        if (string.IsNullOrEmpty(tooltipElement.TemporaryEffectName) == false)
        {
            IDatabase<TemporaryEffectDefinition> database = Databases.GetDatabase<TemporaryEffectDefinition>(false);
            TemporaryEffectDefinition definition;
            if (database.TryGetValue(tooltipElement.TemporaryEffectName, out definition))
            {
                if (Gui.PlayerEmpire != null)
                {
                    description.Override = Gui.Localize(tooltipElement.EffectOverride, definition.GetDuration(Gui.PlayerEmpire));
                }
                else
                {
                    description.Override = Gui.Localize(tooltipElement.EffectOverride, definition.Duration);
                }
            }
            else
            {
               // An unknown effect name logs a warning and fills the duration argument with "-".
               Diagnostics.LogWarning("Didn't find Temporary Effect named : " + tooltipElement.TemporaryEffectName);
               description.Override = Gui.Localize(tooltipElement.EffectOverride, "-");
            }
        }
        else if (tooltipElement.CustomTurnDuration > 0)
        {
            if (Gui.PlayerEmpire != null)
            {
                // The turn count is scaled by the game speed multiplier and rounded up: 3 turns at
                // 1.5 gives 4.5, shown as 5.
                int turnDurationTime = (int)Math.Ceiling(tooltipElement.CustomTurnDuration * Gui.PlayerEmpire.GetPropertyValue(SimulationProperties.Empire.GameSpeedMultiplier));
                description.Override = Gui.Localize(tooltipElement.EffectOverride, turnDurationTime.ToString());
            }
            else
            {
                // Without a player empire the raw turn count is shown unscaled.
                description.Override = Gui.Localize(tooltipElement.EffectOverride, tooltipElement.CustomTurnDuration.ToString());
            }

        }
        else
        {
            description.Override = Gui.Localize(tooltipElement.EffectOverride);
        }

        return description;
    }
}
