/*
 * Holds the fixed text keys and name constants for the advertisement-creation modal: four message
 * keys, three advertisement category definition names, three tradable section names and a resource
 * name prefix. The class adds no behaviour to its base modal window.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;

public class AdCreationModalWindow : GuiModalWindow
{
	public static readonly StaticString ResourceNeedLoc = "%AdCreationModalWindowResourceNeed";

	public static readonly StaticString ShipNeedLoc = "%AdCreationModalWindowShipNeed";

	public static readonly StaticString AnonymousEmpireLoc = "%AdCreationModalWindowAnonymousEmpire";

	public static readonly StaticString WarningLoc = "%AdCreationModalWindowReplacementWarningTitle";

	public static readonly StaticString StrategicAdDefinition = "AdvertisementCategoryResourceStrategic";

	public static readonly StaticString LuxuryAdDefinition = "AdvertisementCategoryResourceLuxury";

	public static readonly StaticString ShipAdDefinition = "AdvertisementCategoryShip";

	public static readonly StaticString StrategicSection = "TradableSectionResourceStrategic";

	public static readonly StaticString LuxurySection = "TradableSectionResourceLuxury";

	public static readonly StaticString ShipSection = "TradableSectionShip";

	/// <summary>
	/// A plain string rather than a StaticString like the other constants.
	/// </summary>
	public static readonly string AdvertisementResourcePrefix = "AdvertisementResource";

	/// <summary>
	/// Static initializers run in the order they appear, so both arrays must stay below the fields
	/// they copy or they would hold nulls. SectionNames and AdDefinitions use the same order
	/// (strategic, luxury, ship), so an index into one names the matching entry in the other.
	/// Reordering only one of them breaks that pairing.
	/// </summary>
	public static readonly StaticString[] SectionNames = new StaticString[]
	{
		AdCreationModalWindow.StrategicSection,
		AdCreationModalWindow.LuxurySection,
		AdCreationModalWindow.ShipSection
	};

	public static readonly StaticString[] AdDefinitions = new StaticString[]
	{
		AdCreationModalWindow.StrategicAdDefinition,
		AdCreationModalWindow.LuxuryAdDefinition,
		AdCreationModalWindow.ShipAdDefinition
	};
}
