/*
 * Asset listing the shaders for one render technique descriptor. AddShader creates the list if
 * needed, skips duplicates, then drops null entries.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class AgeShaderCollection : ScriptableObject
{
    private static readonly string FrameworkParentFolder = "Assets/Plugins";
    private static readonly string ShaderFolder = "Assets/Shaders";

    public AgeRenderTechniqueDescriptor RenderTechnique;
    public List<Shader> Shaders;

    // private section
    [SerializeField]
    private bool isFrameworkCollection = false;

    public bool IsFrameworkCollection
    {
        get { return isFrameworkCollection; }
        // The setter only logs an error and keeps the stored value, so the flag can change only
        // through the serialized field.
        set { Age.LogError("Can not change IsFrameworkEditor in player"); }
    }

    public void AddShader(Shader shader)
    {
        if (Shaders == null)
        {
            Shaders = new List<Shader>();
        }

        if (Shaders.Contains(shader))
        {
            return;
        }

        Shaders.Add(shader);
        // Runs only when a shader was actually added, and also removes nulls left by earlier
        // removals.
        CleanShaderList();
    }

    public void CleanShaderList()
    {
        // The index advances only when nothing was removed, so adjacent nulls are all caught.
        // Unity's null check also matches destroyed shaders.
        for (int i = 0; i < Shaders.Count;)
        {
            if (Shaders[i] == null)
            {
                Shaders.RemoveAt(i);
            }
            else
            {
                ++i;
            }
        }
    }

}
