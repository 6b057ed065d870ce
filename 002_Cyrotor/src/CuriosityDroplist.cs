/*
 * Holds a weighted list of droppable rewards read from XML and picks one, with an optional
 * fallback list for when nothing here can be picked. Pick draws by weight without replacement,
 * skips droppables whose constraints reject the empire, and then tries the fallback with the same
 * arguments.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Xml;
using Cyrotor.Utilities;

public class CuriosityDroplist : DatatableElement
{
	private CuriosityDroplist cachedFallback;

	[XmlIgnore]
	public IDroppable[] Droppables { get; set; }

	/// <summary>
	/// XML elements land here and are cast to IDroppable on set; a null array leaves Droppables
	/// null, which PostDeserialization reports.
	/// </summary>
	[XmlElement("Resource", typeof(DroppableResource))]
	[XmlElement("Fleet", typeof(DroppableFleet))]
	[XmlElement("PirateFleet", typeof(CuriosityDroppableEnemyFleet))]
	[XmlElement("Module", typeof(DroppableModule))]
	[XmlElement("Law", typeof(DroppableReferenceLaw))]
	[XmlElement("Hero", typeof(DroppableReferenceHero))]
	[XmlElement("Unlock", typeof(DroppableReferenceUnlock))]
	[XmlElement("Population", typeof(CuriosityDroppablePopulation))]
	[XmlElement("Improvement", typeof(CuriosityDroppableImprovement))]
	[XmlElement("Play", typeof(DroppableReferencePlay))]
	[XmlElement("NeighboursReveal", typeof(CuriosityDroppableNeighboursReveal))]
	[XmlElement("CuriosityReveal", typeof(CuriosityDroppableCuriosityReveal))]
	[XmlElement("ShipExperience", typeof(CuriosityDroppableShipExperience))]
	public object[] XmlSerializableDroppableElements { get { return this.Droppables; } set { this.Droppables = value?.Cast<IDroppable>().ToArray(); } }

	[XmlElement("Fallback")]
	public XmlNamedReference XmlSerializableFallback { get; set; }

	[XmlIgnore]
	public CuriosityDroplist Fallback
	{
		get
		{
			if (this.cachedFallback == null)
			{
				// Cached once resolution gives a non-null list; a missing reference leaves
				// Fallback null.
				this.cachedFallback = XmlNamedReference.GetInstanceFromXmlReference<CuriosityDroplist>(this.XmlSerializableFallback, ref this.cachedFallback);
			}
			return this.cachedFallback;
		}
	}

	public IDroppable Pick(Empire empire, int randomSeed, GameNode gameNode, GameEntityGUID curiosityGUID)
	{
		IDroppable droppable = null;
		List<IDroppable> list = new List<IDroppable>(this.Droppables.Length);
		list.AddRange(this.Droppables);
		do
		{
			// Each pass rebuilds the generator from the same seed, so the result is fixed for a
			// given seed and list. The draw walks the weights: with weights 3, 1, 6 and draw 5,
			// 5-3=2, 2-1=1, so the third item is picked.
			Cyrotor.Utilities.Random random = new Cyrotor.Utilities.Random(randomSeed);
			int totalWeight = 0;
			for (int i = 0; i < list.Count; i++)
			{
				totalWeight += list[i].Weight;
			}
			// Zero or negative total weight ends the search with nothing picked, leaving it to the
			// fallback.
			if (totalWeight <= 0)
			{
				break;
			}
			int draw = random.Next(0, totalWeight);
			for (int j = 0; j < list.Count; j++)
			{
				if (draw < list[j].Weight)
				{
					droppable = list[j];
					break;
				}
				draw -= list[j].Weight;
			}
			// The drawn item is removed so a rejected one is not drawn again.
			list.Remove(droppable);
			IDroppableWithConstraint droppableWithConstraint;
			if ((droppableWithConstraint = (droppable as IDroppableWithConstraint)) != null && droppableWithConstraint.Constrained && !droppableWithConstraint.CanBePicked(empire, new object[]
			{
				randomSeed,
				gameNode,
				curiosityGUID
			}))
			{
				droppable = null;
			}
		}
		while (droppable == null && list.Count > 0);
		// The fallback gets the same seed, node and GUID.
		if (droppable == null && this.Fallback != null)
		{
			droppable = this.Fallback.Pick(empire, randomSeed, gameNode, curiosityGUID);
		}
		return droppable;
	}

	public override void PostDeserialization()
	{
		base.PostDeserialization();
		if (this.Droppables == null)
		{
			Data.LogError("CuriosityDroplist '{0}' has invalid droppables", new object[]
			{
				this.Name
			});
			return;
		}
		for (int i = 0; i < this.Droppables.Length; i++)
		{
			// Each droppable is passed this list's name after loading.
			this.Droppables[i].PostDeserialization(this.Name);
		}
	}
}
