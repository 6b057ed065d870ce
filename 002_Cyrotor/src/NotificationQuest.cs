/*
 * Shared base for quest notifications that keeps the quest and the empire both as GUIDs and as
 * lazily resolved entity references. The protected setters keep each reference in step with its
 * GUID. The getters resolve the entity from the game entity repository when only the GUID is
 * known. SerializeAttributes saves the GUIDs and the force-dismiss flag. Title and image are built
 * from the quest's GUI element name, partly through the GuiQuest wrapper.
 */
using Cyrotor.Unity.Framework;
using UnityEngine;

public class NotificationQuest : GuiNotification
{
	private GameEntityGUID questGUID;
	private GameEntityGUID empireGUID;

	public Empire Empire
	{
		get
		{
			// A lookup is tried only while no empire is cached and the GUID is valid. A missing
			// repository or entity leaves the result null without logging, so a later call tries
			// again.
			if (this.privateEmpire == null && this.empireGUID.IsValid)
			{
				IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
				IGameEntity gameEntity;
				if (gameEntityRepositoryService != null && gameEntityRepositoryService.TryGetValue(this.empireGUID, out gameEntity))
				{
					this.privateEmpire = (gameEntity as Empire);
				}
			}
			return this.privateEmpire;
		}
		protected set
		{
			this.privateEmpire = value;
			if (this.privateEmpire != null)
			{
				this.empireGUID = this.privateEmpire.GUID;
			}
			else
			{
				this.empireGUID = GameEntityGUID.Zero;
			}
		}
	}

	private Empire privateEmpire;

	public Quest Quest
	{
		get
		{
			if (this.privateQuest == null && this.questGUID.IsValid)
			{
				IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
				Game.AssertNotNull(gameEntityRepositoryService);
				IGameEntity gameEntity;
				// A missing quest logs an error, and the assert below then fires. Because
				// privateQuest stays null in that case, a later access repeats the lookup.
				if (!gameEntityRepositoryService.TryGetValue(this.questGUID, out gameEntity))
				{
					Game.LogError("Entity #{0} could not be found", new object[]
					{
						this.questGUID
					});
				}
				this.privateQuest = (gameEntity as Quest);
				Game.AssertNotNull(this.privateQuest);
			}
			return this.privateQuest;
		}
		protected set
		{
			this.privateQuest = value;
			if (this.privateQuest != null)
			{
				this.questGUID = this.privateQuest.GUID;
			}
			else
			{
				this.questGUID = GameEntityGUID.Zero;
			}
		}
	}

	private Quest privateQuest;

	public GuiQuest GuiQuest
	{
		get
		{
			if (this.privateGuiQuest == null)
			{
				this.privateGuiQuest = GuiQuest.Create(this.Quest);
			}
			return this.privateGuiQuest;
		}
	}

	private GuiQuest privateGuiQuest;

	public bool CanForceDismiss
	{
		get;
		set;
	}

	public override bool Load()
	{
		if (!base.Load())
		{
			return false;
		}
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(gameEntityRepositoryService);
		IGameEntity gameEntity;
		// Load fails when the saved quest GUID has no entity in the repository. It only checks
		// that the entity exists and does not fill the cached Quest, which the getter resolves
		// later.
		if (!gameEntityRepositoryService.TryGetValue(this.questGUID, out gameEntity))
		{
			return false;
		}
		return true;
	}

	public override string GetTitle()
	{
		return Gui.Localize(base.GetTitle(), new object[]
		{
			this.GuiQuest.LocalizedQuestType,
			this.GetLocalizedQuestTitle()
		});
	}

	public override Texture2D GetImage()
	{
		return Gui.GetTexture(this.Quest.GuiElementName, Gui.ImageSize.Quest, null);
	}

    #region Serialization

    public NotificationQuest()
	{
	}

	public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		// Only the GUIDs and the flag are saved; the getters rebuild the cached entities after
		// loading.
		questGUID = serializer.SerializeAttribute<GameEntityGUID>("QuestGUID", questGUID);
		empireGUID = serializer.SerializeAttribute<GameEntityGUID>("EmpireGUID", empireGUID);
		CanForceDismiss = serializer.SerializeAttribute<bool>("CanForceDismiss", CanForceDismiss);
	}

	public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
	}

	#endregion

	public string GetLocalizedQuestTitle()
	{
		return Gui.Localize(Gui.GetTitle(this.Quest.GuiElementName), new object[0]);
	}
}
