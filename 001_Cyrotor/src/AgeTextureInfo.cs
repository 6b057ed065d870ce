/*
 * Fixed-layout texture description that can be marshalled to native code, with Name marshalled as
 * an ANSI C string pointer.
 */
using System;

using UnityEngine;
using System.Runtime.InteropServices;

// Define a std-layout texture description
public struct AgeTextureInfo
{
    [MarshalAs(UnmanagedType.LPStr)]
    public string       Name;
    public AgeAssetDataId  AtlasId;
    public Vector4         Size;
    public Vector4         Uv;

    public bool IsFlushable
    {
        // True only for a non-null, non-empty Name.
        get { return !String.IsNullOrEmpty(Name); }
    }
}
