/*
 * Lists what an empire gains when a colonized star system is given up: a colonization ship line
 * and one line for each non-zero resource amount. The context must be the ColonizedStarSystem and
 * the target an IDecolonizationEffectsProvider. An outpost buyout refund, when it applies, is
 * folded into the money entry or added as a money line of its own. AppendResource builds the
 * newline-separated text.
 */
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;
using UnityEngine;

public class PanelFeatureDecolonizationEffects : GuiPanelFeature
{
	public AgePrimitiveLabel GainsLabel;

	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		ColonizedStarSystem colonizedStarSystem = context as ColonizedStarSystem;
		if (colonizedStarSystem == null)
		{
			this.FailAndHide("Expected ColonizedStarSystem as Context. Got {0}", new object[]
			{
				(context != null) ? context.GetType() : null
			});
			return;
		}
		IDecolonizationEffectsProvider decolonizationEffectsProvider = target as IDecolonizationEffectsProvider;
		if (decolonizationEffectsProvider == null)
		{
			this.FailAndHide("Expected IDecolonizationEffectsProvider as Context. Got {0}", new object[]
			{
				(target != null) ? target.GetType() : null
			});
			return;
		}
		string text = string.Empty;
		bool providesColonizationShip = decolonizationEffectsProvider.ProvidesColonizationShip(colonizedStarSystem);
		if (providesColonizationShip)
		{
			text += Gui.Localize("%PanelFeatureDecolonizationEffectsColonizationShip");
		}
		DepartmentOfTheInterior departmentOfTheInterior = colonizedStarSystem.Empire.GetAgency<DepartmentOfTheInterior>();
		bool canBuyOutposts = departmentOfTheInterior != null && departmentOfTheInterior.CanBuyOutposts;
		// The refund applies only when no colonization ship is given and the empire's interior
		// department allows buying outposts; otherwise it is 0.
		float outpostRefund = (providesColonizationShip || !canBuyOutposts) ? 0f : DepartmentOfTheTreasury.GetOutpostBuyoutRefound(null, colonizedStarSystem.Empire);
		Pair<StaticString, float>[] resources = decolonizationEffectsProvider.GetResources(colonizedStarSystem);
		if (resources != null)
		{
			for (int i = 0; i < resources.Length; i++)
			{
				StaticString first = resources[i].First;
				float second = resources[i].Second;
				// The refund is added to the first money entry and then zeroed so it counts once,
				// e.g. 50 money plus a refund of 20 shows 70.
				if (Mathf.Abs(outpostRefund) > float.Epsilon && first == DepartmentOfTheTreasury.Resources.EmpireMoney)
				{
					second += outpostRefund;
					outpostRefund = 0f;
				}
				this.AppendResource(first, second, ref text);
			}
		}
		// If no money entry took the refund, it becomes its own line here; a zeroed refund is
		// skipped by AppendResource.
		this.AppendResource(DepartmentOfTheTreasury.Resources.EmpireMoney, outpostRefund, ref text);
		this.GainsLabel.Text = text;
		base.AgeTransform.ArrangeChildren(true);
		// Children are arranged before the emptiness check, and the panel hides when no line was
		// written.
		if (string.IsNullOrEmpty(this.GainsLabel.Text))
		{
			base.AgeTransform.Visible = false;
		}
	}

	/// <summary>
	/// Appends "value symbol" for a resource, with a newline first when text already exists; values
	/// within float.Epsilon of zero are skipped.
	/// </summary>
	private void AppendResource(StaticString resource, float value, ref string result)
	{
		if (Mathf.Abs(value) > float.Epsilon)
		{
			if (!string.IsNullOrEmpty(result))
			{
				result += "\n";
			}
			result += value.ToString(0, false, false) + " " + Gui.GetSymbolString(resource, true, false);
		}
	}
}
