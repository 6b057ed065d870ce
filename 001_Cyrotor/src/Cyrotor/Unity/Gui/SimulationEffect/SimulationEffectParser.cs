namespace Cyrotor.Unity.Gui.SimulationEffect
{
    using System.Collections.Generic;
    using System.Text;
    using Cyrotor.Path;
    using Cyrotor.Unity.Simulation;
    using Cyrotor.Unity.Simulation.SimulationModifierDescriptors;
    using UnityEngine;

    /// <summary>
    /// Turns the modifiers of a simulation descriptor into the tooltip lines that read them: one
    /// effect description a modifier, with its operator, readable value, the symbol of the
    /// property it changes, and what it applies on, per and where.
    /// </summary>
    public class SimulationEffectParser
    {
        /// <summary>
        /// A context tag: with it among the ignored context tags, modifiers hidden from tooltips
        /// are read as well.
        /// </summary>
        public static readonly StaticString IgnoreTooltipHidden = "IgnoreTooltipHidden";

        private const string DefaultFormat = "#####0.##";

        private const string PercentFormat = "#####0.#%";

        /// <summary>
        /// Descriptor types whose modifiers keep their own descriptor as their source in the
        /// lines that a subclass builds.
        /// </summary>
        protected List<StaticString> LocalDescriptorTypeException = new List<StaticString>();

        /// <summary>
        /// Appends the lines of one descriptor. A descriptor whose tooltip element is marked
        /// Ignore adds nothing; one with an effect override adds that single line. A modifier
        /// hidden from tooltips is skipped, and so is one whose value leaves the property as it
        /// is. On names the class that the modifier's path reaches when it is not defaultClass, or
        /// always with forceOn. Values are read on source when they reference a property, on
        /// source as the modified object too when isContextTheSource; simplify keeps only the
        /// operator, value and symbol of each line.
        /// </summary>
        public void ParseSimulationDescriptor(SimulationDescriptor descriptor, ref List<EffectDescription> effectDescriptions, StaticString defaultClass, Tags ignoreContextTags = null, bool simplify = false, SimulationObject source = null, bool isContextTheSource = true, bool forceOn = false, int duration = 0, float valueMultiplier = 1f)
        {
            if (descriptor == null)
            {
                return;
            }

            if (effectDescriptions == null)
            {
                effectDescriptions = new List<EffectDescription>();
            }

            ExtendedGuiElement descriptorElement = Gui.GetExtendedGuiElement(descriptor.Name);
            if (descriptorElement != null && descriptorElement.TooltipElement != null)
            {
                if (descriptorElement.TooltipElement.Ignore)
                {
                    return;
                }

                if (!string.IsNullOrEmpty(descriptorElement.TooltipElement.EffectOverride))
                {
                    effectDescriptions.Add(this.GetEffectOverride(descriptor, descriptorElement.TooltipElement));
                    return;
                }
            }

            if (descriptor.SimulationModifierDescriptors == null)
            {
                return;
            }

            bool showHidden = ignoreContextTags != null && ignoreContextTags.Contains(SimulationEffectParser.IgnoreTooltipHidden);
            for (int i = 0; i < descriptor.SimulationModifierDescriptors.Length; i++)
            {
                SimulationModifierDescriptor modifierDescriptor = descriptor.SimulationModifierDescriptors[i];
                if (modifierDescriptor == null || (modifierDescriptor.TooltipHidden && !showHidden))
                {
                    continue;
                }

                EffectDescription effectDescription = this.ParseModifier(modifierDescriptor, defaultClass, ignoreContextTags, source, isContextTheSource, forceOn, valueMultiplier);
                if (effectDescription == null)
                {
                    continue;
                }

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
        /// The line of a descriptor whose tooltip element overrides its effects.
        /// </summary>
        protected virtual EffectDescription GetEffectOverride(SimulationDescriptor descriptor, GuiTooltipElement tooltipElement)
        {
            return new EffectDescription(AgeLocalizer.Instance.LocalizeString(tooltipElement.EffectOverride, null));
        }

        /// <summary>
        /// Gives the operator of an operation, the number format of the line and whether it reads
        /// as a percent (a Percent operation, or a property whose tooltip element asks for it).
        /// Returns the value that leaves the property unchanged: 0 for the additive operations, 1
        /// for the multiplicative ones, NaN for Force and Flat, which always change it.
        /// </summary>
        protected float ComputeOperationTypeToken(SimulationModifierDescriptor.ModifierOperation operation, StaticString propertyName, ref string operatorToken, ref string format, ref bool percent)
        {
            ExtendedGuiElement propertyElement = StaticString.IsNullOrEmpty(propertyName) ? null : Gui.GetExtendedGuiElement(propertyName);
            if (propertyElement != null && propertyElement.TooltipElement != null && propertyElement.TooltipElement.Percent)
            {
                percent = true;
            }

            float comparisonValue;
            switch (operation)
            {
                case SimulationModifierDescriptor.ModifierOperation.Subtraction:
                    operatorToken = "-";
                    comparisonValue = 0f;
                    break;
                case SimulationModifierDescriptor.ModifierOperation.Percent:
                    operatorToken = "+";
                    percent = true;
                    comparisonValue = 0f;
                    break;
                case SimulationModifierDescriptor.ModifierOperation.Multiplication:
                    operatorToken = "x";
                    comparisonValue = 1f;
                    break;
                case SimulationModifierDescriptor.ModifierOperation.Division:
                    operatorToken = "/";
                    comparisonValue = 1f;
                    break;
                case SimulationModifierDescriptor.ModifierOperation.Power:
                    operatorToken = "^";
                    comparisonValue = 1f;
                    break;
                case SimulationModifierDescriptor.ModifierOperation.Force:
                case SimulationModifierDescriptor.ModifierOperation.Flat:
                    operatorToken = "=";
                    comparisonValue = float.NaN;
                    break;
                default:
                    operatorToken = "+";
                    comparisonValue = 0f;
                    break;
            }

            format = percent ? SimulationEffectParser.PercentFormat : SimulationEffectParser.DefaultFormat;
            return comparisonValue;
        }

        /// <summary>
        /// The value as the line shows it, in format; empty when it equals comparisonValue, since
        /// such a modifier changes nothing. A format without a percent sign is given one when the
        /// line reads as a percent.
        /// </summary>
        protected string ComputeReadableFloat(float value, bool percent, string format, SimulationModifierDescriptor.ModifierOperation operation, float comparisonValue)
        {
            if (!float.IsNaN(comparisonValue) && Mathf.Approximately(value, comparisonValue))
            {
                return string.Empty;
            }

            if (string.IsNullOrEmpty(format))
            {
                format = percent ? SimulationEffectParser.PercentFormat : SimulationEffectParser.DefaultFormat;
            }
            else if (percent && !format.Contains("%"))
            {
                format += "%";
            }

            return value.ToString(format);
        }

        /// <summary>
        /// The coloured symbol of a property, or its localized title when it has none.
        /// </summary>
        protected string ComputePropertySymbol(StaticString propertyName)
        {
            if (StaticString.IsNullOrEmpty(propertyName))
            {
                return string.Empty;
            }

            return Gui.GetSymbolString(propertyName, true, false);
        }

        private EffectDescription ParseModifier(SimulationModifierDescriptor modifierDescriptor, StaticString defaultClass, Tags ignoreContextTags, SimulationObject source, bool isContextTheSource, bool forceOn, float valueMultiplier)
        {
            if (!string.IsNullOrEmpty(modifierDescriptor.TooltipOverride))
            {
                return new EffectDescription(AgeLocalizer.Instance.LocalizeString(modifierDescriptor.TooltipOverride, null));
            }

            StaticString propertyName = modifierDescriptor.TargetPropertyName;
            ExtendedGuiElement propertyElement = StaticString.IsNullOrEmpty(propertyName) ? null : Gui.GetExtendedGuiElement(propertyName);
            if (propertyElement != null && propertyElement.TooltipElement != null && propertyElement.TooltipElement.Ignore)
            {
                return null;
            }

            EffectDescription effectDescription = new EffectDescription();
            string operatorToken = string.Empty;
            string format = string.Empty;
            bool percent = false;
            float comparisonValue = this.ComputeOperationTypeToken(modifierDescriptor.Operation, propertyName, ref operatorToken, ref format, ref percent);

            // A value that a property gives can only be read with the object holding the
            // descriptor; without it, the line names that property instead.
            float value;
            string valueText;
            string perText;
            SimulationObject context = isContextTheSource ? source : null;
            if (!this.TryComputeValue(modifierDescriptor, context, source, out value, out valueText, out perText))
            {
                effectDescription.Value = valueText;
            }
            else
            {
                value *= valueMultiplier;
                effectDescription.Value = this.ComputeReadableFloat(value, percent, format, modifierDescriptor.Operation, comparisonValue);
                if (string.IsNullOrEmpty(effectDescription.Value))
                {
                    return null;
                }
            }

            // The number carries its own minus sign for the additive operations.
            if (value < 0f && (modifierDescriptor.Operation == SimulationModifierDescriptor.ModifierOperation.Addition || modifierDescriptor.Operation == SimulationModifierDescriptor.ModifierOperation.Percent))
            {
                operatorToken = string.Empty;
            }

            effectDescription.Operator = operatorToken;
            effectDescription.ValueFloat = value;
            effectDescription.ValueFormat = format;
            effectDescription.Symbol = this.ComputePropertySymbol(propertyName);
            effectDescription.TargetPropertyName = propertyName;
            effectDescription.Per = perText;

            SimulationPath path = modifierDescriptor.Path;
            if (path != null && path.Length > 0)
            {
                string where;
                StaticString className = SimulationEffectParser.ReadPathSegment(path[path.Length - 1], ignoreContextTags, out where);
                if (!StaticString.IsNullOrEmpty(className) && (forceOn || className != defaultClass))
                {
                    effectDescription.On = SimulationEffectParser.LocalizeTitle(className);
                }

                effectDescription.Where = where;
            }

            return effectDescription;
        }

        /// <summary>
        /// Computes the modifier's value; returns false when it needs a property that can't be
        /// read here, and then valueText names what gives it. perText names the property or the
        /// class that a value is multiplied by or counted over.
        /// </summary>
        private bool TryComputeValue(SimulationModifierDescriptor modifierDescriptor, SimulationObject context, SimulationObject source, out float value, out string valueText, out string perText)
        {
            value = 0f;
            valueText = string.Empty;
            perText = null;
            SimulationPropertyRefreshContext refreshContext = new SimulationPropertyRefreshContext(-1);

            SingleSimulationModifierDescriptor single = modifierDescriptor as SingleSimulationModifierDescriptor;
            if (single != null)
            {
                if (single.IsValueFloat || source != null)
                {
                    value = single.ComputeValue(context, source, refreshContext);
                    return true;
                }

                valueText = this.ComputePropertySymbol(StaticString.GetStringFromHandle(single.ValueAsStaticStringHandle));
                return false;
            }

            BinarySimulationModifierDescriptor binary = modifierDescriptor as BinarySimulationModifierDescriptor;
            if (binary != null)
            {
                if ((binary.IsLeftValueFloat && binary.IsRightValueFloat) || source != null)
                {
                    value = binary.ComputeValue(context, source, refreshContext);
                    return true;
                }

                // "2 per Population": the number is shown, the property it goes with is named.
                if (binary.IsLeftValueFloat || binary.IsRightValueFloat)
                {
                    value = binary.IsLeftValueFloat ? binary.LeftValueAsFloat : binary.RightValueAsFloat;
                    perText = this.ComputePropertySymbol(StaticString.GetStringFromHandle(binary.IsLeftValueFloat ? binary.RightValueAsStaticStringHandle : binary.LeftValueAsStaticStringHandle));
                    return true;
                }

                valueText = this.ComputePropertySymbol(StaticString.GetStringFromHandle(binary.LeftValueAsStaticStringHandle));
                perText = this.ComputePropertySymbol(StaticString.GetStringFromHandle(binary.RightValueAsStaticStringHandle));
                return false;
            }

            CountSimulationModifierDescriptor count = modifierDescriptor as CountSimulationModifierDescriptor;
            if (count != null)
            {
                if (count.CountPath != null && count.CountPath.Length > 0)
                {
                    string where;
                    StaticString countedClass = SimulationEffectParser.ReadPathSegment(count.CountPath[count.CountPath.Length - 1], null, out where);
                    perText = StaticString.IsNullOrEmpty(countedClass) ? where : SimulationEffectParser.LocalizeTitle(countedClass);
                }

                if (count.IsValueFloat)
                {
                    value = count.ValueAsFloat;
                    return true;
                }

                valueText = this.ComputePropertySymbol(StaticString.GetStringFromHandle(count.ValueAsStaticStringHandle));
                return false;
            }

            if (source != null)
            {
                value = modifierDescriptor.ComputeValue(context, source, refreshContext);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the class that a path segment selects (its first token named Class..., not
        /// negated), and in where the localized titles of its other plain tokens that have a GUI
        /// element and are not among the ignored tags.
        /// </summary>
        private static StaticString ReadPathSegment(PathTokens tokens, Tags ignoredTags, out string where)
        {
            StaticString className = StaticString.Empty;
            StringBuilder whereBuilder = null;
            for (int j = 0; j < tokens.Length; j++)
            {
                int byteIndex = j >> 3;
                int bitIndex = j & 7;
                if (tokens.GetInvertedBit(bitIndex, byteIndex) || tokens.GetGlobalBit(bitIndex, byteIndex))
                {
                    continue;
                }

                StaticString token = StaticString.GetStringFromHandle(tokens[j]);
                if (tokens.GetClassBit(bitIndex, byteIndex))
                {
                    if (StaticString.IsNullOrEmpty(className))
                    {
                        className = token;
                    }

                    continue;
                }

                if ((ignoredTags != null && ignoredTags.Contains(token)) || Gui.GetGuiElement(token) == null)
                {
                    continue;
                }

                if (whereBuilder == null)
                {
                    whereBuilder = new StringBuilder();
                }
                else
                {
                    whereBuilder.Append(", ");
                }

                whereBuilder.Append(SimulationEffectParser.LocalizeTitle(token));
            }

            where = whereBuilder != null ? whereBuilder.ToString() : null;
            return className;
        }

        private static string LocalizeTitle(StaticString guiElementName)
        {
            return AgeLocalizer.Instance.LocalizeString(Gui.GetTitle(guiElementName), null);
        }
    }
}
