/*
 * Serializable reference to a render layer, kept by UID. Its table slot is resolved lazily through
 * AgeLayerDescriptor and cached, and index 0 (InvalidIndex) means not yet resolved. Equality and
 * hashing use the UID alone.
 */
using System;
using UnityEngine;

[Serializable]
public struct AgeLayerIndex
{
public static readonly uint			InvalidIndex			= 0;
public static readonly uint			FirstIndex				= 1;

/// <summary>
/// Starts unresolved but holds the default layer's UID, so its first Index read resolves to that
/// layer.
/// </summary>
public static AgeLayerIndex			Default					{ get { return new AgeLayerIndex() { index = InvalidIndex, layerUID = FirstLayerUID }; } }
public static uint					InvalidLayerUID			{ get { return AgeLayerDescriptor.Instance.Layers[InvalidIndex].UID; } }
public static uint					FirstLayerUID			{ get { return AgeLayerDescriptor.Instance.Layers[FirstIndex].UID; } }
/// <summary>
/// A read while the cached slot is InvalidIndex looks the UID up. An unknown UID, or one mapping to
/// the invalid slot, logs a warning and falls back to FirstIndex.
/// </summary>
public uint							Index					{ get { if (index == InvalidIndex) { FetchIndex(); } return index; } set { index = value; } }
/// <summary>
/// Shifts the stored field directly, without the lookup; index 3 gives 0b1000.
/// </summary>
public uint							Mask					{ get { return 1u << (int)index; } }
public uint							UID						{ get { return layerUID; } }

[SerializeField]
uint								layerUID;
[SerializeField]
uint								index;

void								FetchIndex()			{ index = AgeLayerDescriptor.Instance.LayerUIDToIndex(layerUID); if (index < FirstIndex || index >= AgeLayerDescriptor.Instance.Layers.Length) { Age.LogWarning("Invalid Layer UID"); index = FirstIndex; } }

public static bool					operator == (AgeLayerIndex a, AgeLayerIndex b)	{ return a.layerUID == b.layerUID; }
public static bool					operator != (AgeLayerIndex a, AgeLayerIndex b)	{ return !(a == b);	}

/// <summary>
/// In play mode a changed UID clears the cached slot, so the next Index read resolves it again.
/// Outside play mode the cached slot is kept.
/// </summary>
public static void					ApplyNewUID(ref AgeLayerIndex layerIndex, uint newUID) {	if (Application.isPlaying) { if (layerIndex.layerUID != newUID) { layerIndex.index = InvalidIndex; } } layerIndex.layerUID = newUID; }

public override string				ToString()										{ return string.Format("AgeLayerIndex [UID: {0} Index: {1}]", layerUID, index); }
public override bool				Equals(object obj)								{ return obj is AgeLayerIndex && this == (AgeLayerIndex)obj; }
public override int					GetHashCode()									{ return layerUID.GetHashCode(); }
}
