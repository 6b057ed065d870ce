/*
 * Asset holding the table of render layers, with a capacity constant of 32, loaded from Resources
 * and cached. Each LayerInfo stores its own slot index, a UID and a draw order. Slot FirstIndex
 * holds the default layer and slot InvalidIndex the invalid one. GetSortedIndexList orders slot
 * indices by draw order through a comparer bound to this asset, and LayerUIDToIndex maps a UID
 * back to its slot.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

// The AgeLayerDescriptor is an asset displaying a listing of all possible layers.
public class AgeLayerDescriptor : ScriptableObject
{
public static readonly int					LayerCapacity				= 32;

private static readonly string				ProjectDescriptorAssetPath  = "Age";
private static readonly string				ProjectDescriptorName		= "LayerDescriptor";

/// <summary>
/// Loads from Resources/Age/LayerDescriptor on first access. If the asset is missing, an error is
/// logged and null is returned, so the next access tries the load again.
/// </summary>
public static AgeLayerDescriptor			Instance					{ get { if (instance == null) { instance = Resources.Load<AgeLayerDescriptor>(ProjectDesciptorAssetPathAndName); if (instance == null) { Age.LogError("No AgeLayerDescriptor found in Resources/Age/LayerDescriptor!"); } } return instance; } }
public static string						ProjectDesciptorAssetPathAndName			{ get { return ProjectDescriptorAssetPath + "/" + ProjectDescriptorName; } }

LayerIndexListComparer						IndexListComparer			{ get { if (indexListComparer == null) { indexListComparer = new LayerIndexListComparer(); indexListComparer.LayerDescriptor = this; } return indexListComparer; } }

[Serializable]
public struct LayerInfo
{
public uint					Index;
public bool					Enabled;
public string				Name;
public uint					UID;
public int					DrawOrder;

public LayerInfo(uint index, string name, uint uid, int drawOrder) { Index = index; Name = name; UID = uid; Enabled = true; DrawOrder = drawOrder; }
}

private class LayerIndexListComparer : Comparer<uint>
{
public AgeLayerDescriptor	LayerDescriptor;
/// <summary>
/// Compares slot indices by the draw order of the layers they point to.
/// </summary>
public override int Compare(uint x, uint y) { return LayerDescriptor.Layers[x].DrawOrder.CompareTo(LayerDescriptor.Layers[y].DrawOrder); }
}

public LayerInfo[]							Layers;

static AgeLayerDescriptor					instance					= null;

[SerializeField]
uint										lastUID						= 0;

LayerIndexListComparer						indexListComparer			= null;

public static int							LayerDrawOrderComparison(LayerInfo a, LayerInfo b)	{ return a.DrawOrder.CompareTo(b.DrawOrder); }

/// <summary>
/// Example: draw orders {-1, 0, 5, 2} give [0, 1, 3, 2]. Array.Sort is unstable, so equal draw
/// orders may come out in any order.
/// </summary>
public uint[]								GetSortedIndexList()						{ uint[] list = new uint[Layers.Length]; for (uint i = 0; i < list.Length; ++i) { list[i] = i; } Array.Sort(list, IndexListComparer); return list; }
/// <summary>
/// Returns LayerCapacity (32) when no layer has the UID, which is past the last slot of any table
/// within capacity.
/// </summary>
public uint									LayerUIDToIndex(uint layerUID)				{ for (uint i = 0; i < Layers.Length; ++i) { if (Layers[i].UID == layerUID) { return i; } } return (uint)LayerCapacity; }

/// <summary>
/// Builds a two-slot table. Default takes the next UID before Invalid does, so from lastUID 0
/// Default gets 0, Invalid gets 1, and lastUID ends at 2. Invalid's draw order of -1 places it
/// below Default's 0.
/// </summary>
private void								Init()										{ Layers = new LayerInfo[AgeLayerIndex.FirstIndex + 1]; Layers[AgeLayerIndex.FirstIndex] = new LayerInfo(AgeLayerIndex.FirstIndex, "Default", lastUID++, 0); if (AgeLayerIndex.InvalidIndex < AgeLayerIndex.FirstIndex) { Layers[AgeLayerIndex.InvalidIndex] = new LayerInfo(AgeLayerIndex.InvalidIndex, "Invalid", lastUID++, -1); } }
/// <summary>
/// The running maximum starts at 0, so the result is at least 1 even when every order is negative;
/// orders -1 and 0 give 1.
/// </summary>
private int									NewDrawOrder()								{ int drawOrder = 0; for (int i = 0; i < Layers.Length; ++i) { drawOrder = Math.Max(Layers[i].DrawOrder, drawOrder); } return drawOrder + 1; }
/// <summary>
/// Sorts a copy by draw order and renumbers consecutively from -1, writing back through each
/// layer's Index. Example: orders {-1, 0, 7, 3} become {-1, 0, 2, 1}.
/// </summary>
private void								CleanDrawOrders()							{ LayerInfo[] layers = new LayerInfo[Layers.Length]; Layers.CopyTo(layers, 0); Array.Sort(layers, LayerDrawOrderComparison); for (int i = 0; i < layers.Length; ++i) { uint layerIndex = layers[i].Index; Layers[layerIndex].DrawOrder = i - 1; } }
private bool								CheckIDUniqueness()							{
																							// Starts at FirstIndex, so the invalid slot is not
																							// compared with the others.
																							for (int i = (int)AgeLayerIndex.FirstIndex; i < Layers.Length; ++i)
																							{
																								for (int j = i + 1; j < Layers.Length; ++j)
																								{
																									if (Layers[i].UID == Layers[j].UID) { return false; }
																								}
																							}
																							return true;
																						}

}
