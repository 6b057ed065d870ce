/*
 * Stores shader property values in per-type lists, and records each property in a fixed-capacity
 * key array in the order it was added. Each key holds the property's shader hash, its type and its
 * position in that type's list. Add, Set and Get calls turn a name into a hash with
 * Shader.PropertyToID, find or append a key, and then read or write the matching list slot. The
 * returned AgeMaterialPropertyId lets later calls skip the linear key search. The Apply methods
 * walk the keys from first to last, so the order of additions is the order in which values are
 * pushed out. CopyTo and Clear reset the key count together with all six lists, which keeps key
 * indices in step with list positions.
 */
using UnityEngine;
using System.Collections.Generic;

// AgeMaterialPropertyBlock wraps UnityEngine.MaterialPropertyBlock to
// provide a way to copy the property block contents in an ordered fashion

public class AgeMaterialPropertyBlock
{
    /// <summary>
    /// Links one shader property hash to the list that holds its value and to the slot within that
    /// list.
    /// </summary>
    private struct Key
    {
        public int Hash;
        public AgeMaterialPropertyId PropertyId;

        /// <summary>
        /// FindKey returns this when no key carries the requested hash, so the Get and Set methods
        /// then see its PropertyId instead of a stored one.
        /// </summary>
        public static readonly Key Invalid = new Key { Hash = -1, PropertyId = AgeMaterialPropertyId.Invalid };
    }

    public enum PropertyType
    {
        Unknown,
        Color,
        Float,
        Int,
        Texture,
        Vector,
        Matrix,
    }

    /// <summary>
    /// The capacity fixes the length of the key array, so it limits how many properties the block
    /// can record; the value lists start empty and grow as needed. For example, capacity 4 admits
    /// four Add or new-key Set calls in total across all types.
    /// </summary>
    public AgeMaterialPropertyBlock(int capacity)
    {
        keys = new Key[capacity];
        nextKeyIndex = 0;
        colors = new List<Color>();
        floats = new List<float>();
        ints = new List<int>();
        textures = new List<Texture>();
        vectors = new List<Vector4>();
        matrices = new List<Matrix4x4>();
    }

    /// <summary>
    /// Replaces the destination's contents with this block's keys and values, keeping their order,
    /// so applying the destination afterwards pushes the same properties in the same sequence.
    /// </summary>
    public void CopyTo(AgeMaterialPropertyBlock destination)
    {
        Age.AssertNotNull(destination);

        // Only the used part of the key array has to fit: a source with capacity 16 but 3 keys may
        // copy into a destination of capacity 3. When it does not fit, the destination is left
        // unchanged.
        if (destination.keys.Length < nextKeyIndex)
        {
            Age.LogError("Can not copy material property block, destination's key capacity is not sufficent");
            return;
        }

        // Clearing first matters because the copied key indices assume the destination's lists
        // start empty; appending after old values would shift every slot.
        destination.Clear();

        // Key is a struct, so keys are copied by value, and later changes to either block's keys
        // do not reach the other.
        System.Array.Copy(keys, destination.keys, nextKeyIndex);
        destination.nextKeyIndex = nextKeyIndex;

        // Value types are copied, while textures are references, so both blocks then point at the
        // same Texture objects.
        destination.colors.AddRange(colors);
        destination.floats.AddRange(floats);
        destination.ints.AddRange(ints);
        destination.textures.AddRange(textures);
        destination.vectors.AddRange(vectors);
        destination.matrices.AddRange(matrices);
    }

    public AgeMaterialPropertyId GetPropertyId(string property)
    {
        return GetPropertyId(Shader.PropertyToID(property));
    }

    /// <summary>
    /// Returns the id from the first key with this hash; that id can be passed to the id-based
    /// getters and setters to avoid repeating the search.
    /// </summary>
    public AgeMaterialPropertyId GetPropertyId(int propertyHash)
    {
        var key = FindKey(propertyHash);

        return key.PropertyId;
    }

    public Color GetColor(string property)
    {
        return GetColor(Shader.PropertyToID(property));
    }

