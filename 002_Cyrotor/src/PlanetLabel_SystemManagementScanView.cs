/*
 * Draws a planet label for a star system scan view. It shows a title whose underline bends toward
 * the planet, a ring of sectors sized in proportion to five planet property values, a value badge
 * outside each sector, a table of population trait synergies matched against the planet's tags,
 * and a status icon. Load builds the sector and miniature children and reads caption icons and
 * colours, and BindPlanet calls it the first time if needed. BindPlanet caches the planet's tags
 * in planetTags, RefreshSynergies reads them, and UnbindPlanet clears them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using UnityEngine;

public class PlanetLabel_SystemManagementScanView : PlanetLabel
{
	public static readonly StaticString ClientGuiElement = "StarSystemManagementScanViewWindow";
	public static readonly StaticString PlanetCaptionGroupName = "Planets";
	public static readonly StaticString ColonizedCaptionName = "Colonized";
	public static readonly StaticString ColonizableCaptionName = "Colonizable";
	public static readonly StaticString UncolonizableCaptionName = "Uncolonizable";
	/// <summary>
	/// Filled by the static constructor with five property names. Its length sets how many sectors
	/// and miniatures exist and the size of fidsiTmpValues, and its index order is the order of
	/// sectors around the ring.
	/// </summary>
	public static readonly StaticString[] PlanetFidsiProperties;
	public AgePrimitiveLabel PlanetTitle;
	public AgePrimitiveCurve PlanetTitleUnderline;
	public AgeTransform PlanetGroup;
	public AgeTransform FidsiSectorsGroup;
	public Transform FidsiSectorPrefab;
	public AgeTransform FidsiMiniaturesGroup;
	public Transform FidsiMiniaturePrefab;
	public AgeTransform PlanetStatusGroup;
	public AgePrimitiveImage PlanetStatusIcon;
	public AgeTransform SynergiesTable;
	public Transform SynergyItemPrefab;
	/// <summary>
	/// Set only at the end of Load, so BindPlanet runs Load just once per instance.
	/// </summary>
	private bool loaded;
	private Texture2D colonizableIcon;
	private Texture2D colonizedIcon;
	/// <summary>
	/// These defaults stay in effect when no matching caption item is found in Load.
	/// </summary>
	private Color colonizedColor = Color.white;
	private Color colonizableColor = Color.white;
	private Color uncolonizableColor = Color.red;
	public float UnderlineHorizontalMargin = 25f;
	public float CenteredPositionRange = 10f;
	private StarSystemManagementScanViewFidsiSector[] fidsiSectors;
	private ValueDuplet[] fidsiMiniatures;
	public float FidsiMiniatureMargin = 4f;
	/// <summary>
	/// Subtracted from the ring radius for Huge and Large planets, while
	/// FidsiMinitatureOuterDeltaRadius is added for every other size. Both are scaled by the
	/// current upscale factor.
	/// </summary>
	public float FidsiMiniatureInnerDeltaRadius = 24f;
	public float FidsiMinitatureOuterDeltaRadius = 16f;
	/// <summary>
	/// Reused on every refresh to avoid allocations; each pair holds a population's GUI definition
	/// and the matching trait tag's value.
	/// </summary>
	private List<Pair<GuiPopulationDefinition, StaticString>> tmpSynergies = new List<Pair<GuiPopulationDefinition, StaticString>>();
	private HashSet<StaticString> planetTags = new HashSet<StaticString>();
	/// <summary>
	/// The static constructor runs before instance field initializers, so this array always has one
	/// slot per property.
	/// </summary>
	private float[] fidsiTmpValues = new float[PlanetLabel_SystemManagementScanView.PlanetFidsiProperties.Length];

	public override void Load()
	{
		base.Load();
		// Children are reserved before the components are collected, so fidsiMiniatures[i] and
		// fidsiSectors[i] line up with PlanetFidsiProperties[i].
		FidsiMiniaturesGroup.ReserveChildren(PlanetLabel_SystemManagementScanView.PlanetFidsiProperties.Length, FidsiMiniaturePrefab, "Item");
		fidsiMiniatures = this.FidsiMiniaturesGroup.GetComponentsInChildren<ValueDuplet>();
		FidsiSectorsGroup.ReserveChildren(PlanetLabel_SystemManagementScanView.PlanetFidsiProperties.Length, FidsiSectorPrefab, "Item");
		fidsiSectors = FidsiSectorsGroup.GetComponentsInChildren<StarSystemManagementScanViewFidsiSector>();
		for (int i = 0; i < PlanetLabel_SystemManagementScanView.PlanetFidsiProperties.Length; i++)
		{
			// The element may be null, and then the sector and miniature fall back to gray.
			ExtendedGuiElement extendedGuiElement = Gui.GetExtendedGuiElement(PlanetLabel_SystemManagementScanView.PlanetFidsiProperties[i]);
			fidsiMiniatures[i].Symbol.Image = Gui.GetTexture(extendedGuiElement, Gui.ImageSize.Small, null);
			Color color = (extendedGuiElement != null) ? extendedGuiElement.Color : Color.gray;
			fidsiMiniatures[i].Symbol.TintColor = color;
			StarSystemManagementScanViewFidsiSector starSystemManagementScanViewFidsiSector = fidsiSectors[i];
			starSystemManagementScanViewFidsiSector.Color = color;
			// Sectors and miniatures start hidden with a zero minimum radius.
			// RefreshFidsiSectorsRadius and RefreshInitialFidsi later set their real geometry and
			// visibility.
			starSystemManagementScanViewFidsiSector.MinRadius = 0f;
			starSystemManagementScanViewFidsiSector.AgeTransform.Visible = false;
			fidsiMiniatures[i].AgeTransform.Visible = false;
		}
		ScanViewWindowGuiElement guiElement = Gui.GetGuiElement<ScanViewWindowGuiElement>(PlanetLabel_SystemManagementScanView.ClientGuiElement);
		if (guiElement != null)
		{
			// Array.Find returns the first caption group named Planets, or null when none matches.
			// In that case the icons stay unset and the default colours remain.
			ScanViewCaptionGroupGuiElement scanViewCaptionGroupGuiElement = System.Array.Find<ScanViewCaptionGroupGuiElement>(guiElement.ScanViewCaptionGroupGuiElements, (ScanViewCaptionGroupGuiElement obj) => obj.Name == PlanetLabel_SystemManagementScanView.PlanetCaptionGroupName);
			if (scanViewCaptionGroupGuiElement != null)
			{
				for (int j = 0; j < scanViewCaptionGroupGuiElement.ScanViewCaptionItemGuiElements.Length; j++)
				{
					ScanViewCaptionItemGuiElement scanViewCaptionItemGuiElement = scanViewCaptionGroupGuiElement.ScanViewCaptionItemGuiElements[j];
					if (scanViewCaptionItemGuiElement.Name == PlanetLabel_SystemManagementScanView.ColonizableCaptionName)
					{
						colonizableIcon = Gui.GetTexture(scanViewCaptionItemGuiElement, Gui.ImageSize.Small, null);
						colonizableColor = scanViewCaptionItemGuiElement.Color;
					}
					else if (scanViewCaptionItemGuiElement.Name == PlanetLabel_SystemManagementScanView.UncolonizableCaptionName)
					{
						colonizableIcon = Gui.GetTexture(scanViewCaptionItemGuiElement, Gui.ImageSize.Small, null);
						uncolonizableColor = scanViewCaptionItemGuiElement.Color;
					}
					else if (scanViewCaptionItemGuiElement.Name == PlanetLabel_SystemManagementScanView.ColonizedCaptionName)
					{
						colonizedIcon = Gui.GetTexture(scanViewCaptionItemGuiElement, Gui.ImageSize.Small, null);
						colonizedColor = scanViewCaptionItemGuiElement.Color;
					}
				}
			}
		}
		loaded = true;
	}

	public override void BindPlanet(Planet planet, float planetRadiusFactor)
	{
		if (!loaded)
		{
			// Loading is deferred to the first bind, so a label that is never bound never builds
			// its children.
			Load();
		}
		base.BindPlanet(planet, planetRadiusFactor);
		PlanetTitle.Text = planet.LocalizedName;
		// Tags are read through this.Planet rather than the parameter, so this step comes after
		// the base call. The HashSet collapses duplicate tags.
		Tags tags = this.Planet.GetTags();
		for (int i = 0; i < tags.Length; i++)
		{
			planetTags.Add(tags[i]);
		}
	}

	public override void UnbindPlanet()
	{
		// Clearing here stops tags from a previous planet leaking into the next bind's synergy
		// matching.
		planetTags.Clear();
		tmpSynergies.Clear();
		base.UnbindPlanet();
	}

	protected override void OnBeginShow(bool instant)
	{
		// Modifiers are reset before the base show begins, then started with true in OnEndShow and
		// with false in OnBeginHide.
		PlanetGroup.ResetAllModifiers(true, false, true);
		base.OnBeginShow(instant);
	}

	protected override void OnEndShow()
	{
		base.OnEndShow();
		// Marks the label for refresh once it is fully shown.
		Dirty = true;
		PlanetGroup.StartAllModifiers(true, false);
	}

	protected override void OnBeginHide(bool instant)
	{
		base.OnBeginHide(instant);
		PlanetGroup.StartAllModifiers(false, false);
	}

	protected override void Refresh()
	{
		base.Refresh();
		// Runs first because it resizes and centres PlanetGroup, and the underline it draws reads
		// that group's position and size.
		this.RefreshFidsiSectorsRadius();
		this.RefreshInitialFidsi();
		this.RefreshSynergies();
		this.RefreshPlanetStatus();
	}

	private void RefreshUnderline()
	{
		// The underline sits on the bottom edge of the title.
		float y = PlanetTitle.AgeTransform.Y + PlanetTitle.AgeTransform.Height;
		Vector2 rightEnd = new Vector2(PlanetTitleUnderline.AgeTransform.Width - this.UnderlineHorizontalMargin * AgeUtils.CurrentUpscaleFactor(), y);
		Vector2 corner = new Vector2(this.UnderlineHorizontalMargin * AgeUtils.CurrentUpscaleFactor(), y);
		Vector2 planetCenter = new Vector2(PlanetGroup.X + PlanetGroup.Width * 0.5f, PlanetGroup.Y + PlanetGroup.Height * 0.5f);
		Vector2 towardPlanet = (planetCenter - corner).normalized;
		// The segment stops at the planet's rim instead of its centre. For example, with an
		// upscale factor of 1, corner (25,40), planet centre (125,40) and radius 30, the distance
		// is 100 and the length is 70. That puts the third point at (95,40).
		float lengthToEdge = Vector2.Distance(planetCenter, corner) - base.planetRadius;
		Vector2 planetEdge = corner + lengthToEdge * towardPlanet;
		PlanetTitleUnderline.SetPointPositionAt(0, rightEnd);
		PlanetTitleUnderline.SetPointPositionAt(1, corner);
		PlanetTitleUnderline.SetPointPositionAt(2, planetEdge);
	}

	private void RefreshFidsiSectorsRadius()
	{
		this.PlanetGroup.Height = base.planetRadius * 2f;
		this.PlanetGroup.Width = base.planetRadius * 2f;
		this.PlanetGroup.CenterOnParentHorizontally();
		this.PlanetGroup.CenterOnParentVertically();
		this.RefreshUnderline();
		// The minimum radius is a ratio of heights. For example, a status group 60 high inside a
		// sector group 200 high gives 0.3 for every sector.
		float minRadius = this.PlanetStatusGroup.Height / this.FidsiSectorsGroup.Height;
		for (int i = 0; i < this.fidsiSectors.Length; i++)
		{
			this.fidsiSectors[i].MinRadius = minRadius;
		}
	}

	private void RefreshInitialFidsi()
	{
		float totalYield = 0f;
		int propertyCount = PlanetLabel_SystemManagementScanView.PlanetFidsiProperties.Length;
		System.Array.Clear(this.fidsiTmpValues, 0, this.fidsiTmpValues.Length);
		for (int i = 0; i < propertyCount; i++)
		{
			// Each raw value is stored and summed, and the total is used below to turn values into
			// angles.
			float fidsiValue = base.Planet.SimulationObject.GetPropertyValue(PlanetLabel_SystemManagementScanView.PlanetFidsiProperties[i]);
			this.fidsiTmpValues[i] = fidsiValue;
			totalYield += fidsiValue;
		}
		float ringRadius = this.FidsiSectorsGroup.Width * 0.5f;
		bool isLargePlanet = base.Planet.Size == global::Planet.PlanetSizeHuge || base.Planet.Size == global::Planet.PlanetSizeLarge;
		// For example, with a ring width of 200 and an upscale factor of 1, a small planet gets
		// 100 + 16 = 116, while a Large or Huge one gets 100 - 24 = 76.
		ringRadius += ((!isLargePlanet) ? 1 : -1) * (float)((!isLargePlanet) ? this.FidsiMinitatureOuterDeltaRadius : this.FidsiMiniatureInnerDeltaRadius) * AgeUtils.CurrentUpscaleFactor();
		float cumulativeAngle = 0f;
		for (int j = 0; j < propertyCount; j++)
		{
			StarSystemManagementScanViewFidsiSector starSystemManagementScanViewFidsiSector = this.fidsiSectors[j];
			ValueDuplet valueDuplet = this.fidsiMiniatures[j];
			float startAngle = cumulativeAngle;
			// Each sector spans its share of 360 degrees. With values 10, 30 and 60 and the rest
			// zero, the total is 100, so the sectors run 0 to 36, 36 to 144 and 144 to 360.
			cumulativeAngle += this.fidsiTmpValues[j] / totalYield * 360f;
			float endAngle = cumulativeAngle;
			starSystemManagementScanViewFidsiSector.Refresh(startAngle, endAngle);
			AgeTransform ageTransform = valueDuplet.AgeTransform;
			// The miniature's visibility follows whatever visibility the sector has after its
			// Refresh call.
			ageTransform.Visible = starSystemManagementScanViewFidsiSector.AgeTransform.Visible;
			if (ageTransform.Visible)
			{
				valueDuplet.Value.Text = this.fidsiTmpValues[j].ToString(0, false, false);
				// Children are arranged before the badge's Width and Height are read below to
				// centre it.
				ageTransform.ArrangeChildren(false);
				// The sector's middle angle is shifted by -90 degrees before the trigonometry. A
				// middle of 0 gives offsetX = 0 and offsetY = miniatureRadius, placing the miniature at Y =
				// centre - miniatureRadius. A middle of 90 gives X = centre + miniatureRadius.
				float middleAngle = (startAngle + endAngle) * 0.5f - 90f;
				// Converts degrees to radians.
				float middleRadians = middleAngle * 0.017453292f;
				float miniatureRadius = ringRadius + this.FidsiMiniatureMargin;
				float offsetX = miniatureRadius * Mathf.Cos(-middleRadians);
				float offsetY = miniatureRadius * Mathf.Sin(-middleRadians);
				// This places the badge's centre on a circle one margin outside the ring. The next
				// two lines subtract half its size because X and Y address its corner.
				ageTransform.X = this.FidsiMiniaturesGroup.Width * 0.5f + offsetX;
				ageTransform.Y = this.FidsiMiniaturesGroup.Height * 0.5f - offsetY;
				ageTransform.X -= ageTransform.Width * 0.5f;
				ageTransform.Y -= ageTransform.Height * 0.5f;
			}
		}
	}

	private void RefreshSynergies()
	{
		this.tmpSynergies.Clear();
		// Without a department the list stays empty and the table is hidden.
		if (this.DepartmentOfTheInterior != null)
		{
			foreach (KeyValuePair<StaticString, Population> keyValuePair in this.DepartmentOfTheInterior.PopulationsByAffinity)
			{
				PopulationDefinition populationDefinition = keyValuePair.Value.PopulationDefinition;
				// Every trait tag whose Key is among the planet's tags adds one entry. A
				// population can therefore contribute several entries, one for each match.
				foreach (PopulationTrait populationTrait in populationDefinition.GetTraits(true))
				{
					for (int j = 0; j < populationTrait.Tags.Count; j++)
					{
						if (this.planetTags.Contains(populationTrait.Tags[j].Key))
						{
							GuiPopulationDefinition guiPopulationDefinition = Gui.GuiWrapperProviderService.GetGuiPopulationDefinition(keyValuePair.Key);
							this.tmpSynergies.Add(new Pair<GuiPopulationDefinition, StaticString>(guiPopulationDefinition, populationTrait.Tags[j].Value));
						}
					}
				}
			}
		}
		// The table is resized to the match count before RefreshChildrenIList hands each child and
		// pair to RefreshSynergyIcons.
		this.SynergiesTable.ReserveChildren(this.tmpSynergies.Count, this.SynergyItemPrefab, "Item");
		this.SynergiesTable.Visible = (this.tmpSynergies.Count > 0);
		if (this.SynergiesTable.Visible)
		{
			this.SynergiesTable.RefreshChildrenIList<Pair<GuiPopulationDefinition, StaticString>>(this.tmpSynergies, new AgeTransform.RefreshTableItem<Pair<GuiPopulationDefinition, StaticString>>(this.RefreshSynergyIcons));
		}
	}

	private void RefreshSynergyIcons(AgeTransform child, Pair<GuiPopulationDefinition, StaticString> item, int index)
	{
		StarSystemManagementScanViewPopulationSynergyItem component = child.GetComponent<StarSystemManagementScanViewPopulationSynergyItem>();
		// First is the population's GUI definition and Second is the matched tag's value.
		component.Refresh(item.First, item.Second);
	}

	private void RefreshPlanetStatus()
	{
		bool isColonized = this.Planet.IsColonized;
		bool isColonizable = this.Planet.IsColonizable(Gui.PlayerEmpire, null);
		// The image is cleared first, and each branch below then sets it again.
		this.PlanetStatusIcon.Image = null;
		if (isColonized)
		{
			PlanetImprovementDefinition planetImprovementDefinition = null;
			ReadOnlyCollection<PlanetImprovement> planetImprovements = base.Planet.ColonizedPlanet.PlanetImprovements;
			// The loop takes the first improvement whose subcategory is not the resource extractor
			// one. When every improvement is an extractor, or there are none, the generic
			// colonized icon and colour are used.
			for (int i = 0; i < planetImprovements.Count; i++)
			{
				PlanetImprovementDefinition improvementDefinition = planetImprovements[i].PlanetImprovementDefinition;
				if (improvementDefinition.SubCategory != PlanetImprovementDefinition.ResourceExtractorSubCategory)
				{
					planetImprovementDefinition = improvementDefinition;
					break;
				}
			}
			if (planetImprovementDefinition != null)
			{
				this.PlanetStatusIcon.Image = Gui.GetTexture(planetImprovementDefinition.Name, Gui.ImageSize.Medium, null);
				this.PlanetStatusIcon.TintColor = Gui.GetColor(planetImprovementDefinition.Name, false);
			}
			else
			{
				this.PlanetStatusIcon.Image = this.colonizedIcon;
				this.PlanetStatusIcon.TintColor = this.colonizedColor;
			}
		}
		else
		{
			this.PlanetStatusIcon.Image = this.colonizableIcon;
			// Planets that are not colonized share one icon, and only the tint tells colonizable
			// from uncolonizable.
			this.PlanetStatusIcon.TintColor = ((!isColonizable) ? this.uncolonizableColor : this.colonizableColor);
		}
	}

	static PlanetLabel_SystemManagementScanView()
	{
		// The order here is food, industry, dust, science, prestige, which fixes the order of
		// sectors and badges around the ring.
		StaticString[] planetFidsiProperties = new StaticString[5];
		planetFidsiProperties[0] = SimulationProperties.Planet.PlanetRawFood;
		planetFidsiProperties[1] = SimulationProperties.Planet.PlanetRawIndustry;
		planetFidsiProperties[2] = SimulationProperties.Planet.PlanetRawDust;
		planetFidsiProperties[3] = SimulationProperties.Planet.PlanetRawScience;
		planetFidsiProperties[4] = SimulationProperties.Planet.PlanetRawPrestige;
		PlanetLabel_SystemManagementScanView.PlanetFidsiProperties = planetFidsiProperties;
	}
}
