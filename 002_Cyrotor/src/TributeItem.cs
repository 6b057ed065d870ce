/*
 * Shows a tribute indicator for one providing and one receiving empire. It is visible only while
 * the tribute service lists matching tributes, and its content string groups those tributes by
 * source. Bind attaches to the tribute service, whose collection-change events recompute
 * visibility and content. Mouse enter and leave on the button are sent as messages to the client
 * behaviour. Unbind hides the item and detaches from the service.
 */
using Cyrotor.Unity.Framework;
using Cyrotor.Extensions;
using Cyrotor.Unity.Gui;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using UnityEngine;

public class TributeItem : GuiBehaviour
{
	public GuiBehaviour Client { get; private set; }

	public GuiElement GuiElement { get; private set; }

	public string TributeContentString { get; private set; }

	private IDiplomaticTributeService DiplomaticTributeService
	{
		get
		{
			return this.diplomaticTributeService;
		}
		set
		{
			// The old handler is detached before the new service is stored, so rebinding does not
			// subscribe twice and setting null in Unbind stops further events.
			if (this.diplomaticTributeService != null)
			{
				this.diplomaticTributeService.OnTributeCollectionChange -= this.DiplomaticTributeService_OnTributeCollectionChange;
			}
			this.diplomaticTributeService = value;
			if (this.diplomaticTributeService != null)
			{
				this.diplomaticTributeService.OnTributeCollectionChange += this.DiplomaticTributeService_OnTributeCollectionChange;
			}
		}
	}

	public void Bind(GuiBehaviour client, Empire empireWhichProvides, Empire empireWhichReceives, string guiElementName)
	{
		this.EmpireWhichProvides = empireWhichProvides;
		this.EmpireWhichReceives = empireWhichReceives;
		this.GuiElement = Gui.GetGuiElement(guiElementName);
		this.Client = client;
		// The service must be set before GetTributeInfos because SetVisibility and
		// SetTributeContent read the backing field.
		this.DiplomaticTributeService = Services.GetService<IDiplomaticTributeService>();
		this.GetTributeInfos();
		// The button calls these handlers by method name on this game object, which is how the
		// private OnMouseEnter and OnMouseLeave get invoked.
		this.TributeButton.OnMouseEnterMethod = "OnMouseEnter";
		this.TributeButton.OnMouseEnterObject = base.gameObject;
		this.TributeButton.OnMouseLeaveMethod = "OnMouseLeave";
		this.TributeButton.OnMouseLeaveObject = base.gameObject;
	}

	public void Unbind()
	{
		base.AgeTransform.Visible = false;
		this.Client = null;
		this.DiplomaticTributeService = null;
	}

	private void GetTributeInfos()
	{
		// The content string is rebuilt only when at least one matching tribute exists; when the
		// item is hidden it keeps its previous value.
		this.SetVisibility(false);
		if (base.AgeTransform.Visible)
		{
			this.TributeContentString = this.SetTributeContent();
		}
	}

	private void SetVisibility(bool tributeWillBeRemoved = false)
	{
		IEnumerable<DiplomaticTribute> enumerable = this.diplomaticTributeService.EnumerateDiplomaticTributes((DiplomaticTribute t) => t.EmpireWhichProvides == this.EmpireWhichProvides && t.EmpireWhichReceives == this.EmpireWhichReceives);
		int tributeCount = 0;
		foreach (DiplomaticTribute diplomaticTribute in enumerable)
		{
			tributeCount++;
		}
		// With the flag set, one matching tribute is discounted: the item stays visible only if
		// two or more match, instead of one or more.
		base.AgeTransform.Visible = (tributeWillBeRemoved ? (tributeCount > 1) : (tributeCount > 0));
	}

	private string SetTributeContent()
	{
		IEnumerable<DiplomaticTribute> enumerable = this.diplomaticTributeService.EnumerateDiplomaticTributes((DiplomaticTribute t) => t.EmpireWhichProvides == this.EmpireWhichProvides && t.EmpireWhichReceives == this.EmpireWhichReceives);
		StringBuilder stringBuilder = new StringBuilder();
		// Sources are walked in enum declaration order, and a source's localized title is written
		// once, just before its first shown tribute, so sources without tributes leave no header.
		foreach (DiplomaticTribute.Source source in Enum.GetValues(typeof(DiplomaticTribute.Source)))
		{
			string sourceTitle = Gui.Localize(Gui.GetAltTitle(source.ToString()));
			int tributesShown = 0;
			foreach (DiplomaticTribute diplomaticTribute in enumerable)
			{
				// Tributes with a zero amount or no remaining turns are left out.
				if (diplomaticTribute.ResourceAmountPerTurn != 0f && diplomaticTribute.RemainingDuration > 0 && diplomaticTribute.TributeSource == source)
				{
					if (tributesShown == 0)
					{
						stringBuilder.AppendLine(sourceTitle);
					}
					tributesShown++;
					string symbolString = Gui.GetSymbolString(diplomaticTribute.ResourceName, true, false);
					string amountText = diplomaticTribute.ResourceAmountPerTurn.ToString(1, false, false);
					int remainingDuration = diplomaticTribute.RemainingDuration;
					string signText = (diplomaticTribute.ResourceAmountPerTurn > 0f) ? "  +" : "  [moins]";
					// Example: a positive amount shown as 2.5 with 3 turns left gives "  + 2.5
					// <symbol> / [turn] (3[turn])".
					stringBuilder.AppendLine(string.Format("{0} {1} {2} {3}{4}{5}", new object[]
					{
						signText,
						amountText,
						symbolString,
						"/ [turn] (",
						remainingDuration,
						"[turn])"
					}));
				}
			}
		}
		// The trailing line break left by the last AppendLine is trimmed.
		string result = stringBuilder.ToString().TrimEnd(new char[]
		{
			'\n',
			'\r'
		});
		return result;
	}

	private void OnMouseEnter(GameObject obj)
	{
		TributeItem component = obj.GetComponent<TributeItem>();
		Gui.AssertNotNull(component);
		if (component != null)
		{
			this.Client.SendMessage("OnTributeItemEnter", component);
		}
	}

	private void OnMouseLeave(GameObject obj)
	{
		this.Client.SendMessage("OnTributeItemLeave");
	}

	private void DiplomaticTributeService_OnTributeCollectionChange(object sender, CollectionChangeEventArgs e)
	{
		// On a refresh for a tribute provided by this item's empire, both visibility and content
		// are recomputed.
		if (e != null && e.Action == CollectionChangeAction.Refresh)
		{
			DiplomaticTribute diplomaticTribute = e.Element as DiplomaticTribute;
			Gui.AssertNotNull(diplomaticTribute);
			if (diplomaticTribute.EmpireWhichProvides == this.EmpireWhichProvides)
			{
				this.GetTributeInfos();
			}
		}
		// On removal only visibility is recomputed, with the removed tribute discounted.
		if (e.Action == CollectionChangeAction.Remove)
		{
			DiplomaticTribute removedTribute = e.Element as DiplomaticTribute;
			if (removedTribute.EmpireWhichProvides == this.EmpireWhichProvides)
			{
				this.SetVisibility(true);
			}
		}
	}

	public Empire EmpireWhichProvides;

	public Empire EmpireWhichReceives;

	public AgeControlButton TributeButton;

	private IDiplomaticTributeService diplomaticTributeService;
}
