/*
 * Lays population markers out on a ring, with separators between groups and a sector that shows
 * overpopulation. Each marker takes a 24 degree slot starting at -120 degrees. Separator lines are
 * pooled: every Refresh returns them all to the pool and then places new ones where the population
 * changes. The overpopulation sector spans the markers past the over-population threshold, and its
 * opacity grows with how far the count exceeds it. An icon placed just beyond the sector's end
 * carries a tooltip.
 */
using System.Collections.Generic;
using Cyrotor;
using UnityEngine;

    public class PlanetPopulationEnumeratorRadial : PlanetPopulationEnumerator
    {
        protected List<AgePrimitiveLineRadial> populationSeparators = new List<AgePrimitiveLineRadial>();
        protected Stack<AgePrimitiveLineRadial> populationSeparatorsPool = new Stack<AgePrimitiveLineRadial>();
        /// <summary>
        /// Default tint, replaced in Awake by the database colour when the GUI elements database
        /// exists.
        /// </summary>
        private Color overpopulationColor = new Color(224f, 98f, 54f, 255f);
        public Transform PopSeparatorPrefab;
        public AgeTransform PopSeparatorContainer;
        public AgePrimitiveSector OverPopulationSector;
        public AgePrimitiveImage OverPopulationIcon;
        public bool ShowSeparators;
        public float OverPopulationIconAngleDelta = 7f;
        public float OverPopulationSectorRadiusDelta = 0.02f;
        public float OverPopulationSectorWidth = 0.04f;
        public float OverPopulationMinAlpha = 100f;
        public float OverPopulationMaxAlpha = 220f;
        private static readonly StaticString OverPopulationDesc = "%PlanetLabelOverPopulationDescription";
        private static readonly StaticString OverPopulationDescPlural = "%PlanetLabelOverPopulationDescriptionPlural";
        public float PopMarkerStartRadius = 1.32f;
        public float PopMarkerEndRadius = 1.4f;

        protected override void Awake()
        {
            base.Awake();
            if (Gui.GuiElementsDatabase != null)
            {
                // Without the elements database, the default colour set on the field stays in use.
                this.overpopulationColor = Gui.GetColor("PlanetOverPopulation", false);
            }
        }

        protected override void Refresh()
        {
            base.Refresh();
            // All separators go back to the pool before any are placed, so repeated refreshes do
            // not accumulate lines.
            this.HideAllPopulationSeparators();
            
            if (this.ShowSeparators)
            {
                this.ShowPopulationSeparators();
            }

            this.RefreshOverpopulation();
        }

        protected override void ShowPopulationMarkers()
        {
            base.ShowPopulationMarkers();
            // Marker i gets median -120 + 24i, so five markers sit at -120, -96, -72, -48 and -24.
            // Width and radii are set before MedianAngle because its setter reads them.
            float medianAngle = -120f;
            for (int i = 0; i < this.populationMarkers.Count; i++)
            {
                PlanetPopulationMarkerRadial planetPopulationMarkerRadial = (PlanetPopulationMarkerRadial)this.populationMarkers[i];
                planetPopulationMarkerRadial.WidthAngle = 24f;
                planetPopulationMarkerRadial.StartRadius = this.PopMarkerStartRadius;
                planetPopulationMarkerRadial.EndRadius = this.PopMarkerEndRadius;
                planetPopulationMarkerRadial.MedianAngle = medianAngle;
                medianAngle += 24f;
            }
        }

        protected void ShowPopulationSeparators()
        {
            if (this.populationMarkers.Count == 0)
            {
                return;
            }

            PlanetPopulationMarkerRadial planetPopulationMarkerRadial = (PlanetPopulationMarkerRadial)this.populationMarkers[0];
            // One separator goes at the start of the first marker, then one at the start of each
            // marker whose GuiPopulation differs from the last group's. A closing separator
            // follows the last marker only if that marker has a population.
            this.ShowSeparatorAt(planetPopulationMarkerRadial.Sector.MinAngle);
            for (int i = 1; i < this.populationMarkers.Count; i++)
            {
                if (this.populationMarkers[i].GuiPopulation != planetPopulationMarkerRadial.GuiPopulation)
                {
                    planetPopulationMarkerRadial = (PlanetPopulationMarkerRadial)this.populationMarkers[i];
                    this.ShowSeparatorAt(planetPopulationMarkerRadial.Sector.MinAngle);
                }
            }

            if (this.populationMarkers[this.populationMarkers.Count - 1].GuiPopulation != null)
            {
                PlanetPopulationMarkerRadial lastMarker = (PlanetPopulationMarkerRadial)this.populationMarkers[this.populationMarkers.Count - 1];
                this.ShowSeparatorAt(lastMarker.Sector.MaxAngle);
            }
        }

        /// <summary>
        /// Reuses a pooled line when one is available and otherwise instantiates one from the
        /// prefab. Either way the line is tracked in populationSeparators so the next hide returns
        /// it to the pool.
        /// </summary>
        protected AgePrimitiveLineRadial RetrievePopulationSeparator()
        {
            AgePrimitiveLineRadial agePrimitiveLineRadial;
            if (this.populationSeparatorsPool.Count > 0)
            {
                agePrimitiveLineRadial = this.populationSeparatorsPool.Pop();
            }
            else
            {
                agePrimitiveLineRadial = this.PopSeparatorContainer.InstantiateChild<AgePrimitiveLineRadial>(this.PopSeparatorPrefab, "PlanetPopulationSeparator");
            }

            this.populationSeparators.Add(agePrimitiveLineRadial);
            return agePrimitiveLineRadial;
        }

        protected void ShowSeparatorAt(float angle)
        {
            AgePrimitiveLineRadial agePrimitiveLineRadial = this.RetrievePopulationSeparator();
            agePrimitiveLineRadial.AgeTransform.Visible = true;
            agePrimitiveLineRadial.Angle = angle;
        }

        protected void HideAllPopulationSeparators()
        {
            for (int i = 0; i < this.populationSeparators.Count; i++)
            {
                this.populationSeparators[i].AgeTransform.Visible = false;
                this.populationSeparatorsPool.Push(this.populationSeparators[i]);
            }

            this.populationSeparators.Clear();
        }

        private void RefreshOverpopulation()
        {
            // The sector shows only for a colonized planet whose system is in the Colony state and
            // is not an exploited system.
            bool isExploited = this.ColonizedPlanet != null && this.ColonizedPlanet.ColonizedStarSystem is ExploitedStarSystem;
            bool isColony = this.ColonizedPlanet != null && this.ColonizedPlanet.ColonizedStarSystem != null && this.ColonizedPlanet.ColonizedStarSystem.State == StarSystemState.Colony;
            if (this.OverPopulationSector != null)
            {
                this.OverPopulationSector.AgeTransform.Visible = (this.ColonizedPlanet != null && isColony && !isExploited);
                if (this.OverPopulationIcon != null)
                {
                    this.OverPopulationIcon.AgeTransform.Visible = this.OverPopulationSector.AgeTransform.Visible;
                }

                if (this.OverPopulationSector.AgeTransform.Visible)
                {
                    // The sector spans from the marker found for MaxPopulationUnderOverPopulation
                    // to the one found for MaxPopulation - 1. If either lookup fails, it stays
                    // visible with its previous geometry.
                    int largePopulation = this.ColonizedPlanet.MaxPopulationUnderOverPopulation;
                    int popMax = this.ColonizedPlanet.MaxPopulation;
                    PlanetPopulationMarkerRadial planetPopulationMarkerRadial = this.FindPopulationMarker(largePopulation) as PlanetPopulationMarkerRadial;
                    PlanetPopulationMarkerRadial popMaxMarker = this.FindPopulationMarker(popMax - 1) as PlanetPopulationMarkerRadial;
                    if (planetPopulationMarkerRadial != null && popMaxMarker != null)
                    {
                        this.OverPopulationSector.MinAngle = planetPopulationMarkerRadial.MinAngle;
                        this.OverPopulationSector.MaxAngle = popMaxMarker.MaxAngle;
                        // The sector sits just outside the start marker's outer radius, offset by
                        // OverPopulationSectorRadiusDelta, with thickness
                        // OverPopulationSectorWidth.
                        this.OverPopulationSector.MinRadius = planetPopulationMarkerRadial.EndRadius + this.OverPopulationSectorRadiusDelta;
                        this.OverPopulationSector.MaxRadius = this.OverPopulationSector.MinRadius + this.OverPopulationSectorWidth;
                        this.OverPopulationSector.TintColor = this.overpopulationColor;
                        float overpopulationRange = popMax - largePopulation;
                        float overpopulation = this.ColonizedPlanet.PopulationCount - largePopulation;
                        // Example: popMax 10, threshold 7 and count 8 give a range of 3, an
                        // overpopulation of 1 and a ratio of 0.333. The alpha is then (100 + 0.333
                        // * 120) / 255, about 0.55. A zero range gives a ratio of 0, and a count
                        // below the threshold is clamped to 0.
                        float fillRatio = (!Mathf.Approximately(overpopulationRange, 0f)) ? (overpopulation / overpopulationRange) : 0f;
                        fillRatio = Mathf.Max(0f, fillRatio);
                        this.OverPopulationSector.AgeTransform.Alpha = (this.OverPopulationMinAlpha + fillRatio * (this.OverPopulationMaxAlpha - this.OverPopulationMinAlpha)) / 255f;
                        if (this.OverPopulationIcon != null)
                        {
                            // The icon has only two levels: minimum alpha with no overpopulation
                            // and maximum alpha otherwise.
                            this.OverPopulationIcon.AgeTransform.Alpha = ((overpopulation <= float.Epsilon) ? this.OverPopulationMinAlpha : this.OverPopulationMaxAlpha) / 255f;
                            // The singular text is used only when the range is exactly one
                            // population.
                            StaticString message = (overpopulationRange != 1f) ? PlanetPopulationEnumeratorRadial.OverPopulationDescPlural : PlanetPopulationEnumeratorRadial.OverPopulationDesc;
                            this.OverPopulationIcon.AgeTransform.AgeTooltip.Content = Gui.Localize((string)message);
                            // The icon sits OverPopulationIconAngleDelta degrees past the sector's
                            // end, on a radius of half the sector height times the mean of its
                            // normalized radii. At angle 0, the lines below put the icon's centre
                            // at the sector's horizontal middle, with Y = H/2 - r for its centre.
                            float iconAngle = this.OverPopulationSector.MaxAngle + this.OverPopulationIconAngleDelta;
                            float iconAngleRadians = iconAngle * Mathf.Deg2Rad;
                            float iconRadius = this.OverPopulationSector.AgeTransform.Height * 0.5f * ((this.OverPopulationSector.MinRadius + this.OverPopulationSector.MaxRadius) * 0.5f);
                            float iconY = iconRadius * Mathf.Cos(-iconAngleRadians);
                            float iconX = iconRadius * Mathf.Sin(-iconAngleRadians);
                            iconY -= this.OverPopulationSector.AgeTransform.Height * 0.5f;
                            iconX -= this.OverPopulationSector.AgeTransform.Width * 0.5f;
                            this.OverPopulationIcon.AgeTransform.X = -iconX - this.OverPopulationIcon.AgeTransform.Width * 0.5f;
                            this.OverPopulationIcon.AgeTransform.Y = -iconY - this.OverPopulationIcon.AgeTransform.Height * 0.5f;
                            this.OverPopulationIcon.TintColor = this.overpopulationColor;
                        }
                    }
                }
            }
        }
    }
