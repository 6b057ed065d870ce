/*
 * Passes a ship design only when some module in its built module list has the name ModuleName,
 * compared as a StaticString. The first match ends the search, and an empty list fails.
 */
using Cyrotor;
using System.Collections.Generic;

public class QuestFilterShipDesignByModule
{
	public QuestFilterShipDesignByModule()
	{
	}

	[System.Xml.Serialization.XmlAttribute("ModuleName", DataType = "string", Namespace = "")]
	public string ModuleName
	{
		get;
		set;
	}

	public bool Check(ShipDesign shipDesign)
	{
		List<ModuleDefinition> moduleDefinitions = shipDesign.BuildModuleList();

		bool result = false;

		foreach(ModuleDefinition moduleDefinition in moduleDefinitions)
		{
			if(moduleDefinition.Name == (StaticString)this.ModuleName)
			{
				result = true;
				break;
			}
		}

		return result;
	}
}
