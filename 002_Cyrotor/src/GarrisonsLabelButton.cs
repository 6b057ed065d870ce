/*
 * Draws one lozenge that sums up one or more garrisons: ship count, chevrons for extra garrisons,
 * role icons, an empire tint, an idle pulse and a tooltip. Both Bind overloads replace the bound
 * list, clearing the old one through Unbind, and then call Refresh. Refresh recomputes every part
 * from the list. In group mode, the fleet-group tooltip is used even for a single garrison. A
 * click forwards this GameObject to OnActivateObject through SendMessage.
 */
using System.Collections.Generic;
using UnityEngine;
using Cyrotor.Unity.Session;
using Cyrotor.Unity.Framework;

public class GarrisonsLabelButton : GuiBehaviour
{
	#region Constants

	public static readonly Cyrotor.StaticString ShipRoleExploration = "ShipRoleExploration";
	public static readonly Cyrotor.StaticString ShipRoleColonizer = "ShipRoleColonizer";
	public static readonly Cyrotor.StaticString ShipRoleSuperColonizer = "ShipRoleSuperColonizer";
	public static readonly Cyrotor.StaticString DestructionModule = ModuleCategory.Destruction.ToString();

	#endregion

	#region Fields

	/// <summary>
	/// Bind(List) copies the caller's entries with AddRange, so later changes to the caller's list
	/// have no effect here until the next Bind.
	/// </summary>
	private List<Garrison> garrisons = new List<Garrison>();

	/// <summary>
	/// When true, the tooltip is always a GuiFleetGroup; the list overload always sets it.
	/// </summary>
	private bool forceGarrisonsGroup;

	#endregion

	#region GuiBehaviour Members 
	#endregion

	#region GarrisonsLabelButton  Members

	public AgeModifierSet PulseModifierSet;

	/// <summary>
	/// Upper bound on the chevrons drawn for garrisons beyond the first.
	/// </summary>
	public int MaxChevronsCount = 3;
	public AgePrimitiveLabel ShipCountLabel;
	public AgePrimitiveImage LozengeChevronImage;
	public AgeTransform ExplorationShipIcon;
	public AgeTransform ColonyShipIcon;
	public AgeTransform DestructionModuleIcon;
	public AgeTransform MultiGarrisonsChevronsTable;
	public Transform ChevronsPrefab;
	public AgeTooltip Tooltip;

	public GameObject OnActivateObject;
	/// <summary>
	/// Name of the method sent on click; RequireReceiver is used, so the target must implement it.
	/// </summary>
	public string OnActivateMethod = string.Empty;

	/// <summary>
	/// Awake sets this to a colour with zero alpha. It is still used when there is no empire, but a
	/// mixed group gets it only if its alpha is above zero.
	/// </summary>
	public Color MixedColor { get; set; } 
	#endregion

	#region IGameEntity Members

	#endregion

	#region IGuiService Members

	#endregion

	#region IGuiPanelHelper Members

	#endregion

	#region IGuiPanel Members

	#endregion

	#region Public Fleet Label Methods
	public void Bind(List<Garrison> garrisons)
	{
		if (this.garrisons.Count > 0)
		{
			this.Unbind();
		}
		this.forceGarrisonsGroup = true;
		this.garrisons.AddRange(garrisons);

		this.Refresh();
	}

	public void Bind(Garrison garrison, bool forceGarrisonsGroup = false)
	{
		if (this.garrisons.Count > 0)
		{
			this.Unbind();
		}
		this.forceGarrisonsGroup = forceGarrisonsGroup;
		this.garrisons.Add(garrison);

		this.Refresh();
	}

	public void Unbind()
	{
		this.garrisons.Clear();
		//Tooltip can go null if this is destroyed
		if (Tooltip != null)
			Tooltip.ReleaseData();
	}

	public void Refresh()
	{
		this.RefreshShipCount();
		this.RefreshMultiGarrisonsChevrons();
		this.RefreshRoleIcons();
		this.RefreshEmpireChevron();
		this.RefreshPulseFeedback();
		this.SetupTooltip();
	}

