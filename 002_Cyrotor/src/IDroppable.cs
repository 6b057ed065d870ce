/*
 * Serializable drop entry with duplicate, weight and max-turn settings. It also carries GUI data:
 * a symbol, a category with icon and colors, a GUI string, and tooltip content for an empire. It
 * declares its own equality check against another droppable, and PostDeserialization takes a
 * parent name.
 */
using Cyrotor.IO;
using Cyrotor.Serialization;
using UnityEngine;

public interface IDroppable : IBinarySerializable, ISerializable
{
	bool CanHaveDuplicate { get; }
	int Weight { get; }
	int MaxTurn { get; }
	string GUISymbol { get; }
	string Category { get; }
	Texture2D CategoryIcon { get; }
	Color CategoryColor { get; }
	Color SubCategoryColor { get; }
	bool Equals(IDroppable other);
	string ToGuiString();
	void PostDeserialization(Cyrotor.StaticString parent);
	void ComputeToolTipContent(AgeTooltip tooltip, Empire empire);
}
