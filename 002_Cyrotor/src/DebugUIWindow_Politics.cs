/*
 * Debug window listing every politics definition for the active player's empire. For each one it
 * shows whether the senate already has it available, or the unlock score against the threshold,
 * with buttons to raise the score or unlock it outright. BuildContext must succeed before
 * rendering. It loads the definitions once, then resolves the empire, the domestic affairs
 * department and the senate, failing at the first missing link. RenderWindowBody relies on the
 * empire and senate stored there. Each row reads and writes a senate property named after the
 * definition plus "UnlockScore".
 */
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;
using UnityEngine;

using Services = Cyrotor.Unity.Framework.Services;

public class DebugUIWindow_Politics : DebugUIWindow_Draggable
{
	private Senate Senate { get; set; }

	private bool initialized;

	private PoliticsDefinition[] politicsDefinitions;

	private Empire empire;

	public override bool BuildContext()
	{
		if (!base.BuildContext())
		{
			return false;
		}

		// A failed Initialize leaves the flag false, so it is retried on every call until it
		// succeeds.
		if (!initialized)
		{
			initialized = this.Initialize();
			if (!initialized)
			{
				return false;
			}
		}

		IPlayerControllerRepositoryService playerControllerRepositoryService = Services.GetService<IPlayerControllerRepositoryService>();
		if (playerControllerRepositoryService == null || playerControllerRepositoryService.ActivePlayerController == null)
		{
			return false;
		}
		// The cast uses as, so an empire of any other type yields null and the context fails.
		this.empire = (playerControllerRepositoryService.ActivePlayerController.Empire as Empire);
		if (this.empire == null)
		{
			return false;
		}
		DepartmentOfDomesticAffairs departmentOfDomesticAffairs = this.empire.GetAgency<DepartmentOfDomesticAffairs>();
		if (departmentOfDomesticAffairs == null)
		{
			return false;
		}
		this.Senate = departmentOfDomesticAffairs.Senate;
		if (this.Senate == null)
		{
			return false;
		}

		return true;
	}

	protected override void Awake()
	{
		base.Awake();
		size = new Vector2(480, 250);
	}

	protected override void RenderWindowBody()
	{
		GUI.skin = DebugUIController.ContentSkin;

		// When unpinned, a box tinted with the empire color names the empire. GUI.color is
		// restored afterwards so later widgets are not tinted.
		if (!IsPinned)
		{
			Color guiColor = GUI.color;
			GUI.color = this.empire.Color;
			GUILayout.Box(this.empire.Name, DebugUIController.ContentSkin.GetStyle("ClearBox"), new GUILayoutOption[0]);
			GUI.color = guiColor;
		}

		this.DrawPolitics();
	}

	private void DrawPolitics()
	{
		for (int i = 0; i < politicsDefinitions.Length; i++)
		{
			this.DrawPolitics(politicsDefinitions[i]);
		}
	}

	private void DrawPolitics(PoliticsDefinition politicsDefinition)
	{
		StaticString unlockProperty = politicsDefinition.Name + "UnlockScore";
		float currentUnlockScore = this.Senate.GetPropertyValue(unlockProperty);
		// The threshold is computed from how many politics are already available, so it can change
		// as others unlock.
		float val = Senate.ComputePoliticsUnlockThreshold(this.Senate.AvailablePolitics.Count);


		GUILayout.BeginHorizontal();
		string localizedPoliticsTitle = AgeLocalizer.Instance.LocalizeString(Gui.GetGuiElement(politicsDefinition.Name).Title);
		GUILayout.Label(string.Format("{0} ({1})", localizedPoliticsTitle, politicsDefinition.Name));
		if (!this.Senate.AvailablePolitics.Contains(politicsDefinition))
		{
			GUILayout.FlexibleSpace();
			GUILayout.Label(string.Format("{0}/{1}", currentUnlockScore, val), new GUILayoutOption[]
			{
				GUILayout.Width(100f)
			});
			if (GUILayout.Button("+100", new GUILayoutOption[]
			{
				GUILayout.Width(50f)
			}))
			{
				StaticString unlockScore = politicsDefinition.Name + "UnlockScore";
				// Raises the base value, then refreshes the senate so the new score is read on the
				// next pass.
				this.Senate.SetPropertyBaseValue(unlockScore, this.Senate.GetPropertyValue(unlockScore) + 100f);
				this.Senate.Refresh(false);
			}
			if (GUILayout.Button("+1000", new GUILayoutOption[]
			{
				GUILayout.Width(50f)
			}))
			{
				StaticString unlockScore = politicsDefinition.Name + "UnlockScore";
				this.Senate.SetPropertyBaseValue(unlockScore, this.Senate.GetPropertyValue(unlockScore) + 1000f);
				this.Senate.Refresh(false);
			}
			if (GUILayout.Button("Unlock", new GUILayoutOption[]
			{
				GUILayout.Width(60f)
			}))
			{
				this.Senate.UnlockPolitics(politicsDefinition, false, false);
			}
		}
		else
		{
			GUILayout.FlexibleSpace();
			GUILayout.Label("<color=green>Unlocked</color>", new GUILayoutOption[0]);
		}
		GUILayout.EndHorizontal();

		// Contains is evaluated again here, after any button in the row above has run this pass.
		if (!this.Senate.AvailablePolitics.Contains(politicsDefinition))
		{
			// The score is clamped to 0..1 of the threshold. For example, 250 of 1000 gives 0.25.
			float progressRatio = Mathf.Clamp01(currentUnlockScore / val);
			Color backgroundColor = GUI.backgroundColor;
			// Red falls from 1 to 0 over the upper half and green rises from 0 to 1 over the lower
			// half. So 0 is red, 0.5 is yellow, 1 is green, and 0.25 gives (1, 0.5, 0).
			GUI.backgroundColor = new Color(Mathf.Clamp01(2f - progressRatio * 2f), Mathf.Clamp01(progressRatio * 2f), 0f, 1f);
			// The two-pixel bar spans the ratio of the window width, so 0.25 of 480 is 120 pixels.
			GUILayout.Box(string.Empty, "ClearBox", new GUILayoutOption[]
			{
				GUILayout.Height(2f),
				GUILayout.Width(Mathf.Min(progressRatio * size.x, size.x))
			});
			GUI.backgroundColor = backgroundColor;
		}
	}

	private bool Initialize()
	{
		Cyrotor.Unity.Framework.IDatabase<PoliticsDefinition> database = Cyrotor.Unity.Framework.Databases.GetDatabase<PoliticsDefinition>(false);
		if (database == null)
		{
			return false;
		}
		this.politicsDefinitions = database.GetValues();
		// An empty database also counts as failure, so BuildContext keeps returning false.
		if (this.politicsDefinitions.Length == 0)
		{
			return false;
		}

		return true;
	}
}