	/// <summary>
	/// An empty list leaves the tooltip untouched. A single garrison uses its displayed empire as
	/// context, while a group uses the first garrison's real empire.
	/// </summary>
	public void SetupTooltip(AgeTooltip tooltip)
	{
		if (this.garrisons.Count > 0)
		{
			if (this.garrisons.Count == 1 && !this.forceGarrisonsGroup)
			{
				GuiGarrison guiGarrison = new GuiGarrison(this.garrisons[0]);
				tooltip.Content = guiGarrison.Name;
				tooltip.Class = guiGarrison.TooltipClass;
				tooltip.Target = guiGarrison;
				tooltip.Context = guiGarrison.DisplayedEmpire;
			}
			else
			{
				GuiFleetGroup guiFleetGroup = new GuiFleetGroup(this.garrisons);
				tooltip.Content = guiFleetGroup.Name;
				tooltip.Class = guiFleetGroup.TooltipClass;
				tooltip.Target = guiFleetGroup;
				tooltip.Context = this.garrisons[0].Empire;
			}
		}
	}
	#endregion

	#region MonoBehaviour Methods

	protected override void Awake()
	{
		base.Awake();
		this.MixedColor = new Color(0f, 0f, 0f, 0f);
	}

	#endregion

	#region Private Methods
	/// <summary>
	/// Colonizer and explorer roles count only in the player's garrisons, while a destruction
	/// module counts in any garrison. Both loops stop once the current garrison can add nothing
	/// more: for a non-player garrison, once a destruction module is found; for the player's, once
	/// all three flags are set.
	/// </summary>
	protected virtual void RefreshRoleIcons()
	{
		bool hasColonizer = false;
		bool hasExplorer = false;
		bool hasDestructionModule = false;
		for (int i = 0; i < this.garrisons.Count; i++)
		{
			var garrison = this.garrisons[i];
			bool playerGarrison = garrison.Empire == Gui.PlayerEmpire;
			foreach (Ship ship in garrison.ShipsIncludingHero)
			{
				if (playerGarrison && !hasColonizer)
				{
					if (ship.ShipDesign.Role.Name == ShipRoleColonizer || ship.ShipDesign.Role.Name == ShipRoleSuperColonizer)
					{
						hasColonizer = true;
					}
				}
				if (playerGarrison && !hasExplorer)
				{
					if (ship.ShipDesign.Role.Name == ShipRoleExploration)
					{
						hasExplorer = true;
					}
				}
				if (!hasDestructionModule)
				{
					if (ship.GetModuleByCategoryName(DestructionModule) != null)
					{
						hasDestructionModule = true;
					}
				}
				if ((!playerGarrison || hasColonizer && hasExplorer) && hasDestructionModule)
				{
					break;
				}
			}
			if ((!playerGarrison || hasColonizer && hasExplorer) && hasDestructionModule)
			{
				break;
			}
		}
		this.ExplorationShipIcon.Visible = hasExplorer;
		this.ColonyShipIcon.Visible = hasColonizer;
		this.DestructionModuleIcon.Visible = hasDestructionModule;
	}

	/// <summary>
	/// Non-automated fleets add ShipsIncludingHeroCount, and non-fleet garrisons add ShipsCount.
	/// The label is then re-centred because its text width may have changed.
	/// </summary>
	private void RefreshShipCount()
	{
		int shipCount = 0;

		for (int i = 0; i < this.garrisons.Count; i++)
		{
			var garrison = this.garrisons[i];
			Fleet fleet = garrison as Fleet;
			if (fleet == null || !fleet.IsAutomated)
			{
				shipCount += (fleet != null ? garrison.ShipsIncludingHeroCount : garrison.ShipsCount);
			}
		}

		this.ShipCountLabel.Text = shipCount.ToString();
		this.RefreshLabelCustomComputation();
	}