    public float GetFloat(string property)
    {
        return GetFloat(Shader.PropertyToID(property));
    }

    public int GetInt(string property)
    {
        return GetInt(Shader.PropertyToID(property));
    }

    public Texture GetTexture(string property)
    {
        return GetTexture(Shader.PropertyToID(property));
    }

    public Vector4 GetVector(string property)
    {
        return GetVector(Shader.PropertyToID(property));
    }

    public Matrix4x4 GetMatrix(string property)
    {
        return GetMatrix(Shader.PropertyToID(property));
    }

    /// <summary>
    /// Looks up the first key with this hash and returns the stored color only when that key was
    /// recorded as a color; a missing property or one stored under another type yields Color.clear.
    /// The other hash-based getters follow the same pattern with their own defaults.
    /// </summary>
    public Color GetColor(int propertyHash)
    {
        var key = FindKey(propertyHash);
        var id = key.PropertyId;

        if (id.Type == PropertyType.Color)
        {
            return colors[id.Index];
        }

        return Color.clear;
    }

    public float GetFloat(int propertyHash)
    {
        var key = FindKey(propertyHash);
        var id = key.PropertyId;

        if (id.Type == PropertyType.Float)
        {
            return floats[id.Index];
        }

        return 0.0f;
    }

    public int GetInt(int propertyHash)
    {
        var key = FindKey(propertyHash);
        var id = key.PropertyId;

        if (id.Type == PropertyType.Int)
        {
            return ints[id.Index];
        }

        return 0;
    }

    public Texture GetTexture(int propertyHash)
    {
        var key = FindKey(propertyHash);
        var id = key.PropertyId;

        if (id.Type == PropertyType.Texture)
        {
            return textures[id.Index];
        }

        return null;
    }

    public Vector4 GetVector(int propertyHash)
    {
        var key = FindKey(propertyHash);
        var id = key.PropertyId;

        if (id.Type == PropertyType.Vector)
        {
            return vectors[id.Index];
        }

        return Vector4.zero;
    }

    public Matrix4x4 GetMatrix(int propertyHash)
    {
        var key = FindKey(propertyHash);
        var id = key.PropertyId;

        if (id.Type == PropertyType.Matrix)
        {
            return matrices[id.Index];
        }

        return Matrix4x4.zero;
    }

    /// <summary>
    /// Id-based access skips the key search and checks only the id's type and that its index lies
    /// inside the current list. For example, an id with index 2 while two colors are stored returns
    /// Color.clear. After Clear and new additions, a kept id with an index below the new count
    /// reads whatever now sits in that slot.
    /// </summary>
    public Color GetColor(AgeMaterialPropertyId propertyId)
    {
        if (!IsIdValid(propertyId, PropertyType.Color, colors.Count))
        {
            return Color.clear;
        }

        return colors[propertyId.Index];
    }

    public float GetFloat(AgeMaterialPropertyId propertyId)
    {
        if (!IsIdValid(propertyId, PropertyType.Float, floats.Count))
        {
            return 0.0f;
        }

        return floats[propertyId.Index];
    }

    public int GetInt(AgeMaterialPropertyId propertyId)
    {
        if (!IsIdValid(propertyId, PropertyType.Int, ints.Count))
        {
            return 0;
        }

        return ints[propertyId.Index];
    }

    public Texture GetTexture(AgeMaterialPropertyId propertyId)
    {
        if (!IsIdValid(propertyId, PropertyType.Texture, textures.Count))
        {
            return null;
        }

        return textures[propertyId.Index];
    }

    public Vector4 GetVector(AgeMaterialPropertyId propertyId)
    {
        if (!IsIdValid(propertyId, PropertyType.Vector, vectors.Count))
        {
            return Vector4.zero;
        }

        return vectors[propertyId.Index];
    }

    public Matrix4x4 GetMatrix(AgeMaterialPropertyId propertyId)
    {
        if (!IsIdValid(propertyId, PropertyType.Matrix, matrices.Count))
        {
            return Matrix4x4.zero;
        }

        return matrices[propertyId.Index];
    }

