/*
 * Lists diplomatic tributes from the tribute service: either those the player's empire receives
 * and provides, or every tribute. Each row shows the provider and receiver names tinted in their
 * empire colors and the amount per turn tinted in the resource's color. It also shows elapsed over
 * total duration and the source. Only active tributes get rows, but the headers are always drawn.
 */
using System;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class DebugUIWindow_DiplomaticTributes : DebugUIWindow_Draggable
{
	private IDiplomaticTributeService diplomaticTributeService;

	/// <summary>
	/// Starts by showing only the player's own tributes.
	/// </summary>
	private bool mineOnly = true;

	public override bool BuildContext()
	{
		if (!base.BuildContext())
		{
			return false;
		}
		this.diplomaticTributeService = Services.GetService<IDiplomaticTributeService>();
		return !(this.diplomaticTributeService == null);
	}

	protected override void Awake()
	{
		base.Awake();
		this.size = new Vector2(800f, 300f);
	}

	protected override void RenderWindowBody()
	{
		// The toggle is drawn before the content skin is applied, so it uses the default skin.
		this.mineOnly = GUILayout.Toggle(this.mineOnly, "Mine only.", new GUILayoutOption[0]);
		GUI.skin = DebugUIController.ContentSkin;
		if (this.mineOnly)
		{
			this.RenderDiplomaticTributeHeader("Received Tributes");
			// The filters compare against Gui.PlayerEmpire as it is when the list is enumerated.
			foreach (DiplomaticTribute receivedTribute in this.diplomaticTributeService.EnumerateDiplomaticTributes((DiplomaticTribute t) => t.EmpireWhichReceives == Gui.PlayerEmpire))
			{
				this.RenderDiplomaticTribute(receivedTribute);
			}
			this.RenderDiplomaticTributeHeader("Provided Tributes");
			foreach (DiplomaticTribute providedTribute in this.diplomaticTributeService.EnumerateDiplomaticTributes((DiplomaticTribute t) => t.EmpireWhichProvides == Gui.PlayerEmpire))
			{
				this.RenderDiplomaticTribute(providedTribute);
			}
		}
		else
		{
			this.RenderDiplomaticTributeHeader("All Tributes");
			foreach (DiplomaticTribute tribute in this.diplomaticTributeService.EnumerateDiplomaticTributes())
			{
				this.RenderDiplomaticTribute(tribute);
			}
		}
		GUI.skin = null;
	}

	private void RenderDiplomaticTributeHeader(string title)
	{
		// "h1" names a style in the active skin, which is the content skin the caller set.
		GUILayout.Label(title, "h1", new GUILayoutOption[0]);
		GUILayout.BeginHorizontal(new GUILayoutOption[0]);
		GUILayout.Label("<b>From</b>", new GUILayoutOption[]
		{
			GUILayout.Width(220f)
		});
		GUILayout.Label("<b>To</b>", new GUILayoutOption[]
		{
			GUILayout.Width(220f)
		});
		GUILayout.Label("<b>Resources</b>", new GUILayoutOption[]
		{
			GUILayout.Width(150f)
		});
		GUILayout.Label("<b>Duration</b>", new GUILayoutOption[]
		{
			GUILayout.Width(100f)
		});
		GUILayout.Label("<b>Source</b>", new GUILayoutOption[]
		{
			GUILayout.Width(100f)
		});
		GUILayout.EndHorizontal();
	}

	private void RenderDiplomaticTribute(DiplomaticTribute tribute)
	{
		// The header row stays even when every tribute is skipped here.
		if (tribute.TributeState != DiplomaticTribute.State.Active)
		{
			return;
		}
		// Both empires are cast to MajorEmpire to read the player's localized name. A row reads
		// e.g. "Name (Empire#2)".
		string providerName = string.Format("{0} (Empire#{1})", ((MajorEmpire)tribute.EmpireWhichProvides).Player.LocalizedName, tribute.EmpireWhichProvides.Index);
		string receiverName = string.Format("{0} (Empire#{1})", ((MajorEmpire)tribute.EmpireWhichReceives).Player.LocalizedName, tribute.EmpireWhichReceives.Index);
		GUILayout.BeginHorizontal(new GUILayoutOption[0]);
		GUILayout.Label(Gui.ColorizeText_UnityGUI(providerName, tribute.EmpireWhichProvides.Color), new GUILayoutOption[]
		{
			GUILayout.Width(220f)
		});
		GUILayout.Label(Gui.ColorizeText_UnityGUI(receiverName, tribute.EmpireWhichReceives.Color), new GUILayoutOption[]
		{
			GUILayout.Width(220f)
		});
		// The amount has two decimals, e.g. 3.5 per turn shows as "3.50" followed by the resource
		// name.
		GUILayout.Label(Gui.ColorizeText_UnityGUI(string.Format("{0:0.00} {1}", tribute.ResourceAmountPerTurn, tribute.ResourceName), Gui.GetColor(tribute.ResourceName, false)), new GUILayoutOption[]
		{
			GUILayout.Width(150f)
		});
		// Shows elapsed turns over total: a total of 10 with 3 remaining shows "7/10".
		GUILayout.Label(string.Format("{0}/{1}", tribute.TotalDuration - tribute.RemainingDuration, tribute.TotalDuration), new GUILayoutOption[]
		{
			GUILayout.Width(100f)
		});
		GUILayout.Label(tribute.TributeSource.ToString(), new GUILayoutOption[]
		{
			GUILayout.Width(100f)
		});
		GUILayout.EndHorizontal();
	}
}
