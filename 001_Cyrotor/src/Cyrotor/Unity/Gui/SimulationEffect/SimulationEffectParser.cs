namespace Cyrotor.Unity.Gui.SimulationEffect
{
    using System.Collections.Generic;
    using Cyrotor.Path;
    using Cyrotor.Unity.Simulation;
    using Cyrotor.Unity.Simulation.SimulationModifierDescriptors;
    using UnityEngine;

    /// <summary>
    /// Reads the modifiers of simulation descriptors as tooltip lines: each modifier gives one
    /// effect description with its operator, its value (or the property it reads), the symbol of the
    /// property it changes, what it changes it on and for how many turns.
    /// </summary>
    public class SimulationEffectParser
    {
        /// <summary>
        /// Among the ignore-context tags, this one also shows the modifiers marked TooltipHidden.
        /// </summary>
        public static readonly StaticString IgnoreTooltipHidden = "IgnoreTooltipHidden";

        private const string DefaultFormat = "#####0.##";

        private const string PercentFormat = "#####0%";

        /// <summary>
        /// Descriptor types that a derived parser does not count as sources of their own; null
        /// when there are none.
        /// </summary>
        protected List<StaticString> LocalDescriptorTypeException { get; set; }

        /// <summary>
        /// Adds one line per shown modifier of the descriptor. A path that ends on defaultClass, on a
        /// tag of ignoreContextTags, or that has no tag at all names no target unless forceOn is set.
        /// With a source, values read from a property are taken on it (or on the object the path
        /// reaches when the source is not the context). simplify keeps only operator, value and
        /// symbol.
        /// </summary>
        public void ParseSimulationDescriptor(SimulationDescriptor descriptor, ref List<EffectDescription> effectDescriptions, StaticString defaultClass, Tags ignoreContextTags, bool simplify, SimulationObject source = null, bool isContextTheSource = true, bool forceOn = false, int duration = 0, float valueMultiplier = 1f)
        {
            if (descriptor == null || descriptor.SimulationModifierDescriptors == null)
            {
                return;
            }

            if (effectDescriptions == null)
            {
                effectDescriptions = new List<EffectDescription>();
            }

            bool showHidden = ignoreContextTags != null && ignoreContextTags.Contains(SimulationEffectParser.IgnoreTooltipHidden);
            foreach (SimulationModifierDescriptor modifierDescriptor in descriptor.SimulationModifierDescriptors)
            {
                if (modifierDescriptor == null || (modifierDescriptor.TooltipHidden && !showHidden))
                {
                    continue;
                }

                ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(modifierDescriptor.TargetPropertyName);
                if (extendedGuiElement != null && extendedGuiElement.TooltipElement != null && extendedGuiElement.TooltipElement.Ignore)
                {
                    continue;
                }

                SimulationObject valueSource = source;
                if (source != null && !isContextTheSource && modifierDescriptor.Path != null && modifierDescriptor.Path.Length > 0)
                {
                    valueSource = modifierDescriptor.Path.GetFirstValidatedObject(source) ?? source;
                }

                GuiTooltipElement tooltipElement = (extendedGuiElement != null) ? extendedGuiElement.TooltipElement : null;
                EffectDescription effectDescription = (tooltipElement != null && !string.IsNullOrEmpty(tooltipElement.EffectOverride)) ? this.GetEffectOverride(descriptor, tooltipElement) : this.ParseModifier(modifierDescriptor, extendedGuiElement, valueSource, valueMultiplier);
                if (effectDescription == null)
                {
                    continue;
                }

                effectDescription.On = this.ComputeOn(modifierDescriptor.Path, defaultClass, ignoreContextTags, forceOn);
                if (duration > 0)
                {
                    effectDescription.TurnDuration = duration.ToString();
                }

                if (simplify)
                {
                    effectDescription.SimplifyEffect();
                }

                effectDescriptions.Add(effectDescription);
            }
        }

        /// <summary>
        /// The token shown before the value, the format of the value, and the value that changes
        /// nothing for the operation (0 for additions, 1 for products), which is not shown.
        /// </summary>
        protected float ComputeOperationTypeToken(SimulationModifierDescriptor.ModifierOperation operation, StaticString propertyName, ref string operatorToken, ref string format, ref bool percent)
        {
            ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(propertyName);
            percent |= extendedGuiElement != null && extendedGuiElement.TooltipElement != null && extendedGuiElement.TooltipElement.Percent;
            switch (operation)
            {
                case SimulationModifierDescriptor.ModifierOperation.Force:
                    operatorToken = "=";
                    format = percent ? PercentFormat : DefaultFormat;
                    return float.NaN;
                case SimulationModifierDescriptor.ModifierOperation.Subtraction:
                    operatorToken = "-";
                    format = percent ? PercentFormat : DefaultFormat;
                    return 0f;
                case SimulationModifierDescriptor.ModifierOperation.Multiplication:
                    operatorToken = "x";
                    format = DefaultFormat;
                    return 1f;
                case SimulationModifierDescriptor.ModifierOperation.Division:
                    operatorToken = "/";
                    format = DefaultFormat;
                    return 1f;
                case SimulationModifierDescriptor.ModifierOperation.Power:
                    operatorToken = "^";
                    format = DefaultFormat;
                    return 1f;
                case SimulationModifierDescriptor.ModifierOperation.Percent:
                    operatorToken = "+";
                    percent = true;
                    format = PercentFormat;
                    return 0f;
                default:
                    operatorToken = "+";
                    format = percent ? PercentFormat : DefaultFormat;
                    return 0f;
            }
        }

        /// <summary>
        /// Empty when the value changes nothing (it equals comparisonValue), so the line is dropped.
        /// </summary>
        protected string ComputeReadableFloat(float value, bool percent, string format, SimulationModifierDescriptor.ModifierOperation operation, float comparisonValue)
        {
            if (!float.IsNaN(comparisonValue) && Mathf.Approximately(value, comparisonValue))
            {
                return string.Empty;
            }

            if (string.IsNullOrEmpty(format))
            {
                format = percent ? PercentFormat : DefaultFormat;
            }

            string readable = value.ToString(format);
            return (readable == string.Empty) ? "0" : readable;
        }

        /// <summary>
        /// The symbol of the property, or its localized title when it has none.
        /// </summary>
        protected string ComputePropertySymbol(StaticString propertyName)
        {
            return Gui.GetSymbolString(propertyName, true, false);
        }

        /// <summary>
        /// The line written in place of a modifier on a property whose tooltip element gives an
        /// override text.
        /// </summary>
        protected virtual EffectDescription GetEffectOverride(SimulationDescriptor descriptor, GuiTooltipElement tooltipElement)
        {
            return new EffectDescription(AgeLocalizer.Instance.LocalizeString(tooltipElement.EffectOverride));
        }

        private EffectDescription ParseModifier(SimulationModifierDescriptor modifierDescriptor, ExtendedGuiElement extendedGuiElement, SimulationObject source, float valueMultiplier)
        {
            StaticString propertyName = modifierDescriptor.TargetPropertyName;
            if (!string.IsNullOrEmpty(modifierDescriptor.TooltipOverride))
            {
                return new EffectDescription(AgeLocalizer.Instance.LocalizeString(modifierDescriptor.TooltipOverride));
            }

            string operatorToken = string.Empty;
            string format = string.Empty;
            bool percent = false;
            float comparisonValue = this.ComputeOperationTypeToken(modifierDescriptor.Operation, propertyName, ref operatorToken, ref format, ref percent);

            EffectDescription effectDescription = new EffectDescription();
            effectDescription.TargetPropertyName = propertyName;
            effectDescription.Symbol = this.ComputePropertySymbol(propertyName);
            effectDescription.ValueFormat = format;

            float value = 0f;
            int referenceHandle = 0;
            SingleSimulationModifierDescriptor single = modifierDescriptor as SingleSimulationModifierDescriptor;
            BinarySimulationModifierDescriptor binary = modifierDescriptor as BinarySimulationModifierDescriptor;
            CountSimulationModifierDescriptor count = modifierDescriptor as CountSimulationModifierDescriptor;
            if (single != null)
            {
                value = single.IsValueFloat ? single.ValueAsFloat : 1f;
                referenceHandle = single.ValueAsStaticStringHandle;
            }
            else if (binary != null)
            {
                // A number times a property reads "value per property".
                value = binary.IsLeftValueFloat ? binary.LeftValueAsFloat : (binary.IsRightValueFloat ? binary.RightValueAsFloat : 1f);
                int leftHandle = binary.LeftValueAsStaticStringHandle;
                int rightHandle = binary.RightValueAsStaticStringHandle;
                if (leftHandle == 0 && rightHandle == 0)
                {
                    value = binary.ComputeValue(null, null, null);
                }
                else if (source != null)
                {
                    value = binary.ComputeValue(source, source, SimulationPropertyRefreshContext.GetContext(-1));
                }
                else
                {
                    referenceHandle = (leftHandle != 0 && rightHandle != 0) ? leftHandle : 0;
                    int perHandle = (rightHandle != 0) ? rightHandle : leftHandle;
                    effectDescription.Per = this.ComputePropertySymbol(StaticString.GetStringFromHandle(perHandle));
                }
            }
            else if (count != null)
            {
                value = count.IsValueFloat ? count.ValueAsFloat : 1f;
                referenceHandle = count.ValueAsStaticStringHandle;
                effectDescription.Per = this.ComputePathTarget(count.CountPath);
            }

            if (referenceHandle != 0)
            {
                StaticString referencedProperty = StaticString.GetStringFromHandle(referenceHandle);
                if (source != null)
                {
                    value = source.GetPropertyValue(referencedProperty);
                    referenceHandle = 0;
                }
                else
                {
                    // Without an object to read it on, the value is the property itself.
                    effectDescription.Value = this.ComputePropertySymbol(referencedProperty);
                    effectDescription.ValueFloat = 1f;
                    effectDescription.Operator = operatorToken;
                    return effectDescription;
                }
            }

            value *= valueMultiplier;
            if (extendedGuiElement != null && extendedGuiElement.TooltipElement != null && extendedGuiElement.TooltipElement.Percent)
            {
                format = PercentFormat;
            }

            effectDescription.Value = this.ComputeReadableFloat(value, percent, format, modifierDescriptor.Operation, comparisonValue);
            if (string.IsNullOrEmpty(effectDescription.Value))
            {
                return null;
            }

            effectDescription.ValueFloat = value;
            // A negative number carries its own sign.
            effectDescription.Operator = (value < 0f && (operatorToken == "+" || operatorToken == "-")) ? string.Empty : operatorToken;
            return effectDescription;
        }

        private string ComputeOn(SimulationPath path, StaticString defaultClass, Tags ignoreContextTags, bool forceOn)
        {
            StaticString target = this.GetPathLastTag(path);
            if (StaticString.IsNullOrEmpty(target))
            {
                return null;
            }

            bool implicitTarget = target == defaultClass || (ignoreContextTags != null && ignoreContextTags.Contains(target));
            return (implicitTarget && !forceOn) ? null : this.ComputePathTarget(path);
        }

        private string ComputePathTarget(SimulationPath path)
        {
            StaticString target = this.GetPathLastTag(path);
            return StaticString.IsNullOrEmpty(target) ? null : Gui.GetSymbolString(target, false, true);
        }

        /// <summary>
        /// The first tag of the last token of the path, unless that token only climbs (".", "..",
        /// "...").
        /// </summary>
        private StaticString GetPathLastTag(SimulationPath path)
        {
            if (path == null || path.Length == 0)
            {
                return null;
            }

            PathTokens tokens = path[path.Length - 1];
            if (tokens == null || tokens.Length == 0)
            {
                return null;
            }

            int handle = tokens[0];
            if (handle == SimulationPath.RootHandle || handle == SimulationPath.FirstParentHandle || handle == SimulationPath.ParentHandle)
            {
                return null;
            }

            return StaticString.GetStringFromHandle(handle);
        }
    }
}
