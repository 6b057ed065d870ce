/*
 * Keeps parallel serialized arrays of shader property names and values for floats, vectors, colors
 * and textures, and turns them into global shader properties at render time. Each UpdateGUI call
 * runs Refresh, which creates or clears a private CommandBuffer and records a set-global command
 * for every float, vector and color name that has a matching value. The main command buffer then
 * executes that buffer on this primitive's layer. The Add and Remove methods grow or shrink a name
 * array together with its value array, replacing both arrays each time. The public getters return
 * the arrays themselves.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Cyrotor;
using UnityEngine.Rendering;

/// <summary>
/// AgePrimitiveGlobalPropertyBlock.
/// </summary>
public class AgePrimitiveGlobalPropertyBlock : AgePrimitive
{
    [SerializeField]
    private string[] materialFloatPropertyNames = null; // Material float property names
    [SerializeField]
    private float[] materialFloatPropertyValues = null; // Material float property values
    [SerializeField]
    private string[] materialVectorPropertyNames = null; // Material vector property names
    [SerializeField]
    private Vector4[] materialVectorPropertyValues = null; // Material vector property values

    [SerializeField]
    private string[] materialTexturePropertyNames = null; // Material texture property names
    [SerializeField]
    private Texture[] materialTexturePropertyValues = null; // Material texture property values
    [SerializeField]
    private string[] materialColorPropertyNames = null; // Material color property names
    [SerializeField]
    private Color[] materialColorPropertyValues = null; // Material color property values

	/// <summary>
	/// Created on the first Refresh and cleared on later ones, so commands do not pile up across
	/// updates.
	/// </summary>
	private CommandBuffer commandBuffer;

    #region Reflection
    public string[] FloatPropertyNames { get { return materialFloatPropertyNames; } }
    public string[] ColorPropertyNames { get { return materialColorPropertyNames; } }
    public string[] VectorPropertyNames { get { return materialVectorPropertyNames; } }
    public string[] TexturePropertyNames { get { return materialTexturePropertyNames; } }
    public float[] FloatPropertyValues { get { return materialFloatPropertyValues; } }
    public Color[] ColorPropertyValues { get { return materialColorPropertyValues; } }
    public Vector4[] VectorPropertyValues { get { return materialVectorPropertyValues; } }
    public Texture[] TexturePropertyValues { get { return materialTexturePropertyValues; } }
    
    #endregion

    /// <summary>
    /// Refresh this instance.
    /// </summary>
    public void Refresh()
    {
		if (commandBuffer == null) {
			commandBuffer = new CommandBuffer();
		} else {
			commandBuffer.Clear();
		}
        // floats
        int floatNames = (materialFloatPropertyNames != null ? materialFloatPropertyNames.Length : 0);
        int floatValues = (materialFloatPropertyValues != null ? materialFloatPropertyValues.Length : 0);

        // Names and values pair by index only up to the shorter array, and a null array counts as
        // empty; 3 names with 2 values set 2 globals. Vectors and colors below follow the same
        // rule.
        int floatProps = System.Math.Min(floatNames, floatValues);

        for (int i = 0; i < floatProps; ++i)
        {
			commandBuffer.SetGlobalFloat(materialFloatPropertyNames [i], materialFloatPropertyValues [i]);
        }

        // vectors
        int vectorNames = (materialVectorPropertyNames != null ? materialVectorPropertyNames.Length : 0);
        int vectorValues = (materialVectorPropertyValues != null ? materialVectorPropertyValues.Length : 0);

        int vectorProps = System.Math.Min(vectorNames, vectorValues);

        for (int i = 0; i < vectorProps; ++i)
        {
			commandBuffer.SetGlobalVector(materialVectorPropertyNames[i], materialVectorPropertyValues[i]);
        }

        // colors
        int colorNames = (materialColorPropertyNames != null ? materialColorPropertyNames.Length : 0);
        int colorValues = (materialColorPropertyValues != null ? materialColorPropertyValues.Length : 0);

        int colorProps = System.Math.Min(colorNames, colorValues);

        for (int i = 0; i < colorProps; ++i)
        {
			commandBuffer.SetGlobalColor(materialColorPropertyNames[i], materialColorPropertyValues[i]);
        }
    }

    public override void UpdateGUI()
    {
        // The buffer is rebuilt on every call before it runs, so edits to the value arrays show on
        // the next update.
        Refresh();
		AgeRenderManager.CommandBufferContainer.MainCommandBuffer.ExecuteCommandBuffer (commandBuffer, LayerIndex.Index);
    }
    
    #region * AddProperty
    public void AddFloat(string name)
    {
        AddProperty(name, ref materialFloatPropertyNames, ref materialFloatPropertyValues);
    }

    public void AddVector(string name)
    {
        AddProperty(name, ref materialVectorPropertyNames, ref materialVectorPropertyValues);
    }

    public void AddColor(string name)
    {
        AddProperty(name, ref materialColorPropertyNames, ref materialColorPropertyValues);
    }

    public void AddTexture(string name)
    {
        AddProperty(name, ref materialTexturePropertyNames, ref materialTexturePropertyValues);
    }
    #endregion

    #region * RemoveProperty
    public void RemoveFloat(int atIndex)
    {
        RemoveProperty(atIndex, ref materialFloatPropertyNames, ref materialFloatPropertyValues);
    }

    public void RemoveColor(int atIndex)
    {
        RemoveProperty(atIndex, ref materialColorPropertyNames, ref materialColorPropertyValues);
    }

    public void RemoveVector(int atIndex)
    {
        RemoveProperty(atIndex, ref materialVectorPropertyNames, ref materialVectorPropertyValues);
    }

    public void RemoveTexture(int atIndex)
    {
        RemoveProperty(atIndex, ref materialTexturePropertyNames, ref materialTexturePropertyValues);
    }
    #endregion

    /// <summary>
    /// Null arrays start as empty; both are replaced by copies one longer, with the new name last
    /// and the new value left at default(T): 0, a zero vector, a zero color or a null texture.
    /// </summary>
    private void AddProperty<T>(string newPropertyName, ref string[] propertyNames, ref T[] propertyValues)
    {
        if (propertyNames == null) propertyNames = new string[0];
        if (propertyValues == null) propertyValues = new T[0];
        string[] newPropertyNames = new string[propertyNames.Length + 1];
        T[] newPropertyValues = new T[propertyValues.Length + 1];

        // Written before the copy; CopyTo fills only indices 0..Length-1, so the new last slot
        // keeps the name.
        newPropertyNames[propertyNames.Length] = newPropertyName;

        propertyNames.CopyTo(newPropertyNames, 0);
        propertyValues.CopyTo(newPropertyValues, 0);

        propertyNames = newPropertyNames;
        propertyValues = newPropertyValues;
    }

    /// <summary>
    /// Builds arrays one shorter, copying the entries before idx and then shifting the later ones
    /// down by one, so [a,b,c] with idx 1 becomes [a,c]. An empty value array returns early, and an
    /// idx outside 0..Length-1 makes Array.Copy throw.
    /// </summary>
    private void RemoveProperty<T>(int idx, ref string[] propertyNames, ref T[] propertyValues)
    {
        if (propertyValues.Length == 0)
            return;

        string[] newPropertyNames = new string[propertyNames.Length - 1];
        T[] newPropertyValues = new T[propertyValues.Length - 1];

        Array.Copy(propertyNames, 0, newPropertyNames, 0, idx);
        Array.Copy(propertyValues, 0, newPropertyValues, 0, idx);
        // When idx is the last index, nothing after it needs shifting.
        if (idx < propertyNames.Length - 1)
        {
            Array.Copy(propertyNames, idx + 1, newPropertyNames, idx, propertyNames.Length - idx - 1);
            Array.Copy(propertyValues, idx + 1, newPropertyValues, idx, propertyValues.Length - idx - 1);
        }

        propertyNames = newPropertyNames;
        propertyValues = newPropertyValues;
    }
}
