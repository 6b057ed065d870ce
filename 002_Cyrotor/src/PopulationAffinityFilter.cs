/*
 * Fills one population affinity row: its title, its head count, a major-population marker,
 * gene-hunter assimilation state and the population boost button. Bind resets the optional
 * markers, then two helpers fill the gene-hunter part and the boost part. Those helpers set
 * highlight targets, and Unbind unregisters them again. The toggle and boost callbacks send this
 * row to the client object that Bind stored. After Unbind clears that client, the callbacks do
 * nothing.
 */
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using UnityEngine;


public class PopulationAffinityFilter : GuiBehaviour
{
	public AgeControlToggle Toggle;

	public AgePrimitiveLabel AffinityLabel;

	public AgeTransform MajorIcon;

	public AgeTransform ReadyForAssimilationIcon;

	public AgeTransform PopulationGroup;

	public AgePrimitiveLabel PopulationCountLabel;

	public AgeTransform AssimilatedGroup;

	public GuiHighlightBaseTarget HighlightTarget;

	public GuiHighlightShapeTarget AssimilableHighlightTarget;

	public GuiHighlightBaseTarget BoostHighlightTarget;

	public AgeTransform PopulationBoostButton;

	public AgePrimitiveLabel PopulationBoostLabel;

	private GameObject client;

	public IGuiPopulation GuiPopulation
	{
		get;
		private set;
	}

	public void Bind(IGuiPopulation guiPopulation, Empire empire, GameObject client, int index)
	{
		// GuiPopulation must be set before BindGeneHunterSpecifics runs, because that method reads
		// this.GuiPopulation.AffinityName.
		this.GuiPopulation = guiPopulation;
		this.client = client;
		this.AffinityLabel.Text = this.GuiPopulation.GetFullTitle(true, true);
		int count = guiPopulation.GetCount();
		// A count of 0 hides the count group, but the label text is still written.
		this.PopulationGroup.Visible = (count > 0);
		this.PopulationCountLabel.Text = count.ToString();
		// Both icons are hidden first so that empires that are not gene hunters keep them off,
		// because only the gene-hunter branch turns them on.
		this.AssimilatedGroup.Visible = false;
		this.ReadyForAssimilationIcon.Visible = false;
		this.BindGeneHunterSpecifics(guiPopulation, empire);
		// Interface implementations other than GuiPopulation turn into null here, which sends
		// BindBoostSpecifics to its forbidden branch and hides the major icon.
		GuiPopulation concreteGuiPopulation = guiPopulation as GuiPopulation;
		this.BindBoostSpecifics(concreteGuiPopulation, empire);
		if (concreteGuiPopulation != null)
		{
			this.MajorIcon.Visible = concreteGuiPopulation.Population.IsMajorPopulation;
		}
		else
		{
			this.MajorIcon.Visible = false;
		}
		if (this.HighlightTarget != null)
		{
			// The highlight target is keyed by the row's position in the list.
			this.HighlightTarget.Specify(index.ToString());
		}
	}

	public void Unbind()
	{
		// Each target is unregistered only if it is currently registered.
		if (this.HighlightTarget != null && this.HighlightTarget.IsRegistered)
		{
			this.HighlightTarget.Unregister();
		}
		if (this.AssimilableHighlightTarget.IsRegistered)
		{
			this.AssimilableHighlightTarget.Unregister();
		}
		if (this.BoostHighlightTarget != null && this.BoostHighlightTarget.IsRegistered)
		{
			this.BoostHighlightTarget.Unregister();
		}
		this.GuiPopulation = null;
		this.client = null;
	}

	private void BindGeneHunterSpecifics(IGuiPopulation guiPopulation, Empire empire)
	{
		DepartmentOfTheInterior departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
		if (departmentOfTheInterior.IsGeneHunter())
		{
			this.AssimilatedGroup.Visible = guiPopulation.IsAssimilatedBy(empire);
			// The ready icon needs both conditions, while the Assimilable highlight below needs
			// only the first.
			this.ReadyForAssimilationIcon.Visible = (departmentOfTheInterior.CanAssimilatePopulation(guiPopulation.AffinityName) && departmentOfTheInterior.HasEnoughPopulationForAssimilation(guiPopulation.AffinityName));
			if (departmentOfTheInterior.CanAssimilatePopulation(this.GuiPopulation.AffinityName))
			{
				this.AssimilableHighlightTarget.Specify("Assimilable");
			}
		}
	}

