/*
 * Construction for an expedition to a planet curiosity, whose construction context must be a
 * PlanetCuriosityExpeditionContext. Once bound, or after a game load, it listens to the
 * curiosity's StateChanged event, and any change before IsAlreadyCompleted is set makes the
 * empire's DepartmentOfIndustry cancel it. It also reports itself as about to be cancelled once
 * the curiosity is released.
 */
using Cyrotor.Unity.Simulation;
using System;

public class PlanetCuriosityExpeditionConstruction : Construction
{
  public PlanetCuriosityExpeditionConstruction(GameEntityGUID guid, IConstructible constructibleElement, SimulationObject context, ICostResolutionContext constructionContext)
    : base(guid, constructibleElement, context, constructionContext)
  {
    // The property casts ConstructionContext, so this checks that the base constructor received an
    // expedition context.
    Game.AssertNotNull((object) this.PlanetCuriosityExpeditionContext);
  }

  public PlanetCuriosityExpeditionConstruction()
  {
  }

  public PlanetCuriosityExpeditionContext PlanetCuriosityExpeditionContext
  {
    get
    {
      return this.ConstructionContext as PlanetCuriosityExpeditionContext;
    }
  }

  public bool IsAlreadyCompleted { get; set; }

  public override void Bind(SimulationObject context, ICostResolutionContext constructionContext)
  {
    base.Bind(context, constructionContext);
    Game.AssertNotNull((object) this.PlanetCuriosityExpeditionContext);
    this.PlanetCuriosityExpeditionContext.Curiosity.StateChanged += new EventHandler(this.Curiosity_StateChanged);
  }

  public override void Unbind()
  {
    if (this.PlanetCuriosityExpeditionContext != null && this.PlanetCuriosityExpeditionContext.Curiosity != null)
      this.PlanetCuriosityExpeditionContext.Curiosity.StateChanged -= new EventHandler(this.Curiosity_StateChanged);
    base.Unbind();
  }

  public override void OnLoadGame(Game game)
  {
    base.OnLoadGame(game);
    Game.AssertNotNull((object) this.PlanetCuriosityExpeditionContext);
    this.PlanetCuriosityExpeditionContext.Curiosity.StateChanged += new EventHandler(this.Curiosity_StateChanged);
  }

  public override bool WillBeCancelled()
  {
    if (base.WillBeCancelled())
      return true;
    Curiosity curiosity = this.PlanetCuriosityExpeditionContext.Curiosity;
    // A released curiosity counts as cancelled even when the base check passes.
    if (curiosity != null && curiosity.Released)
      return true;
    return false;
  }

  protected override void SubscribeToEvents()
  {
    Game.AssertNotNull((object) this.PlanetCuriosityExpeditionContext);
    // Only a curiosity controlled by a Planet gets the destruction subscription; any other
    // controller leaves planet null.
    this.planet = this.PlanetCuriosityExpeditionContext.Curiosity.CuriosityController as Planet;
    if (this.planet == null)
      return;
    this.planet.OnPlanetDestroyed += new EventHandler(this.Planet_OnPlanetDestroyedOrDecolonized);
  }

  private void Curiosity_StateChanged(object sender, EventArgs e)
  {
    // Once completed, later state changes no longer cancel the construction.
    if (this.IsAlreadyCompleted)
      return;
    Empire empire = this.ConstructionContext.Empire;
    Game.AssertNotNull((object) empire);
    DepartmentOfIndustry departmentOfIndustry = empire.GetAgency<DepartmentOfIndustry>();
    Game.AssertNotNull((object) departmentOfIndustry);
    // Cancellation goes through the client path and passes the context's colonized star system.
    departmentOfIndustry.ClientCancelConstruction(this, this.PlanetCuriosityExpeditionContext.ColonizedStarSystem);
  }
}
