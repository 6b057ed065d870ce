/*
 * Turns an automated-fleet-lost event into notification text that names the game node, the
 * instigator and what was lost. Bind checks the event type and then fills Loss in one of two ways.
 * It uses the fleet's growth stock value, or, when that stock is empty, the crew counts per
 * affinity summed over every ship. GetTitle and GetDescription pass node name, instigator and Loss
 * into the localized element templates. SerializeAttributes writes Loss and reads it back, so a
 * restored notification keeps its text.
 */
using Cyrotor.Extensions;
using Cyrotor.Serialization;
using Cyrotor.Unity.Gui;

public class NotificationAutomatedFleetLost : NotificationOnGameNode
{
	public NotificationAutomatedFleetLost()
	{
		this.NotificationWindow = Gui.GuiService.GetWindow<InformationNotificationWindow>(true);
		Gui.AssertNotNull(base.NotificationWindow);
	}

	public string Loss { get; private set; }

	public override bool Bind(Cyrotor.Unity.Event.GameEvent gameEvent)
	{
		if (!base.Bind(gameEvent))
		{
			return false;
		}
		EventAutomatedFleetLost eventAutomatedFleetLost = gameEvent as EventAutomatedFleetLost;
		if (eventAutomatedFleetLost == null)
		{
			Game.LogError("The event must be an AutomatedFleetLost event.", new object[0]);
			return false;
		}
		Fleet fleet = eventAutomatedFleetLost.Fleet;
		float automatedShipGrowthStock = fleet.GetPropertyValue(SimulationProperties.Fleet.AutomatedShipGrowthStock);
		// A stock at or below float.Epsilon counts as empty, so the loss is reported as the
		// population carried on board instead of the stock.
		if (automatedShipGrowthStock <= float.Epsilon)
		{
			// Counts are summed per Affinity over all ships, e.g. two ships carrying 3 and 2 of
			// the same affinity give that key 5; ships with null PopulationOnBoard add nothing.
			System.Collections.Generic.Dictionary<Cyrotor.StaticString, int> dictionary = new System.Collections.Generic.Dictionary<Cyrotor.StaticString, int>();
			foreach (Ship ship in fleet.Ships)
			{
				if (ship.PopulationOnBoard != null)
				{
					for (int i = 0; i < ship.PopulationOnBoard.Length; i++)
					{
						if (dictionary.ContainsKey(ship.PopulationOnBoard[i].Affinity))
						{
							dictionary[ship.PopulationOnBoard[i].Affinity] += ship.PopulationOnBoard[i].Count;
						}
						else
						{
							dictionary[ship.PopulationOnBoard[i].Affinity] = ship.PopulationOnBoard[i].Count;
						}
					}
				}
			}
			// Loss restarts empty so the separator check below works; an empty dictionary leaves
			// Loss as an empty string.
			this.Loss = string.Empty;
			foreach (System.Collections.Generic.KeyValuePair<Cyrotor.StaticString, int> resourceLoss in dictionary)
			{
				// The separator goes only between entries, so two affinities give "count symbol,
				// count symbol" with no trailing comma.
				if (!string.IsNullOrEmpty(this.Loss))
				{
					this.Loss += ", ";
				}
				this.Loss += string.Format("{0} {1}", resourceLoss.Value.ToString(), Gui.GetSymbolString(resourceLoss.Key, false, false));
			}
		}
		else
		{
			// The stock amount is formatted and followed by the food tag, so this branch shows a
			// single figure.
			this.Loss = string.Format("{0}[foodColored]", automatedShipGrowthStock.ToString(0, false, false));
		}
		return true;
	}

	public override string GetTitle()
	{
		Gui.AssertNotNull(base.GuiElement);
		// The templates receive the node name, the instigator text and Loss, in that order.
		return Gui.Localize(base.GuiElement.Title, new object[]
		{
			this.GameNode.LocalizedName,
			base.InstigatorToString,
			this.Loss
		});
	}

	public override string GetDescription()
	{
		Gui.AssertNotNull(base.GuiElement);
		return Gui.Localize(base.GuiElement.Description, new object[]
		{
			this.GameNode.LocalizedName,
			base.InstigatorToString,
			this.Loss
		});
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		this.Loss = serializer.SerializeAttribute<string>("Loss", this.Loss);
	}
}
