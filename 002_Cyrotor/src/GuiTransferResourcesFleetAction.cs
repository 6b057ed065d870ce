/*
 * Exposes a fleet's lifeforce transfer figures to the fleet-action GUI: the fleet's maximum per
 * turn, and the current per-turn amount read from its NetLifeforce property.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation;

public class GuiTransferResourcesFleetAction : GuiEntityAction, IShipResourceTransferInfoProvider
{
	public GuiTransferResourcesFleetAction(Fleet fleet, EntityActionDefinition entityActionDefinition) : base(entityActionDefinition, GuiEntityAction.ActionCategory.CategoryFleetAction, null)
	{
		this.Fleet = fleet;
	}

	public Fleet Fleet { get; private set; }

	public float MaximumLifeforceTransferPerTurn
	{
		get
		{
			return this.Fleet.GetMaximumLifeforcePerTurn();
		}
	}

	public float LifeforceTransferPerTurn
	{
     get {
          return this.Fleet.GetPropertyValue(SimulationProperties.Fleet.NetLifeforce);   
     }
	}
}
