/*
 * Debug window listing every achievement and achievement statistic defined in the databases. It
 * lets the user unlock or clear achievements and overwrite statistic values through the
 * achievement service. BuildContext caches the service and the name lists, and RenderWindowBody
 * reads live state from the service on every frame. Every change is followed by Commit so it is
 * pushed at once. Statistic edits are held as text in modifiedStatistics until Apply is pressed,
 * so typing alone never reaches the service.
 */
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Achievement;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.UI;
using UnityEngine;
using GUILayout = UnityEngine.GUILayout;

public class DebugUIWindow_Achievements : DebugUIWindow_Draggable
{
	private Cyrotor.Unity.Achievement.IAchievementService achievementService;

	private StaticString[] achievements;

	private StaticString[] statistics;

	private Vector2 achievementsScrollPosition = Vector2.zero;

	private Vector2 statisticsScrollPosition = Vector2.zero;

	/// <summary>
	/// Pending statistic edits keyed by name. A key is present only from the first change in its
	/// text field until Apply is pressed.
	/// </summary>
	private Dictionary<StaticString, string> modifiedStatistics = new Dictionary<StaticString, string>();

	/// <summary>
	/// Tint for odd rows; the half alpha sets them apart from even rows drawn in white.
	/// </summary>
	private Color oddColor = new Color(1f, 1f, 1f, 0.5f);

	private Color evenColor = Color.white;

	public override bool BuildContext()
	{
		if (!base.BuildContext())
		{
			return false;
		}

		// The service and both name arrays are fetched only on the first call that gets past
		// base.BuildContext and are reused after that. Database changes made later are not seen
		// here.
		if (this.achievementService == null)
		{
			this.achievementService = Services.GetService<Cyrotor.Unity.Achievement.IAchievementService>();
		}

		if (this.achievements == null)
		{
			IDatabase<AchievementDefinition> achievementDatabase = Databases.GetDatabase<AchievementDefinition>(false);
			AchievementDefinition[] achievementDefinitions = achievementDatabase.GetValues();

			this.achievements = new StaticString[achievementDefinitions.Length];
			for (int i = 0; i < achievementDefinitions.Length; i++)
			{
				this.achievements[i] = achievementDefinitions[i].Name;
			}
		}

		if (this.statistics == null)
		{
			IDatabase<AchievementStatisticDefinition> statisticDatabase = Databases.GetDatabase<AchievementStatisticDefinition>(false);
			AchievementStatisticDefinition[] statisticDefinitions = statisticDatabase.GetValues();

			this.statistics = new StaticString[statisticDefinitions.Length];
			for (int i = 0; i < statisticDefinitions.Length; i++)
			{
				this.statistics[i] = statisticDefinitions[i].Name;
			}
		}

		return true;
	}

	protected override void Awake()
	{
		base.Awake();

		this.size = new Vector2(650, 660);
	}

