/*
 * Debug table of quest subcategories, with one column per major empire. Each cell shows either the
 * triggering probability or the eligibility, chosen by two buttons under the table. The data comes
 * from the quest management service when it also implements the debug info provider interface, and
 * nothing is drawn unless both that provider and the current Game exist.
 */
using Cyrotor;
using UnityEngine;

using Services = Cyrotor.Unity.Framework.Services;

public class DebugUIWindow_QuestProbabilities : DebugUIWindow_Draggable
{
	const float subCategoryColumnWidth = 150f;
	const float probabilityColumnWidth = 80f;
	private bool showProbability = true;
	protected Vector2 scrollPosition = Vector2.zero;

	public override bool BuildContext()
	{
		if (!base.BuildContext())
		{
			return false;
		}

		return true;
	}

	protected override void Awake()
	{
		base.Awake();
		size = new Vector2(850, 400);
	}

	protected override void RenderWindowBody()
	{
		var questManagementService = Services.GetService<IQuestManagementService>();
		// The cast uses as, so a service without the debug interface yields null and the body is
		// skipped.
		var questDebugInfoProvider = questManagementService as IQuestDebugInfoProvider;
		var gameService = Services.GetService<Cyrotor.Unity.Game.IGameService>();
		Game game = null;

		if(gameService != null)
		{
			game = gameService.Game as Game;
		}

		if (questDebugInfoProvider != null && game != null)
		{
			GUI.skin = DebugUIController.ContentSkin;
			scrollPosition = GUILayout.BeginScrollView(scrollPosition);


			GUILayout.BeginHorizontal("Box");

			GUILayout.Label("Subcategory", GUILayout.Width(subCategoryColumnWidth));

			for (int i = 0; i < game.MajorEmpiresCount; ++i)
			{
				GUILayout.Label("Empire#" + i, GUILayout.Width(probabilityColumnWidth));
			}

			GUILayout.EndHorizontal();

			// Rows come from the probability dictionary keys, but only keys also present in the
			// eligibility dictionary are drawn, so either lookup in the row finds an entry.
			foreach (StaticString subCategory in questDebugInfoProvider.SubCategoryTriggeringProbabilities.Keys)
			{
				if (questDebugInfoProvider.SubcategoriesEligibility.ContainsKey(subCategory))
				{
					GUILayout.BeginHorizontal();

					GUILayout.Label(subCategory, GUILayout.Width(subCategoryColumnWidth));

					// Each dictionary value is indexed by empire number, once per major empire.
					for (int i = 0; i < game.MajorEmpiresCount; ++i)
					{
						if (this.showProbability)
						{
							// Shows four decimals, so 0.12345 displays as "0.1235".
							GUILayout.Label(string.Format("{0:0.0000}", questDebugInfoProvider.SubCategoryTriggeringProbabilities[subCategory][i]), GUILayout.Width(probabilityColumnWidth));
						}
						else
						{
							GUILayout.Label(questDebugInfoProvider.SubcategoriesEligibility[subCategory][i].ToString(), GUILayout.Width(probabilityColumnWidth));
						}
					}


					GUILayout.EndHorizontal();
				}
			}



			GUILayout.EndScrollView();

			// The toggle sits after the scroll view so it stays outside the scrolled area. The
			// choice persists in showProbability across passes.
			GUILayout.BeginHorizontal();

			GUILayout.Label("Show:", GUILayout.Width(probabilityColumnWidth));

			if (GUILayout.Button("Probability", GUILayout.Width(120)))
			{
				showProbability = true;
			}
			if (GUILayout.Button("Eligibility", GUILayout.Width(120)))
			{
				showProbability = false;
			}

			GUILayout.EndHorizontal();

			GUI.skin = null;
		}
	}
}
