/*
 * Draws one politics as a wedge of a radial diagram. Bind places a coloured sector, a wider
 * highlight sector, a base disk and an arrow around a centre angle, and routes hover to handlers
 * that tell the Client the politics name. Refresh reads how strongly this politics affects each
 * politics in a concrete GuiPopulation. It fans one disk per affected politics around the centre
 * angle and builds the tooltip text. Radii are fractions of half the widget's size, so 1 reaches
 * its edge and a non-square widget gives an ellipse.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Simulation;

using System.Collections.Generic;

using UnityEngine;

public class PoliticsFilterSector : GuiBehaviour
{
    public AgePrimitiveSector Sector;

    public AgePrimitiveSector HighlightSector;

    public PoliticsImpactDisk BasePoliticsDisk;

    public AgeTransform ImpactArrow;

    public AgeTransform PoliticsImpactContainer;

    public Transform PoliticsImpactDiskPrefab;

    public AgeTooltip Tooltip;

    public AgeControlDragAreaRadial HoverArea;

    /// <summary>
    /// Angular slot per impact disk, in degrees. Together with angleJitter it makes a 25-degree
    /// step between neighbouring disks. Bind's angleSpread parameter shadows this field, so the
    /// field affects only the impact-disk layout.
    /// </summary>
    private float angleSpread = 20f;

    private float angleJitter = 5f;

    private float centerAngle;

    /// <summary>
    /// Placement cursor: Refresh sets it, and each RefreshPoliticsImpactDisk call uses it and then
    /// advances it.
    /// </summary>
    private float currentAngle;

    private float impactRadius;

    private IGuiPopulation impactedPopulation;

    /// <summary>
    /// Intensity per affected politics. It is cleared on each Refresh and drives both the disk
    /// count and the tooltip.
    /// </summary>
    private Dictionary<GuiPolitics, float> effectIntensities = new Dictionary<GuiPolitics, float>();

    public GameObject Client { get; private set; }

    public GuiPolitics GuiPolitics { get; private set; }

    public void Bind(float angle, float angleSpread, GuiPolitics guiPolitics, float innerCircleRadius, float middleCircleRadius, float outerCircleRadius, GameObject client)
    {
        this.GuiPolitics = guiPolitics;
        this.Client = client;
        this.centerAngle = angle;
        // The sector is centred on the angle. For example, centre 90 with spread 60 spans 60 to
        // 120.
        this.Sector.MinAngle = this.centerAngle - 0.5f * angleSpread;
        this.Sector.MaxAngle = this.centerAngle + 0.5f * angleSpread;
        this.Sector.TintColor = this.GuiPolitics.Color;
        this.Sector.MinRadius = innerCircleRadius;
        this.Sector.MaxRadius = middleCircleRadius;
        this.HighlightSector.MinAngle = this.centerAngle - 0.5f * angleSpread;
        this.HighlightSector.MaxAngle = this.centerAngle + 0.5f * angleSpread;
        this.HighlightSector.MinRadius = innerCircleRadius;
        this.HighlightSector.MaxRadius = outerCircleRadius;
        // The base disk sits midway through the inner ring. For example, radii 0.4 and 0.6 give
        // 0.5.
        float diskRadius = 0.5f * (innerCircleRadius + middleCircleRadius);
        this.BasePoliticsDisk.Bind(this.GuiPolitics, 1f);
        float radiusX = diskRadius * this.AgeTransform.Width * 0.5f;
        float radiusY = diskRadius * this.AgeTransform.Height * 0.5f;
        float widgetCenterX = this.AgeTransform.Width * 0.5f;
        float widgetCenterY = this.AgeTransform.Height * 0.5f;
        // Angle 0 gives offsets (0, -radiusY) and angle 90 gives (+radiusX, 0). Using 90 minus the
        // angle, converted to radians by the 0.017453292 factor, makes angles grow from the
        // minus-Y direction toward plus X.
        this.BasePoliticsDisk.AgeTransform.CenterX = widgetCenterX + radiusX * Mathf.Cos(0.017453292f * (90f - this.centerAngle));
        this.BasePoliticsDisk.AgeTransform.CenterY = widgetCenterY - radiusY * Mathf.Sin(0.017453292f * (90f - this.centerAngle));
        // The arrow sits 15 percent beyond the middle radius and is tilted to the centre angle.
        float arrowRadius = middleCircleRadius * 1.15f;
        radiusX = arrowRadius * this.AgeTransform.Width * 0.5f;
        radiusY = arrowRadius * this.AgeTransform.Height * 0.5f;
        this.ImpactArrow.CenterX = widgetCenterX + radiusX * Mathf.Cos(0.017453292f * (90f - this.centerAngle));
        this.ImpactArrow.CenterY = widgetCenterY - radiusY * Mathf.Sin(0.017453292f * (90f - this.centerAngle));
        this.ImpactArrow.TiltAngle = this.centerAngle;
        // Hover on the radial area calls this object's own OnMouseEnter and OnMouseLeave.
        this.HoverArea.OnMouseEnterMethod = "OnMouseEnter";
        this.HoverArea.OnMouseEnterObject = base.gameObject;
        this.HoverArea.OnMouseLeaveMethod = "OnMouseLeave";
        this.HoverArea.OnMouseLeaveObject = base.gameObject;
    }

    public void Refresh(IGuiPopulation guiPopulation, float middleCircleRadius, float outerCircleRadius)
    {
        // Impact disks sit midway between the middle and outer radii.
        this.impactRadius = 0.5f * (middleCircleRadius + outerCircleRadius);
        this.impactedPopulation = guiPopulation;
        this.effectIntensities.Clear();
        // Only a concrete GuiPopulation exposes the properties read here. Any other IGuiPopulation
        // leaves the dictionary empty, so no disks are drawn and the tooltip is empty.
        GuiPopulation concreteGuiPopulation = this.impactedPopulation as GuiPopulation;
        if (concreteGuiPopulation != null)
        {
            string format = string.Empty;
            foreach (GuiPolitics guiPolitics in Gui.GuiWrapperProviderService.GuiPolitics)
            {
                SimulationObjectWrapper population = concreteGuiPopulation.Population;
                // Property name built from this politics as source and each politics in turn as
                // target. Absent properties are skipped.
                format = string.Format(Population.PoliticsEffectsPropertiesFormat, this.GuiPolitics.Name, guiPolitics.Name);
                if (population.HasProperty(format))
                {
                    float effectIntensity = population.GetPropertyValue(format);
                    // A repeated key adds its intensity to the entry already stored.
                    if (!this.effectIntensities.ContainsKey(guiPolitics))
                    {
                        this.effectIntensities.Add(guiPolitics, effectIntensity);
                    }
                    else
                    {
                        this.effectIntensities[guiPolitics] += effectIntensity;
                    }
                }
            }
        }
        // Total arc is (n - 1) steps of 25 degrees, and the fan is centred on the centre angle.
        // For example, three entries give 50 degrees, so disks land at centre -25, centre and
        // centre +25. One entry sits exactly at the centre.
        float totalArc = angleJitter * (effectIntensities.Count - 1) + angleSpread * (effectIntensities.Count - 1);
        this.currentAngle = this.centerAngle - 0.5f * totalArc;
        this.PoliticsImpactContainer.ReserveChildren(this.effectIntensities.Count, this.PoliticsImpactDiskPrefab, "Item");
        // RefreshPoliticsImpactDisk runs once per entry and advances currentAngle, so currentAngle
        // must be set before this call.
        this.PoliticsImpactContainer.RefreshChildrenIDictionary<GuiPolitics, float>(this.effectIntensities, new AgeTransform.RefreshTableItem<KeyValuePair<GuiPolitics, float>>(this.RefreshPoliticsImpactDisk));
        string tooltipText = string.Empty;
        if (this.effectIntensities.Count > 0)
        {
            // The base line is added only when this politics affects itself. Exact values of 1, 2
            // and 0.5 get fixed wording; any other value is shown to one decimal.
            if (this.effectIntensities.ContainsKey(this.GuiPolitics))
            {
                if (this.effectIntensities[this.GuiPolitics] == 1f)
                {
                    tooltipText = Gui.Localize("%PoliticalImpactBaseIdentical", this.GuiPolitics.Title, guiPopulation.Title, this.GuiPolitics.Title);
                }
                else if (this.effectIntensities[this.GuiPolitics] == 2f)
                {
                    tooltipText = Gui.Localize("%PoliticalImpactBaseDoubled", this.GuiPolitics.Title, guiPopulation.Title, this.GuiPolitics.Title);
                }
                else if (this.effectIntensities[this.GuiPolitics] == 0.5f)
                {
                    tooltipText = Gui.Localize("%PoliticalImpactBaseHalved", this.GuiPolitics.Title, guiPopulation.Title, this.GuiPolitics.Title);
                }
                else
                {
                    tooltipText = Gui.Localize("%PoliticalImpactBaseModified", new object[]
                    {
                        this.GuiPolitics.Title,
                        guiPopulation.Title,
                        this.effectIntensities[this.GuiPolitics].ToString(1, false, false),
                        this.GuiPolitics.Title
                    });
                }
            }
            // Every other affected politics appends its own line, using the same four-way wording.
            if (this.effectIntensities.Count > 1)
            {
                foreach (KeyValuePair<GuiPolitics, float> politicsIntensity in this.effectIntensities)
                {
                    if (politicsIntensity.Key != this.GuiPolitics)
                    {
                        tooltipText += "\n";
                        if (this.effectIntensities[politicsIntensity.Key] == 1f)
                        {
                            tooltipText += Gui.Localize("%PoliticalImpactAdditionalIdentical", guiPopulation.Title, politicsIntensity.Key.Title);
                        }
                        else if (this.effectIntensities[politicsIntensity.Key] == 2f)
                        {
                            tooltipText += Gui.Localize("%PoliticalImpactAdditionalDoubled", guiPopulation.Title, politicsIntensity.Key.Title);
                        }
                        else if (this.effectIntensities[politicsIntensity.Key] == 0.5f)
                        {
                            tooltipText += Gui.Localize("%PoliticalImpactAdditionalHalved", guiPopulation.Title, politicsIntensity.Key.Title);
                        }
                        else
                        {
                            tooltipText += Gui.Localize("%PoliticalImpactAdditionalModified", new object[]
                            {
                                guiPopulation.Title,
                                politicsIntensity.Value.ToString(1, false, false),
                                politicsIntensity.Key.Title
                            });
                        }
                    }
                }
            }
        }
        // The tooltip is empty when no intensities were found.
        this.Tooltip.Content = tooltipText;
    }

    public void Highlight(bool highlight)
    {
        // Highlighting only shows or hides the wider highlight sector.
        this.HighlightSector.AgeTransform.Visible = highlight;
    }

    /// <summary>
    /// Binds one impact disk and places it with the same polar maths as Bind, at impactRadius and
    /// currentAngle. It then steps the angle by angleSpread plus angleJitter.
    /// </summary>
    private void RefreshPoliticsImpactDisk(AgeTransform item, KeyValuePair<GuiPolitics, float> kvp, int index)
    {
        PoliticsImpactDisk component = item.GetComponent<PoliticsImpactDisk>();
        component.Bind(kvp.Key, kvp.Value);
        float radiusX = this.impactRadius * this.AgeTransform.Width * 0.5f;
        float radiusY = this.impactRadius * this.AgeTransform.Height * 0.5f;
        float widgetCenterX = this.AgeTransform.Width * 0.5f;
        float widgetCenterY = this.AgeTransform.Height * 0.5f;
        component.AgeTransform.CenterX = widgetCenterX + radiusX * Mathf.Cos(0.017453292f * (90f - this.currentAngle));
        component.AgeTransform.CenterY = widgetCenterY - radiusY * Mathf.Sin(0.017453292f * (90f - this.currentAngle));
        this.currentAngle += this.angleSpread + this.angleJitter;
    }

    /// <summary>
    /// Wired through HoverArea in Bind, and relies on Bind having set Client and GuiPolitics.
    /// </summary>
    private void OnMouseEnter(GameObject obj)
    {
        this.Client.SendMessage("OnPoliticsEnter", this.GuiPolitics.Name);
    }

    private void OnMouseLeave(GameObject obj)
    {
        this.Client.SendMessage("OnPoliticsLeave", this.GuiPolitics.Name);
    }
}
