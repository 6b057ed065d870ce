/*
 * Shows the luxury that can boost the target's population for the player's empire. Each step can
 * hide the panel: no boostable provider, no population management service, no population of that
 * affinity, a population that can't be boosted, or no luxury for it. A null target is not an error
 * here; it only hides the panel.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;

public class PanelFeaturePopulationBooster : GuiPanelFeature
{
  public AgePrimitiveLabel LuxuryLabel;

  public override void Bind(string content, object target, object context)
  {
    base.Bind(content, target, context);
    IBoostablePopulationProvider boostablePopulationProvider = target as IBoostablePopulationProvider;
    if (boostablePopulationProvider == null)
    {
      this.AgeTransform.Visible = false;
    }
    else
    {
      IPopulationsManagementService populationsManagementService = Cyrotor.Unity.Framework.Services.GetService<IPopulationsManagementService>();
      if (populationsManagementService == null)
      {
        this.AgeTransform.Visible = false;
      }
      else
      {
        MajorEmpire playerEmpire = Gui.PlayerEmpire as MajorEmpire;
        DepartmentOfTheInterior departmentOfTheInterior = playerEmpire.GetAgency<DepartmentOfTheInterior>();
        Gui.AssertNotNull(departmentOfTheInterior);
        Population populationByAffinity = departmentOfTheInterior.GetPopulationByAffinity(boostablePopulationProvider.AffinityName);
        if (populationByAffinity == null || !populationByAffinity.CanBeBoosted)
        {
          this.AgeTransform.Visible = false;
        }
        else
        {
          StaticString populationLuxury = populationsManagementService.GetPopulationLuxury(populationByAffinity.Affinity);
          if (StaticString.IsNullOrEmpty(populationLuxury))
          {
            this.AgeTransform.Visible = false;
          }
          else
          {
            // The luxury state is compared as an integer: 1 or more shows the luxury's symbol, and
            // anything below 1 shows "?".
            this.LuxuryLabel.Text = (int) playerEmpire.GetLuxuryState(populationLuxury) >= 1 ? Gui.GetSymbolString(populationLuxury, true, false) : "?";
          }
        }
      }
    }
  }
}
