/*
 * Pushes per-renderer shader overrides onto the MeshRenderer of its object every frame, in edit
 * mode as well as play mode. Four pairs of parallel serialized arrays hold names and values for
 * floats, vectors, textures and colors, matched by index. Update reads the renderer's current
 * property block, overwrites the listed properties and writes the block back. The Add and Remove
 * methods grow or shrink a pair together so that names and values stay aligned by index.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

[ExecuteInEditMode]
public class MaterialPropertyBlockAdder : Cyrotor.Unity.Framework.Behaviour
{
    /// <summary>
    /// These getters hand out the backing arrays themselves, so element changes made through them
    /// reach Update on its next call.
    /// </summary>
    public string[] FloatPropertyNames { get { return materialFloatPropertyNames; } }
    public string[] ColorPropertyNames { get { return materialColorPropertyNames; } }
    public string[] VectorPropertyNames { get { return materialVectorPropertyNames; } }
    public string[] TexturePropertyNames { get { return materialTexturePropertyNames; } }

    public float[] FloatPropertyValues { get { return materialFloatPropertyValues; } }
    public Color[] ColorPropertyValues { get { return materialColorPropertyValues; } }
    public Vector4[] VectorPropertyValues { get { return materialVectorPropertyValues; } }
    public Texture[] TexturePropertyValues { get { return materialTexturePropertyValues; } }

    /// <summary>
    /// FormerlySerializedAs lets Unity load float names saved under the field name
    /// materialPropertyNames into this field.
    /// </summary>
    [FormerlySerializedAs("materialPropertyNames")]
    [SerializeField]
    private string[] materialFloatPropertyNames = new string[0];

    [SerializeField]
    private string[] materialVectorPropertyNames = new string[0];

    [SerializeField]
    private string[] materialTexturePropertyNames = new string[0];

    [SerializeField]
    private string[] materialColorPropertyNames = new string[0];

    /// <summary>
    /// Each values array pairs with the names array of the same kind by index. Update uses only the
    /// entries present in both arrays of a pair.
    /// </summary>
    [FormerlySerializedAs("materialPropertyValues")]
    [SerializeField]
    private float[] materialFloatPropertyValues;

    [SerializeField]
    private Vector4[] materialVectorPropertyValues;

    [SerializeField]
    private Texture[] materialTexturePropertyValues;

    [SerializeField]
    private Color[] materialColorPropertyValues;

    /// <summary>
    /// Cached on the first Update that finds a renderer. While the object has none, it stays null
    /// and is looked up again every frame.
    /// </summary>
    private MeshRenderer meshRenderer;
    /// <summary>
    /// Reused across frames, so Update does not allocate a new block on each call.
    /// </summary>
    private MaterialPropertyBlock materialPropertyBlock;

    public void Update()
    {
        if (meshRenderer == null)
        {
            meshRenderer = GetComponent<MeshRenderer>();
            if (meshRenderer == null)
                return;
        }

        if (materialPropertyBlock == null)
        {
            materialPropertyBlock = new MaterialPropertyBlock();
        }

        // Reading the renderer's block first keeps properties that other code set on it. Only the
        // listed names are overwritten before the write-back.
        meshRenderer.GetPropertyBlock(materialPropertyBlock);

        // Only indices present in both arrays are applied: with 3 float names and 2 values, count
        // is 2 and the third name is ignored. A null array counts as length 0.
        int floatCount = this.materialFloatPropertyNames != null ? this.materialFloatPropertyNames.Length : 0;
        int floatValueCount = this.materialFloatPropertyValues != null ? this.materialFloatPropertyValues.Length : 0;
        int count = Math.Min(floatCount, floatValueCount);
        for (int i = 0; i < count; ++i)
        {
            materialPropertyBlock.SetFloat(this.materialFloatPropertyNames[i], this.materialFloatPropertyValues[i]);
        }

        int vectorCount = this.materialVectorPropertyNames != null ? this.materialVectorPropertyNames.Length : 0;
        int vectorValueCount = this.materialVectorPropertyValues != null ? this.materialVectorPropertyValues.Length : 0;
        count = Math.Min(vectorCount, vectorValueCount);
        for (int i = 0; i < count; ++i)
        {
            materialPropertyBlock.SetVector(this.materialVectorPropertyNames[i], this.materialVectorPropertyValues[i]);
        }

        int textureCount = this.materialTexturePropertyNames != null ? this.materialTexturePropertyNames.Length : 0;
        int textureValueCount = this.materialTexturePropertyValues != null ? this.materialTexturePropertyValues.Length : 0;
        count = Math.Min(textureCount, textureValueCount);
        for (int i = 0; i < count; ++i)
        {
            // A null texture entry is skipped, so the block keeps whatever texture it already held
            // for that name instead of being set to null.
            if (materialTexturePropertyValues[i] == null)
                continue;

            materialPropertyBlock.SetTexture(this.materialTexturePropertyNames[i], this.materialTexturePropertyValues[i]);
        }

        int colorCount = this.materialColorPropertyNames != null ? this.materialColorPropertyNames.Length : 0;
        int colorValueCount = this.materialColorPropertyValues != null ? this.materialColorPropertyValues.Length : 0;
        count = Math.Min(colorCount, colorValueCount);
        for (int i = 0; i < count; ++i)
        {
            materialPropertyBlock.SetColor(this.materialColorPropertyNames[i], this.materialColorPropertyValues[i]);
        }

        // Without this call the changes stay in the local block and never reach the renderer.
        meshRenderer.SetPropertyBlock(materialPropertyBlock);
    }

    /// <summary>
    /// Each Add appends the name with a default value (0, zero vector, zero color or null texture)
    /// at the same index. Each Remove deletes that index from both arrays of its kind.
    /// </summary>
    public void AddFloat(string name)
    {
        AddProperty<float>(name, ref this.materialFloatPropertyNames, ref this.materialFloatPropertyValues);
    }

    public void AddVector(string name)
    {
        AddProperty<Vector4>(name, ref this.materialVectorPropertyNames, ref this.materialVectorPropertyValues);
    }

    public void AddColor(string name)
    {
        AddProperty<Color>(name, ref this.materialColorPropertyNames, ref this.materialColorPropertyValues);
    }

    public void AddTexture(string name)
    {
        AddProperty<Texture>(name, ref this.materialTexturePropertyNames, ref this.materialTexturePropertyValues);
    }

    public void RemoveFloat(int atIndex)
    {
        RemoveProperty<float>(atIndex, ref this.materialFloatPropertyNames, ref this.materialFloatPropertyValues);
    }

    public void RemoveColor(int atIndex)
    {
        RemoveProperty<Color>(atIndex, ref this.materialColorPropertyNames, ref this.materialColorPropertyValues);
    }

    public void RemoveVector(int atIndex)
    {
        RemoveProperty<Vector4>(atIndex, ref this.materialVectorPropertyNames, ref this.materialVectorPropertyValues);
    }

    public void RemoveTexture(int atIndex)
    {
        RemoveProperty<Texture>(atIndex, ref this.materialTexturePropertyNames, ref this.materialTexturePropertyValues);
    }

    /// <summary>
    /// Builds arrays one element longer and writes the new name into the last slot, then copies the
    /// old entries into the front. The copy stops before the last slot, so the new name survives.
    /// Both ref fields are then replaced, so an array handed out earlier by a getter no longer
    /// reflects the component.
    /// </summary>
    private void AddProperty<T>(string newPropertyName, ref string[] propertyNames, ref T[] propertyValues)
    {
        string[] oldPropertyNames = new string[propertyNames.Length + 1];
        T[] oldPropertyValues = new T[propertyValues.Length + 1];
        oldPropertyNames[propertyNames.Length] = newPropertyName;

        propertyNames.CopyTo(oldPropertyNames, 0);
        propertyValues.CopyTo(oldPropertyValues, 0);

        propertyNames = oldPropertyNames;
        propertyValues = oldPropertyValues;
    }

    /// <summary>
    /// Returns unchanged when the values array is empty. Otherwise it copies everything before idx,
    /// then everything after it shifted down one: names [a, b, c] with idx 1 become [a], then [a,
    /// c]. When idx is the last index, the tail copy is skipped because nothing follows it.
    /// </summary>
    private void RemoveProperty<T>(int idx, ref string[] propertyNames, ref T[] propertyValues)
    {
        if (propertyValues.Length == 0)
            return;

        string[] oldPropertyNames = new string[propertyNames.Length - 1];
        T[] oldPropertyValues = new T[propertyValues.Length - 1];

        Array.Copy(propertyNames, 0, oldPropertyNames, 0, idx);
        Array.Copy(propertyValues, 0, oldPropertyValues, 0, idx);

        if (idx < propertyNames.Length - 1)
        {
            Array.Copy(propertyNames, idx + 1, oldPropertyNames, idx, propertyNames.Length - idx - 1);
            Array.Copy(propertyValues, idx + 1, oldPropertyValues, idx, propertyValues.Length - idx - 1);
        }

        propertyNames = oldPropertyNames;
        propertyValues = oldPropertyValues;
    }
}
