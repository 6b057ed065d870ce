/*
 * Filter that names an entity variable; its Check passes when the two given entities, asserted
 * non-null, have different GUIDs.
 */
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;

public class QuestFilterDifferentEntity
{
	public QuestFilterDifferentEntity()
	{
	}

	[XmlAttribute("EntityVarName")]
	public string EntityVarName { get; set; }

	public bool Check(IGameEntity entity1, IGameEntity entity2)
	{
		Game.AssertNotNull(entity1);
		Game.AssertNotNull(entity2);
		return !entity1.GUID.Equals(entity2.GUID);
	}
}