	/// <summary>
	/// Sets the boost button's tooltip, enabled state and label, in this order of cases: a boost
	/// already running, no cost or no population, a missing luxury for major empires, and finally
	/// affordability.
	/// </summary>
	private void BindBoostSpecifics(GuiPopulation guiPopulation, Empire empire)
	{
		if (guiPopulation != null && guiPopulation.CanBeBoosted)
		{
			IPopulationsManagementService populationsManagementService = Services.GetService<IPopulationsManagementService>();
			Gui.AssertNotNull(populationsManagementService);
			PopulationBoost populationBoost = populationsManagementService.GetPopulationBoost(empire, guiPopulation.AffinityName);
			if (populationBoost != null)
			{
				this.PopulationBoostButton.AgeTooltip.Content = Gui.Localize("%PopulationBoostOngoingButtonDescription", new object[]
				{
					populationBoost.RemainingTurns
				});
				this.PopulationBoostButton.Enable = false;
				// While a boost runs, the label shows the remaining turns followed by the "[turn]"
				// tag.
				this.PopulationBoostLabel.Text = populationBoost.RemainingTurns + "[turn]";
			}
			else
			{
				MajorEmpire majorEmpire = empire as MajorEmpire;
				int count = guiPopulation.GetCount();
				this.PopulationBoostButton.AgeTooltip.Content = Gui.Localize("%PopulationBoostButtonDescription", new object[]
				{
					populationsManagementService.GetPopulationBoostDuration(empire)
				});
				ResourceStock populationBoostCost = populationsManagementService.GetPopulationBoostCost(empire, guiPopulation.AffinityName);
				// A null cost or an empty population disables the button and shows "-".
				if (populationBoostCost == null || count <= 0)
				{
					this.PopulationBoostButton.Enable = false;
					this.PopulationBoostLabel.Text = "-";
				}
				else if (majorEmpire != null && (int)majorEmpire.GetLuxuryState(populationBoostCost.ResourceName) < 1)
				{
					this.PopulationBoostButton.Enable = false;
					this.PopulationBoostLabel.Text = "?";
				}
				else
				{
					string costText = populationBoostCost.Stock.ToString(0, false, false) + Gui.GetSymbolString(populationBoostCost.ResourceName, true, false);
					DepartmentOfTheTreasury departmentOfTheTreasury = empire.GetAgency<DepartmentOfTheTreasury>();
					Gui.AssertNotNull(departmentOfTheTreasury);
					// The cost is passed as a negative transfer, so a cost of 5 checks whether 5
					// can be withdrawn.
					float amount = -populationBoostCost.Stock;
					if (departmentOfTheTreasury.IsTransferOfResourcePossible(empire, populationBoostCost.ResourceName, ref amount))
					{
						// Even when the boost is affordable, the button is enabled only while the
						// client state is ready.
						this.PopulationBoostButton.Enable = Gui.GuiGameWindowService.IsCurrentClientStateReady();
						this.PopulationBoostLabel.Text = costText;
					}
					else
					{
						this.PopulationBoostButton.Enable = false;
						// The failure text is built from the localized description already set
						// above, so the two lines must stay in this order.
						this.PopulationBoostButton.AgeTooltip.Content = Gui.FormatFailure(this.PopulationBoostButton.AgeTooltip.Content, FailureFlags.CannotAffordResourceCost, null, null, null);
						this.PopulationBoostLabel.Text = Gui.ColorizeText(costText, Gui.GetColor("UnaffordableCost", false));
					}
				}
			}
			if (this.BoostHighlightTarget != null)
			{
				// This runs in every boostable case, whatever the button state, keyed by affinity
				// name.
				this.BoostHighlightTarget.Specify(guiPopulation.AffinityName);
			}
		}
		else
		{
			// Here the tooltip receives the key string as it is, without localizing it.
			this.PopulationBoostButton.AgeTooltip.Content = "%PopulationBoostForbiddenButtonDescription";
			this.PopulationBoostButton.Enable = false;
			this.PopulationBoostLabel.Text = "-";
		}
	}

	private void OnSwitchCb(GameObject obj = null)
	{
		if (this.client != null)
		{
			this.client.SendMessage("OnTogglePopulationAffinityFilter", this);
		}
	}

	private void OnBoostCb(GameObject obj = null)
	{
		if (this.client != null)
		{
			this.client.SendMessage("OnClickBoostPopulationAffinityFilter", this);
			// After a boost click, the transform the cursor was over is cleared.
			AgeManager.Instance.OverrolledTransform = null;
		}
	}
}
