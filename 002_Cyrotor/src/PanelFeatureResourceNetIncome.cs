/*
 * Shows one resource's net income on a simulation object. Bind resolves a GuiResource from the
 * target, reads the matching Net property from the context, and writes it with the resource's
 * symbol.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;

public class PanelFeatureResourceNetIncome : GuiPanelFeature
{
	public AgePrimitiveLabel NetIncomeLabel;

	public PanelFeatureResourceNetIncome()
	{
	}

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		if (target == null)
		{
			this.FailAndHide("Target is null.", new object[0]);
			return;
		}
		// The resource comes from a GuiIngredient first, then a GuiSalableResource, then the
		// target itself as a GuiResource. If none yields one, the panel hides quietly instead of
		// failing.
		GuiResource guiResource = null;
		GuiIngredient guiIngredient = this.target as GuiIngredient;
		if (guiIngredient != null)
		{
			guiResource = guiIngredient.GuiResource;
		}
		if (guiResource == null)
		{
			GuiSalableResource guiSalableResource = this.target as GuiSalableResource;
			if (guiSalableResource != null)
			{
				guiResource = guiSalableResource.GuiResource;
			}
		}
		if (guiResource == null)
		{
			guiResource = this.target as GuiResource;
		}
		if (guiResource == null)
		{
			base.AgeTransform.Visible = false;
			return;
		}
		SimulationObject simulationObject = null;
		// The context may be a SimulationObjectWrapper or a bare SimulationObject; anything else
		// fails.
		SimulationObjectWrapper simulationObjectWrapper = context as SimulationObjectWrapper;
		if (simulationObjectWrapper != null)
		{
			simulationObject = simulationObjectWrapper.SimulationObject;
		}
		if (simulationObject == null)
		{
			simulationObject = context as SimulationObject;
		}
		if (simulationObject == null)
		{
			this.FailAndHide("Context '{0}' is not a SimulationObject.", new object[] { this.context });
			return;
		}
		// The property name is "Net" followed by the resource name, so a resource named Foo reads
		// NetFoo.
		float netIncome = simulationObject.GetPropertyValue(string.Format("Net{0}", guiResource.Name));
		this.NetIncomeLabel.Text = string.Format("{0} {1}", netIncome.ToString(1, false, true), Gui.GetSymbolString(guiResource.Name, true, false));
	}
}
