/*
 * Quest target naming a game entity by GUID. Only the GUID is serialized, equality compares the
 * GUIDs of two entity targets, and in verbose quest mode ToString appends the resolved entity.
 */
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

public struct QuestTargetEntity : IQuestTarget, ISerializable
{
	public GameEntityGUID GUID;

	public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		GUID = serializer.SerializeAttribute("GUID", GUID);
	}

	public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public bool Equals(IQuestTarget other)
	{
		// Any target that is not a QuestTargetEntity is never equal.
		if (!(other is QuestTargetEntity))
		{
			return false;
		}
		return ((QuestTargetEntity)other).GUID == GUID;
	}

	public override string ToString()
	{
		string text = string.Empty;
		if (GameManager.Preferences.QuestVerboseMode)
		{
			IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
			// A missing repository service or an unknown GUID leaves the suffix empty.
			if (gameEntityRepositoryService != null && gameEntityRepositoryService.TryGetValue(GUID, out var value))
			{
				text = ": " + value.ToString();
			}
		}
		return "Quest Target Entity#" + GUID.ToString() + text;
	}
}
