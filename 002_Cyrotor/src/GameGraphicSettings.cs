/*
 * Holds graphics debug toggles plus ten custom float slots and ten custom color slots.
 * SetCustomShaderParameter pushes those slots into global shader state under index-suffixed names.
 * UpdateSavedSettings does nothing.
 */
using System;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Graphics;
using UnityEngine;

public class GameGraphicSettings
{
  public bool GenerateStandardTextureAtlas;
  public bool GenerateStandardTextureAtlasVerbose;
  public bool GenerateMultiResolutionCubemap;
  public bool[] CustomTemporary = new bool[10];
  public bool ShowCustomTemporary;
  public float[] CustomShaderParameters = new float[10];
  public bool ShowCustomShaderParameter;
  public Color32[] CustomShaderColorParameters = new Color32[10];
  public bool ShowCustomShaderColorParameter;
  public bool ShowPrimitiveLayerMask;
  public bool ShowInternalParameters;
  /// <summary>
  /// Every bit is set by default.
  /// </summary>
  public UInt64 PrimitiveLayerMask = UInt64.MaxValue;
  public bool ShowInstancingMeshInScene;
  public bool ShowInternalTools;
  public bool UseInstancingForCircle = true;
  public bool UseInstancingForLine = true;
  public bool UseInstancingForQuad = true;
  public bool InstancingVerbose;

  public void SetCustomShaderParameter()
  {
    for(int i = 0; i < CustomShaderParameters.Length; i++)
    {
      // Slot i becomes the global _CustomShader{i}, so index 3 sets _CustomShader3, and the array
      // length decides how many are set.
      HxGlobalShaderState.SetGlobalFloat(string.Format("_CustomShader{0}", i), CustomShaderParameters[i]);
    }

    for(int i = 0; i < CustomShaderColorParameters.Length; i++)
    {
      // Assigning Color32 to Color turns byte channels 0 to 255 into floats 0 to 1, so 255 becomes
      // 1.0 in the vector.
      Color color = CustomShaderColorParameters[i];
      Vector4 value = new Vector4(color.r, color.g, color.b, color.a);
      HxGlobalShaderState.SetGlobalVector(string.Format("_CustomColorShader{0}", i), value);
    }
  }

  public void UpdateSavedSettings(bool updatePrimitiveMask)
  {
  }
}