    /// <summary>
    /// Name-based overloads convert the name to Unity's shader property hash and pass it to the
    /// hash overload.
    /// </summary>
    public AgeMaterialPropertyId AddColor(string property, Color colorValue)
    {
        return AddColor(Shader.PropertyToID(property), colorValue);
    }

    public AgeMaterialPropertyId AddFloat(string property, float floatValue)
    {
        return AddFloat(Shader.PropertyToID(property), floatValue);
    }

    public AgeMaterialPropertyId AddInt(string property, int intValue)
    {
        return AddInt(Shader.PropertyToID(property), intValue);
    }

    public AgeMaterialPropertyId AddTexture(string property, Texture textureValue)
    {
        return AddTexture(Shader.PropertyToID(property), textureValue);
    }

    public AgeMaterialPropertyId AddVector(string property, Vector4 vectorValue)
    {
        return AddVector(Shader.PropertyToID(property), vectorValue);
    }

    public AgeMaterialPropertyId AddMatrix(string property, Matrix4x4 matrixValue)
    {
        return AddMatrix(Shader.PropertyToID(property), matrixValue);
    }

    /// <summary>
    /// Appends without checking for an existing key with the same hash, so adding one property
    /// twice creates two keys. Getters then find the first, while the Apply methods push both in
    /// order, which leaves the later value in effect.
    /// </summary>
    public AgeMaterialPropertyId AddColor(int propertyHash, Color colorValue)
    {
        // The slot is the list count taken before the value is appended; for example, with two
        // colors already stored the new id has Index 2.
        var propertyId = new AgeMaterialPropertyId { Type = PropertyType.Color, Index = colors.Count };

        AddKey(propertyHash, propertyId);
        colors.Add(colorValue);

        return propertyId;
    }

    public AgeMaterialPropertyId AddFloat(int propertyHash, float floatValue)
    {
        var propertyId = new AgeMaterialPropertyId { Type = PropertyType.Float, Index = floats.Count };

        AddKey(propertyHash, propertyId);
        floats.Add(floatValue);

        return propertyId;
    }

    public AgeMaterialPropertyId AddInt(int propertyHash, int intValue)
    {
        var propertyId = new AgeMaterialPropertyId { Type = PropertyType.Int, Index = ints.Count };

        AddKey(propertyHash, propertyId);
        ints.Add(intValue);

        return propertyId;
    }

    public AgeMaterialPropertyId AddTexture(int propertyHash, Texture textureValue)
    {
        var propertyId = new AgeMaterialPropertyId { Type = PropertyType.Texture, Index = textures.Count };

        AddKey(propertyHash, propertyId);
        textures.Add(textureValue);

        return propertyId;
    }

    public AgeMaterialPropertyId AddVector(int propertyHash, Vector4 vectorValue)
    {
        var propertyId = new AgeMaterialPropertyId { Type = PropertyType.Vector, Index = vectors.Count };

        AddKey(propertyHash, propertyId);
        vectors.Add(vectorValue);

        return propertyId;
    }

    public AgeMaterialPropertyId AddMatrix(int propertyHash, Matrix4x4 matrixValue)
    {
        var propertyId = new AgeMaterialPropertyId { Type = PropertyType.Matrix, Index = matrices.Count };

        AddKey(propertyHash, propertyId);
        matrices.Add(matrixValue);

        return propertyId;
    }

    public void SetColor(string property, Color colorValue)
    {
        SetColor(Shader.PropertyToID(property), colorValue);
    }

    public void SetFloat(string property, float floatValue)
    {
        SetFloat(Shader.PropertyToID(property), floatValue);
    }

    public void SetTexture(string property, Texture textureValue)
    {
        SetTexture(Shader.PropertyToID(property), textureValue);
    }

    public void SetVector(string property, Vector4 vectorValue)
    {
        SetVector(Shader.PropertyToID(property), vectorValue);
    }

    public void SetMatrix(string property, Matrix4x4 matrixValue)
    {
        SetMatrix(Shader.PropertyToID(property), matrixValue);
    }

