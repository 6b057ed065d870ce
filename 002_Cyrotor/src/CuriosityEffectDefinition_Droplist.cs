/*
 * Curiosity effect that draws a reward from a list of droplists. The droplists are resolved from
 * XML references on first use. Apply asks them in order for a pick, allocates the first droppable
 * returned and returns its effect info.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Xml;
using System;
using Cyrotor.Serialization;
using Cyrotor.Unity.Xml;
using System.Xml.Serialization;


public class CuriosityEffectDefinition_Droplist : CuriosityEffectDefinition
{
	private CuriosityDroplist[] droplists;

	public CuriosityEffectDefinition_Droplist()
	{
	}

	[XmlElement(ElementName = "Droplist", Type = typeof(XmlNamedReference))]
	public XmlNamedReference[] DropListReferences { get; set; }
	/// <summary>
	/// Resolves the array once and caches it with any null entries included, so each missing name
	/// is logged only on the first read. Each entry lines up with the reference at the same index.
	/// </summary>
	[XmlIgnore]
	public CuriosityDroplist[] Droplists
	{
		get
		{
			if (this.droplists == null)
			{
				CuriosityDroplist[] array = null;
				XmlNamedReference.GetInstancesFromXmlReferences<CuriosityDroplist>(this.DropListReferences, ref array);
				this.droplists = array;
				for (int i = 0; i < array.Length; i++)
				{
					if (array[i] == null)
					{
						Data.LogError("Droplist '{0}' could not be found in Droplist database.", new object[]
						{
							this.DropListReferences[i]
						});
					}
				}
			}
			return this.droplists;
		}
	}

	/// <summary>
	/// Each droplist picks with the same seed, node and curiosity GUID. With three droplists where
	/// the first returns null and the second returns a droppable, the third is never asked. The
	/// allocation receives the node at index 0 and the GUID at index 1. Returns null when no
	/// droplist picks anything.
	/// </summary>
	public override CuriosityEffectInfo Apply(Empire empire, Curiosity curiosity, int applicationSeed, int effectIndex)
	{
		Game.AssertNotNull(empire);
		Game.AssertNotNull(curiosity);
		StarSystemNode node = curiosity.GetNode();
		Game.AssertNotNull(node);
		int droplistIndex = 0;
		while (droplistIndex < this.Droplists.Length)
		{
			CuriosityDroplist curiosityDroplist = this.Droplists[droplistIndex];
			IDroppable droppable = curiosityDroplist.Pick(empire, applicationSeed, node, curiosity.GUID);
			if (droppable != null)
			{
				Data.Assert(droppable is ICuriosityDroppable, "Invalid curiosity Droplist droppable type: {0}", new object[]
				{
					droppable.GetType()
				});
				ICuriosityDroppable curiosityDroppable = droppable as ICuriosityDroppable;
				global::IDroppableWithRewardAllocation droppableWithRewardAllocation = curiosityDroppable;
				droppableWithRewardAllocation.AllocateRewardTo(empire, new object[]
				{
					node,
					curiosity.GUID
				});
				return curiosityDroppable.GetCuriosityEffectInfo(empire, node);
			}
			else
			{
				droplistIndex++;
			}
		}
		return null;
	}

	/// <summary>
	/// Only logs a data error, and only when no droplist reference was loaded.
	/// </summary>
	public override void PostDeserialization(StaticString curiosityName)
	{
		base.PostDeserialization(curiosityName);
		if (this.DropListReferences == null)
		{
			Data.LogError("Curiosity {0} has invalid LootEffects.", new object[]
			{
				curiosityName
			});
		}
	}
}