	private void RefreshMultiGarrisonsChevrons()
	{
		if (this.MultiGarrisonsChevronsTable != null && this.ChevronsPrefab != null)
		{
			if (this.garrisons.Count > 1)
			{
				// One chevron per garrison beyond the first, capped: 5 garrisons with a cap of 3
				// give min(4,3)=3, and 2 garrisons give 1. Extra children are hidden. With one
				// garrison or none, all children are destroyed.
				int chevronCount = Mathf.Min(this.garrisons.Count - 1, MaxChevronsCount);
				this.MultiGarrisonsChevronsTable.ReserveChildren(chevronCount, this.ChevronsPrefab, "Item");
				for (int i = 0; i < this.MultiGarrisonsChevronsTable.Children.Count; i++)
				{
					this.MultiGarrisonsChevronsTable.Children[i].Visible = (i < chevronCount);
				}
			}
			else
			{
				this.MultiGarrisonsChevronsTable.DestroyAllChildren();
			}
		}
	}

	private void RefreshEmpireChevron()
	{
		if (this.LozengeChevronImage != null)
		{
			bool isMixed = false;
			Empire empire = null;
			for (int i = 0; i < this.garrisons.Count; i++)
			{
				var garrison = this.garrisons[i];
				// The player's own garrisons use their real empire; others use the empire they are
				// displayed as.
				var displayedEmpire = garrison.Empire == Gui.PlayerEmpire ? garrison.Empire : garrison.DisplayedEmpire;
				if (empire != displayedEmpire)
				{
					if (empire == null)
					{
						empire = displayedEmpire;
					}
					else
					{
						isMixed = true;
						break;
					}
				}
			}
			// An empty list leaves empire null, so MixedColor is used. Example: two garrisons with
			// different empires and the default transparent MixedColor keep the first empire's
			// colour, but with the hostile colour set by DualGarrisonsLabelButtons that colour is
			// used.
			this.LozengeChevronImage.TintColor = (empire == null || (isMixed && MixedColor.a > float.Epsilon) ? MixedColor : empire.Color);
		}
	}

	/// <summary>
	/// The pulse runs while any bound fleet is idle according to FleetsScreen. It is started or
	/// reset only when its running state must change.
	/// </summary>
	private void RefreshPulseFeedback()
	{
		bool startModifiers = false;
		for (int i = 0; i < this.garrisons.Count; ++i)
		{
			Fleet f = this.garrisons[i] as Fleet;

			if (f != null && FleetsScreen.IsFleetIdle(f))
			{
				startModifiers = true;
				break;
			}
		}
		if (startModifiers)
		{
			if (!this.PulseModifierSet.ModifiersRunning)
			{
				this.PulseModifierSet.StartModifiers(true);
			}
		}
		else
		{
			if (this.PulseModifierSet.ModifiersRunning)
			{
				this.PulseModifierSet.ResetModifiers(true, false);
			}
		}
	}

	/// <summary>
	/// Centres the count label in the lozenge: a lozenge width of 60 and a label width of 20 give X
	/// = 30 - 10 = 20.
	/// </summary>
	private void RefreshLabelCustomComputation()
	{
		this.ShipCountLabel.AgeTransform.X = this.AgeTransform.Width * 0.5f - this.ShipCountLabel.AgeTransform.Width * 0.5f;
		this.ShipCountLabel.AgeTransform.Y = this.AgeTransform.Height * 0.5f - this.ShipCountLabel.AgeTransform.Height * 0.5f;
	}


	private void SetupTooltip()
	{
		if (this.Tooltip != null)
		{
			this.SetupTooltip(this.Tooltip);
		}
	}
	#endregion

	#region  Callbacks

	private void OnClickCb(GameObject sender = null)
	{
		// Does nothing without a target; otherwise sends this GameObject as the argument and plays
		// a click sound.
		if (this.OnActivateObject != null)
		{
			this.OnActivateObject.SendMessage(this.OnActivateMethod, this.gameObject, SendMessageOptions.RequireReceiver);
			Gui.PlaySound(4244732026u);
		}
	}
	#endregion
}