    /// <summary>
    /// Overwrites the value in place when the first key for this hash is a color; otherwise it
    /// records a new color key and appends the value, as AddColor does. The other hash-based
    /// setters work the same way for their own types.
    /// </summary>
    public void SetColor(int propertyHash, Color colorValue)
    {
        var key = FindKey(propertyHash);
        var id = key.PropertyId;

        if (id.Type == PropertyType.Color)
        {
            colors[id.Index] = colorValue;
        }
        else
        {
            AddKey(propertyHash, new AgeMaterialPropertyId { Type = PropertyType.Color, Index = colors.Count });
            colors.Add(colorValue);
        }
    }

    public void SetFloat(int propertyHash, float floatValue)
    {
        var key = FindKey(propertyHash);
        var id = key.PropertyId;

        if (id.Type == PropertyType.Float)
        {
            floats[id.Index] = floatValue;
        }
        else
        {
            AddKey(propertyHash, new AgeMaterialPropertyId { Type = PropertyType.Float, Index = floats.Count });
            floats.Add(floatValue);
        }
    }

    public void SetInt(int propertyHash, int intValue)
    {
        var key = FindKey(propertyHash);
        var id = key.PropertyId;

        if (id.Type == PropertyType.Int)
        {
            ints[id.Index] = intValue;
        }
        else
        {
            AddKey(propertyHash, new AgeMaterialPropertyId { Type = PropertyType.Int, Index = ints.Count });
            ints.Add(intValue);
        }
    }

    public void SetTexture(int propertyHash, Texture textureValue)
    {
        var key = FindKey(propertyHash);
        var id = key.PropertyId;

        if (id.Type == PropertyType.Texture)
        {
            textures[id.Index] = textureValue;
        }
        else
        {
            AddKey(propertyHash, new AgeMaterialPropertyId { Type = PropertyType.Texture, Index = textures.Count });
            textures.Add(textureValue);
        }
    }

    public void SetVector(int propertyHash, Vector4 vectorValue)
    {
        var key = FindKey(propertyHash);
        var id = key.PropertyId;

        if (id.Type == PropertyType.Vector)
        {
            vectors[id.Index] = vectorValue;
        }
        else
        {
            AddKey(propertyHash, new AgeMaterialPropertyId { Type = PropertyType.Vector, Index = vectors.Count });
            vectors.Add(vectorValue);
        }
    }

    public void SetMatrix(int propertyHash, Matrix4x4 matrixValue)
    {
        var key = FindKey(propertyHash);
        var id = key.PropertyId;

        if (id.Type == PropertyType.Matrix)
        {
            matrices[id.Index] = matrixValue;
        }
        else
        {
            AddKey(propertyHash, new AgeMaterialPropertyId { Type = PropertyType.Matrix, Index = matrices.Count });
            matrices.Add(matrixValue);
        }
    }

    /// <summary>
    /// Writes only when the id has the matching type and is in range; any other id is ignored
    /// without logging and without adding a key.
    /// </summary>
    public void SetColor(AgeMaterialPropertyId propertyId, Color colorValue)
    {
        if (IsIdValid(propertyId, PropertyType.Color, colors.Count))
        {
            colors[propertyId.Index] = colorValue;
        }
    }

    public void SetFloat(AgeMaterialPropertyId propertyId, float floatValue)
    {
        if (IsIdValid(propertyId, PropertyType.Float, floats.Count))
        {
            floats[propertyId.Index] = floatValue;
        }
    }

    public void SetInt(AgeMaterialPropertyId propertyId, int intValue)
    {
        if (IsIdValid(propertyId, PropertyType.Int, ints.Count))
        {
            ints[propertyId.Index] = intValue;
        }
    }

    public void SetTexture(AgeMaterialPropertyId propertyId, Texture textureValue)
    {
        if (IsIdValid(propertyId, PropertyType.Texture, textures.Count))
        {
            textures[propertyId.Index] = textureValue;
        }
    }

    public void SetVector(AgeMaterialPropertyId propertyId, Vector4 vectorValue)
    {
        if (IsIdValid(propertyId, PropertyType.Vector, vectors.Count))
        {
            vectors[propertyId.Index] = vectorValue;
        }
    }

