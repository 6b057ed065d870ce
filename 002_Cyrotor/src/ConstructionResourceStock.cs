/*
 * Pairs a resource property name with a float stock amount.
 */
using Cyrotor;

public class ConstructionResourceStock
{
  public ConstructionResourceStock(StaticString propertyName, float stock)
  {
    this.PropertyName = propertyName;
    this.Stock = stock;
  }

  public ConstructionResourceStock(StaticString propertyName, Cyrotor.Unity.Simulation.SimulationObject context)
  {
    this.PropertyName = propertyName;
    // Without a context or a matching resource definition, the given name is kept; Stock stays 0
    // in this constructor.
    if (context == null)
      return;
    ResourceDefinition resourceDefinition = ResourceDefinition.GetResourceDefinition(propertyName);
    if (resourceDefinition == null)
      return;
    this.PropertyName = resourceDefinition.GetName(context);
  }

  public StaticString PropertyName { get; private set; }

  public float Stock { get; set; }
}
