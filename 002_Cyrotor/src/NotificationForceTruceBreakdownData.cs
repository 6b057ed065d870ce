/*
 * Holds one row of a forced-truce breakdown: a title, a value and a small icon. One constructor
 * resolves an entity by id and builds a system-occupation title for named entities; the other
 * takes a title and value directly and uses a war-point icon.
 */
using Cyrotor;
using Cyrotor.Collections;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Framework;
using UnityEngine;

public class NotificationForceTruceBreakdownData
{
	public NotificationForceTruceBreakdownData(Pair<GameEntityGUID, float> kvp)
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		IGameEntity gameEntity;
		// An unknown id leaves every property unset. A found entity without a localized name gets
		// the value but no title or icon.
		if (gameEntityRepositoryService.TryGetValue(kvp.First, out gameEntity))
		{
			if (gameEntity is ILocalizedNameProvider)
			{
				ILocalizedNameProvider localizedNameProvider = gameEntity as ILocalizedNameProvider;
				this.Title = Gui.Localize("%NotificationForceTruceBreakdownSystemOccupationTitle", new object[]
				{
					localizedNameProvider.LocalizedName
				});
				this.Icon = Gui.GetTexture("CategoryStarSystem", Gui.ImageSize.Small, null);
			}
			this.Value = kvp.Second;
		}
	}

	public NotificationForceTruceBreakdownData(string title, float value)
	{
		this.Title = title;
		this.Value = value;
		this.Icon = Gui.GetTexture("WarPoint", Gui.ImageSize.Small, null);
	}

	public string Title { get; private set; }

	public float Value { get; private set; }

	public Texture2D Icon { get; private set; }
}