    public void SetMatrix(AgeMaterialPropertyId propertyId, Matrix4x4 matrixValue)
    {
        if (IsIdValid(propertyId, PropertyType.Matrix, matrices.Count))
        {
            matrices[propertyId.Index] = matrixValue;
        }
    }

    /// <summary>
    /// A null material is ignored. Each key's value is set on the material by hash in key order, so
    /// a later key with the same hash overwrites an earlier one.
    /// </summary>
    public void ApplyToMaterial(Material material)
    {
        if (material == null)
        {
            return;
        }

        for (var i = 0; i < nextKeyIndex; i++)
        {
            switch (keys[i].PropertyId.Type)
            {
                case PropertyType.Color:
                    material.SetColor(keys[i].Hash, colors[keys[i].PropertyId.Index]);
                    break;
                case PropertyType.Float:
                    material.SetFloat(keys[i].Hash, floats[keys[i].PropertyId.Index]);
                    break;
                case PropertyType.Int:
                    material.SetInt(keys[i].Hash, ints[keys[i].PropertyId.Index]);
                    break;
                case PropertyType.Texture:
                    material.SetTexture(keys[i].Hash, textures[keys[i].PropertyId.Index]);
                    break;
                case PropertyType.Vector:
                    material.SetVector(keys[i].Hash, vectors[keys[i].PropertyId.Index]);
                    break;
                case PropertyType.Matrix:
                    material.SetMatrix(keys[i].Hash, matrices[keys[i].PropertyId.Index]);
                    break;
                default:
                    Age.LogError("Unsupported key type");
                    break;
            }
        }
    }

    /// <summary>
    /// Int keys are logged as errors and not exported; all other types are set on the Unity block
    /// in key order.
    /// </summary>
    public void ApplyToUnityMaterialPropertyBlock(MaterialPropertyBlock propertyBlock)
    {
        for (var i = 0; i < nextKeyIndex; i++)
        {
            switch (keys[i].PropertyId.Type)
            {
                case PropertyType.Color:
                    propertyBlock.SetColor(keys[i].Hash, colors[keys[i].PropertyId.Index]);
                    break;
                case PropertyType.Float:
                    propertyBlock.SetFloat(keys[i].Hash, floats[keys[i].PropertyId.Index]);
                    break;
                case PropertyType.Int:
                    Age.LogError("Can not export Integer to Unity Material Property Block");
                    break;
                case PropertyType.Texture:
                    propertyBlock.SetTexture(keys[i].Hash, textures[keys[i].PropertyId.Index]);
                    break;
                case PropertyType.Vector:
                    propertyBlock.SetVector(keys[i].Hash, vectors[keys[i].PropertyId.Index]);
                    break;
                case PropertyType.Matrix:
                    propertyBlock.SetMatrix(keys[i].Hash, matrices[keys[i].PropertyId.Index]);
                    break;
                default:
                    Age.LogError("Unsupported key type");
                    break;
            }
        }
    }

    /// <summary>
    /// Sets every stored value as a global shader property in key order, so shaders without their
    /// own value for that property see it.
    /// </summary>
    public void ApplyAsGlobalShaderProperties()
    { 
        for (var i = 0; i < nextKeyIndex; i++)
        {
            switch (keys[i].PropertyId.Type)
            {
                case PropertyType.Color:
                    Shader.SetGlobalColor(keys[i].Hash, colors[keys[i].PropertyId.Index]);
                    break;
                case PropertyType.Float:
                    Shader.SetGlobalFloat(keys[i].Hash, floats[keys[i].PropertyId.Index]);
                    break;
                case PropertyType.Int:
                    Shader.SetGlobalInt(keys[i].Hash, ints[keys[i].PropertyId.Index]);
                    break;
                case PropertyType.Texture:
                    Shader.SetGlobalTexture(keys[i].Hash, textures[keys[i].PropertyId.Index]);
                    break;
                case PropertyType.Vector:
                    Shader.SetGlobalVector(keys[i].Hash, vectors[keys[i].PropertyId.Index]);
                    break;
                case PropertyType.Matrix:
                    Shader.SetGlobalMatrix(keys[i].Hash, matrices[keys[i].PropertyId.Index]);
                    break;
                default:
                    Age.LogError("Unsupported key type");
                    break;
            }
        }
    }

