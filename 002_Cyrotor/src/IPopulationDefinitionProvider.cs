/// <summary>
/// Exposes one GuiPopulationDefinition through a read-only property.
/// </summary>
public interface IPopulationDefinitionProvider
{
	GuiPopulationDefinition GuiPopulationDefinition { get; }
}
