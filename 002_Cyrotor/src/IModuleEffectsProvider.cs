/*
 * Exposes a module's category and its categorized descriptor effects, and looks up a property
 * value or a descriptor by name.
 */
using System.Collections.Generic;
using Cyrotor;

public interface IModuleEffectsProvider
{
	List<ModuleDefinition.DescriptorEffectProviderWithCategory> CategorizedSimulationDescriptors { get; }

	ModuleCategory ModuleCategory { get; }

	float GetPropertyValue(StaticString propertyName);

	bool HasDescriptor(StaticString descriptorName);
}