	protected override void RenderWindowBody()
	{
		GUI.skin = DebugUIController.ContentSkin;

		// Achievements
		int count = 0;
		int unlockedCount = 0;
		this.achievementsScrollPosition = GUILayout.BeginScrollView(achievementsScrollPosition, new GUILayoutOption[]
		{
			GUILayout.Height(300),
		});
		for (int i = 0; i < this.achievements.Length; i++)
		{
			// The tint is set only while the row box is opened, then reset to white so the labels
			// and buttons inside stay untinted. Rows 1, 3, 5 get the faded box.
			GUI.color = i % 2 == 1 ? this.oddColor : this.evenColor;
			GUILayout.BeginHorizontal("Box", new GUILayoutOption[]
			{
			});

			GUI.color = Color.white;

			StaticString name = this.achievements[i];

			GUILayout.Label(name, new GUILayoutOption[]
			{
				GUILayout.Width(420),
			});

			// The result chooses between the Unlocked label with a Clear button and the Locked
			// label with an Unlock button.
			if (this.achievementService.GetAchievement(name))
			{
				GUILayout.Label("Unlocked", new GUILayoutOption[]
				{
					GUILayout.Width(100),
				});

				if (GUILayout.Button("Clear", new GUILayoutOption[]
				{
					GUILayout.Width(100),
				}))
				{
					this.achievementService.ClearAchievement(name);
					this.achievementService.Commit();
				}

				unlockedCount++;
			}
			else
			{
				GUILayout.Label("Locked", new GUILayoutOption[]
				{
					GUILayout.Width(100),
				});

				if (GUILayout.Button("Unlock", new GUILayoutOption[]
				{
					GUILayout.Width(100),
				}))
				{
					this.achievementService.SetAchievement(name);
					this.achievementService.Commit();
				}
			}

			GUILayout.EndHorizontal();

			count++;
		}
		GUILayout.EndScrollView();

		GUILayout.BeginHorizontal(new GUILayoutOption[] { });
		GUILayout.Label(" ", new GUILayoutOption[]
		{
			GUILayout.Width(425),
		});

		// Shows unlocked over total, for example 3/10. After the loop, count equals
		// achievements.Length.
		GUILayout.Label(string.Format("{0}/{1}", unlockedCount, count), new GUILayoutOption[]
		{
			GUILayout.Width(100),
		});

		if (GUILayout.Button("Clear all", new GUILayoutOption[]
		{
			GUILayout.Width(100),
		}))
		{
			// Clears each achievement, then commits once for the whole batch.
			for (int i = 0; i < this.achievements.Length; i++)
			{
				this.achievementService.ClearAchievement(this.achievements[i]);
			}

			this.achievementService.Commit();
		}
		GUILayout.EndHorizontal();

		// Statistics
		GUILayout.FlexibleSpace();

		this.statisticsScrollPosition = GUILayout.BeginScrollView(statisticsScrollPosition, new GUILayoutOption[]
		{
			GUILayout.Height(300),
		});
		for (int i = 0; i < this.statistics.Length; i++)
		{
			GUI.color = i % 2 == 1 ? this.oddColor : evenColor;
			GUILayout.BeginHorizontal("Box", new GUILayoutOption[]
			{
			});

			GUI.color = Color.white;

			StaticString name = this.statistics[i];

			GUILayout.Label(name, new GUILayoutOption[]
			{
				GUILayout.Width(420),
			});

			// A pending edit takes precedence over the service value. This way the field keeps
			// showing what was typed across frames instead of snapping back to the stored number.
			string staticValue = this.modifiedStatistics.ContainsKey(name) ? this.modifiedStatistics[name] : this.achievementService.GetStatisticValue(name).ToString();

			string editedValue = GUILayout.TextField(staticValue, new GUILayoutOption[]
			{
				GUILayout.Width(100),
			});

			// Only a real change records an edit, so drawing the field by itself never enables
			// Apply.
			if (staticValue != editedValue)
			{
				this.modifiedStatistics[name] = editedValue;
			}

			GUI.enabled = this.modifiedStatistics.ContainsKey(name);
			if (GUILayout.Button("Apply", new GUILayoutOption[]
			{
				GUILayout.Width(100),
			}))
			{
				// The pending text is parsed as a float and written. The entry is then dropped so
				// the field goes back to showing the service value.
				this.achievementService.SetStatisticValue(name, float.Parse(this.modifiedStatistics[name]), false);
				this.achievementService.Commit();

				this.modifiedStatistics.Remove(name);
			}
			GUI.enabled = true;

			GUILayout.EndHorizontal();
		}
		GUILayout.EndScrollView();

		GUILayout.BeginHorizontal(new GUILayoutOption[] { });
		GUILayout.Label(" ", new GUILayoutOption[]
		{
			GUILayout.Width(525),
		});

		if (GUILayout.Button("Clear all", new GUILayoutOption[]
		{
			GUILayout.Width(100),
		}))
		{
			// Sets every statistic to 0, then commits once for the batch.
			for (int i = 0; i < this.statistics.Length; i++)
			{
				this.achievementService.SetStatisticValue(this.statistics[i], 0, false);
			}

			this.achievementService.Commit();
		}
		GUILayout.EndHorizontal();
	}
}
