/*
 * Population enumerator bound to a Planet instead of a colonized planet, so it can also describe
 * uncolonized planets. For those it reads the counts from the Planet and uses an empty population
 * map. Drops and availability are limited to the player's own colonized planets.
 */
using UnityEngine;

public class PlanetPopulationEnumerator : PopulationEnumerator
{
    public virtual void Bind(Planet planet, GameObject client)
    {
        // The base receives Planet.ColonizedPlanet, which is null for an uncolonized planet.
        base.Bind(planet.ColonizedPlanet, client);
        this.Planet = planet;
        this.ColonizedPlanet = this.Planet.ColonizedPlanet;
    }

    public override void Unbind()
    {
        this.Planet = null;
        this.ColonizedPlanet = null;
        base.Unbind();
    }

    public bool CanAcceptPopulationDrop()
    {
        // A drop is refused on an uncolonized planet, on the planet the population is being
        // dragged from, and on a planet of another empire. Otherwise the planet decides whether it
        // can welcome some of the transiting population.
        if (this.Planet.ColonizedPlanet == null || this.Planet.ColonizedPlanet == PopulationEnumerator.DragInfo.SourcePopulationOwner || this.Planet.ColonizedPlanet.Empire.Index != Gui.PlayerEmpire.Index)
        {
            return false;
        }

        return this.Planet.ColonizedPlanet.CanWelcomeSomeOfPopulation(PopulationEnumerator.DragInfo.TransitingPopulation);
    }

    protected override void Refresh()
    {
        // With HideUncolonized set, an uncolonized planet skips the refresh entirely.
        if (this.ColonizedPlanet == null && this.HideUncolonized)
        {
            return;
        }

        base.Refresh();
        if (this.ColonizedPlanet != null && this.ColonizedPlanet.ColonizedStarSystem != null)
        {
            // Population markers accept input only when the system allows population moves and the
            // client state is ready.
            this.PopMarkersContainer.Enable = (this.ColonizedPlanet.ColonizedStarSystem.CanMovePopulation && Gui.GuiGameWindowService.IsCurrentClientStateReady());
        }
    }

    protected override void GetPopulationOwnerData()
    {
        if (this.ColonizedPlanet != null)
        {
            base.GetPopulationOwnerData();
        }
        else
        {
            // Uncolonized case: counts come from the Planet itself, and the map is empty because
            // no population is assigned.
            this.populationCount = this.Planet.PopulationCount;
            this.populationMaxCount = this.Planet.MaxPopulation;
            this.populationBaseMaxCount = this.Planet.BaseMaxPopulation;
            this.populationMap = new System.Collections.Generic.Dictionary<global::Cyrotor.StaticString, Population>();
        }
    }

    protected override bool IsAvailable()
    {
        // Available only for a colonized planet that belongs to the player's empire.
        return base.IsAvailable() && this.Planet != null && this.Planet.ColonizedPlanet != null && this.Planet.ColonizedPlanet.Empire.Index == Gui.PlayerEmpire.Index;
    }

    protected Planet Planet { get; private set; }

    protected ColonizedPlanet ColonizedPlanet { get; private set; }
}
