/*
 * Stores quest variables and saves them in a form that survives a reload. On write, variables
 * holding game entities become GUID lists, and other values go through the quest management
 * service. On read, GUID lists are parked in variableGUIDsToLoad and become entity variables only
 * when Load runs; other variables are added at once. Release empties both collections.
 */
using System.Collections.Generic;
using System.Linq;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;

public class QuestVariableRepository : ISerializable
{
	/// <summary>
	/// Variable name to saved entity GUIDs, waiting for Load to resolve them.
	/// </summary>
	private Dictionary<string, List<GameEntityGUID>> variableGUIDsToLoad;

	public List<QuestVariable> QuestVariables { get; internal set; }

	public virtual IEnumerable<QuestVariable> AllQuestVariables
	{
		get
		{
			return QuestVariables;
		}
	}

	public QuestVariableRepository()
	{
		variableGUIDsToLoad = new Dictionary<string, List<GameEntityGUID>>();
		QuestVariables = new List<QuestVariable>();
	}

	public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		IQuestManagementService questManagementService = Services.GetService<IQuestManagementService>();
		// The write and read branches must produce the same sequence: the count, then a name and a
		// value for each variable.
		if (serializer.Mode == Serializer.SerializationMode.Write)
		{
			serializer.SerializeElement("CountQuestVariables", QuestVariables.Count);
			foreach (QuestVariable questVariable in QuestVariables)
			{
				questVariable.Name = serializer.SerializeElement("VarName", questVariable.Name);
				if (questVariable.TryGetValue<IGameEntity>(out var value) && value != null)
				{
					List<GameEntityGUID> entityGuids = new List<GameEntityGUID>();
					// An enumerable variable saves the GUIDs of its non-null entities, so three
					// entities with one null give two GUIDs; otherwise the single entity's GUID is
					// saved.
					if (questVariable.TryGetEnumerableValue<IGameEntity>(out var enumerableValue))
					{
						foreach (IGameEntity item in enumerableValue)
						{
							if (item != null)
							{
								entityGuids.Add(item.GUID);
							}
						}
					}
					else
					{
						entityGuids.Add(value.GUID);
					}
					questManagementService.SerializeVariable(serializer, versionProvider, entityGuids);
				}
				else
				{
					questManagementService.SerializeVariable(serializer, versionProvider, questVariable.Object);
				}
			}
			return;
		}
		int variableCount = 0;
		variableCount = serializer.SerializeElement("CountQuestVariables", variableCount);
		for (int i = 0; i < variableCount; i++)
		{
			QuestVariable loadedVariable = new QuestVariable();
			loadedVariable.Name = serializer.SerializeElement("VarName", loadedVariable.Name);
			loadedVariable.Object = questManagementService.SerializeVariable(serializer, versionProvider, loadedVariable.Object);
			// Any value read back as a GUID sequence is deferred to Load; a later duplicate name
			// overwrites the earlier entry.
			if (loadedVariable.TryGetEnumerableValue<GameEntityGUID>(out var entityGUIDs))
			{
				variableGUIDsToLoad[loadedVariable.Name] = entityGUIDs.ToList();
			}
			else
			{
				QuestVariables.Add(loadedVariable);
			}
		}
	}

	public virtual QuestVariable GetVariableByName(string variableName)
	{
		for (int i = 0; i < QuestVariables.Count; i++)
		{
			QuestVariable questVariable = QuestVariables[i];
			if (questVariable.Name.Equals(variableName))
			{
				return questVariable;
			}
		}
		return null;
	}

	public virtual void Load()
	{
		IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
		Game.AssertNotNull(gameEntityRepositoryService);
		foreach (KeyValuePair<string, List<GameEntityGUID>> item in variableGUIDsToLoad)
		{
			List<object> entities = new List<object>();
			List<GameEntityGUID> value = item.Value;
			for (int i = 0; i < value.Count; i++)
			{
				// Entities that no longer exist are dropped, so a rebuilt variable may hold fewer
				// entities or none, yet it is still added.
				if (gameEntityRepositoryService.TryGetValue(value[i], out var entity))
				{
					entities.Add(entity);
				}
				else if (GameManager.Preferences.QuestVerboseMode)
				{
					Quest.Log("[Quests] Quest variable {0} references entity GUID {1} which does not exist anymore", item.Key, value[i]);
				}
			}
			QuestVariable rebuiltVariable = new QuestVariable(item.Key, entities);
			// Rebuilt variables are appended after those read directly, so the list order can
			// differ from the saved order.
			QuestVariables.Add(rebuiltVariable);
		}
		// Cleared so a second Load does not add the same variables again.
		variableGUIDsToLoad.Clear();
	}

	public virtual void Release()
	{
		QuestVariables.Clear();
		variableGUIDsToLoad.Clear();
	}
}