    /// <summary>
    /// Records global property commands into the buffer, so the values take effect when the buffer
    /// executes, not during this call. Int and Texture keys are logged and skipped.
    /// </summary>
    public void ApplyToCommandBuffer(UnityEngine.Rendering.CommandBuffer commandBuffer)
    {
        for (var i = 0; i < nextKeyIndex; i++)
        {
            switch (keys[i].PropertyId.Type)
            {
                case PropertyType.Color:
                    commandBuffer.SetGlobalColor(keys[i].Hash, colors[keys[i].PropertyId.Index]);
                    break;
                case PropertyType.Float:
                    commandBuffer.SetGlobalFloat(keys[i].Hash, floats[keys[i].PropertyId.Index]);
                    break;
                case PropertyType.Int:
                    Age.LogError("Can not export Integer to Unity Command Buffer");
                    break;
                case PropertyType.Texture:
                    Age.LogError("Can not export Texture to Unity Command Buffer");
                    break;
                case PropertyType.Vector:
                    commandBuffer.SetGlobalVector(keys[i].Hash, vectors[keys[i].PropertyId.Index]);
                    break;
                case PropertyType.Matrix:
                    commandBuffer.SetGlobalMatrix(keys[i].Hash, matrices[keys[i].PropertyId.Index]);
                    break;
                default:
                    Age.LogError("Unsupported key type");
                    break;
            }
        }
    }

    /// <summary>
    /// Only the key count is reset. Old entries stay in the key array but lie beyond nextKeyIndex,
    /// where FindKey and the Apply loops never reach them, and the capacity is kept.
    /// </summary>
    public void Clear()
    {
        nextKeyIndex = 0;

        colors.Clear();
        floats.Clear();
        ints.Clear();
        textures.Clear();
        vectors.Clear();
        matrices.Clear();
    }

    /// <summary>
    /// Accepts only ids of the given type with an index from 0 to maxIndex - 1, which keeps the
    /// list indexers in range.
    /// </summary>
    private bool IsIdValid(AgeMaterialPropertyId propertyId, PropertyType type, int maxIndex)
    {
        return (propertyId.Type == type)
            && (propertyId.Index >= 0) && (propertyId.Index < maxIndex);
    }

    /// <summary>
    /// Writes the key into the first unused slot, at nextKeyIndex.
    /// </summary>
    private void AddKey(int hash, AgeMaterialPropertyId propertyId)
    {
        // When the array is full, the key is not recorded and an error is logged; nothing is
        // thrown.
        if (nextKeyIndex >= keys.Length)
        {
            Age.LogError("Key overflow");
            return;
        }

        keys[nextKeyIndex] = new Key { Hash = hash, PropertyId = propertyId };
        nextKeyIndex++;
    }

    /// <summary>
    /// Linear search over the used keys, so the cost grows with the number of properties. The first
    /// match wins, which decides which entry the getters and setters see when a hash occurs more
    /// than once.
    /// </summary>
    private Key FindKey(int hash)
    {
        for (var i = 0; i < nextKeyIndex; i++)
        {
            if (keys[i].Hash == hash)
            {
                return keys[i];
            }
        }

        return Key.Invalid;
    }

    /// <summary>
    /// The used entries are keys[0] to keys[nextKeyIndex - 1], in insertion order; the array length
    /// is the capacity given to the constructor.
    /// </summary>
    private Key[] keys;
    private int nextKeyIndex;

    /// <summary>
    /// Each list holds the values of one type; a key's PropertyId.Index is a position in the list
    /// chosen by its Type.
    /// </summary>
    private List<Color> colors;
    private List<float> floats;
    private List<int> ints;
    private List<Texture> textures;
    private List<Vector4> vectors;
    private List<Matrix4x4> matrices;
}
