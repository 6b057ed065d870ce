#define ENABLE_DIAGNOSTICS

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using UnityEngine;

public class AgeAssetData : IAgeDebugObject {
    public delegate void ExpansionCallback(AgeAssetData assetData, int oldCapacity, int newCapacity);

    /// Expansion
    public ExpansionCallback OnMaterialBufferCapacityChanged;
    public ExpansionCallback OnTextureBufferCapacityChanged;
    public ExpansionCallback OnAtlasBufferCapacityChanged;

    /// Static Resources to fallback on
    static Texture2D notFoundTexture;
    static Texture2D clearTexture;

    [NonSerialized]
    bool isInitialized;
    AgeAssetDataId clearTextureId;
    AgeAssetDataId notFoundTextureId;

    AgeDynamicIndexAllocator materialIndexAllocator;
    UnityEngine.Material[] materialCache;
    AgeMaterialInfo[] materialInfoCache;
    int[] materialReferenceCount;

    AgeDynamicIndexAllocator textureIndexAllocator;
    AgeTextureInfo[] textureInfoCache;
    Texture[] textureCache;
    int[] textureReferenceCount;

    AgeDynamicIndexAllocator atlasIndexAllocator;

    struct AtlasRef {
        public object BuilderMapping;
        public AgeAtlas AgeAtlas;
        public AgeTextureInfo TextureInfo;

        public AtlasRef(AgeAtlas ageAtlas) {
            BuilderMapping = null;
            AgeAtlas = ageAtlas;
            TextureInfo = new AgeTextureInfo() {
                Name = string.Empty,
                AtlasId = AgeAssetDataId.Invalid,
                Uv = new Vector4(0.0f, 0.0f, 1.0f, 1.0f),
                Size = new Vector4(
                        AgeAtlas.MegaTexture.width,
                        AgeAtlas.MegaTexture.height,
                        AgeAtlas.MegaTexture.width,
                        AgeAtlas.MegaTexture.height)
            };
        }

        public bool IsAgeAtlas {
            get { return AgeAtlas != null && BuilderMapping == null; }
        }

        public bool IsAtlasBuilderMapping {
            get { return BuilderMapping != null && AgeAtlas == null; }
        }
    }

    AtlasRef[] atlasCache;
    Texture[] atlasTextureCache;
    int[] atlasReferenceCount;

    public class Debug {
#if ENABLE_DIAGNOSTICS
        static public void CheckId(AgeAssetDataId assetDataId)
        {
            AgeAssetData assetData = AgeRenderManager.AssetData;
            switch (assetDataId.AssetDataType) {
                case AssetDataType.Atlas:
                    AgeDebug.Assert(
                        assetData.IsValidAtlas(assetDataId),
                        assetData,
                        "Invalid Atlas Id {0} used: ",
                        assetDataId.ToString());
                    AgeDebug.Assert(
                        assetData.atlasIndexAllocator.IsIndexAllocated(assetDataId.Index),
                        assetData,
                        "Atlas Index {0} not allocated but used: ",
                        assetDataId.ToString());
                    break;
                case AssetDataType.Texture:
                case AssetDataType.AtlassedTexture:
                    AgeDebug.Assert(
                        assetData.IsValidTexture(assetDataId),
                        assetData,
                        "Invalid Texture Id {0} used: ",
                        assetDataId.ToString());
                    AgeDebug.Assert(
                        assetData.textureIndexAllocator.IsIndexAllocated(assetDataId.Index),
                        assetData,
                        "Texture Index {0} not allocated but used: ",
                        assetDataId.ToString());
                    break;
                case AssetDataType.Material:
                    AgeDebug.Assert(
                        assetData.IsValidMaterial(assetDataId),
                        assetData,
                        "Invalid Material Id {0} used: ",
                        assetDataId.ToString());
                    AgeDebug.Assert(
                        assetData.materialIndexAllocator.IsIndexAllocated(assetDataId.Index),
                        assetData,
                        "Material Index {0} not allocated but used: ",
                        assetDataId.ToString());
                    break;
            }
        }
#endif
    }

    public enum AssetDataType {
        Invalid             = 0,
        Material            = 1,
        Texture             = 2,
        Atlas               = 3,
        AtlassedTexture     = 4,
        Glyph               = 5,
    }

    public class MaterialEnumerator : IEnumerator<Material> {
        AgeAssetData assetData;
        int currentIndex = -1;

        public MaterialEnumerator(AgeAssetData assetData) {
            this.assetData = assetData;
        }

        public Material Current {
            get {
                return assetData.materialCache[currentIndex];
            }
        }

        object IEnumerator.Current {
            get {
                return Current;
            }
        }

        public int CurrentMaterialIndex {
            get {
                return currentIndex;
            }
        }

        public bool MoveNext() {
            if (currentIndex + 1 < assetData.MaterialCount) {
                ++currentIndex;
                return true;
            }
            else {
                return false;
            }
        }

        public void Dispose() {
            assetData = null;
            Reset();
        }

        public void Reset() {
            currentIndex = -1;
        }
    }

    public bool IsInitialized {
        get {
            return isInitialized;
        }
    }

    public int MaterialCount {
        get {
            return materialIndexAllocator.Count;
        }
    }

    public int TextureCount {
        get {
            return textureIndexAllocator.Count;
        }
    }

    public int AtlasCount {
        get {
            return atlasIndexAllocator.Count;
        }
    }

    public int MaterialCapacity {
        get {
            return materialIndexAllocator.Capacity;
        }
    }

    public int TextureCapacity {
        get {
            return textureIndexAllocator.Capacity;
        }
    }

    public int AtlasCapacity {
        get {
            return atlasIndexAllocator.Capacity;
        }
    }

    public AgeAssetDataId MainAgeAtlas {
        get;
        private set;
    }

    public AgeAssetDataId NotFoundTextureId {
        get {
            Age.Assert(IsValidTexture(notFoundTextureId));
            return notFoundTextureId;
        }

        private set {
            notFoundTextureId = value;
        }
    }

    public AgeAssetDataId ClearTextureId {
        get {
            Age.Assert(IsValidTexture(clearTextureId));
            return clearTextureId;
        }

        private set {
            clearTextureId = value;
        }
    }

    public AgeAssetData() {
        Init();
    }

    public virtual void Dump(AgeDebug.Dump dump) {
        string errorParentPath = "!!! Parent AgeRenderManager not found or AssetData doesn't match this";
        if (AgeRenderManager.Instance != null && AgeRenderManager.AssetData == this) {
            // Hack: this object don't know who is his parent. We assume that it correspond to
            // the AssetData of the AgeRenderManager (if any)
            string renderManagerPath = AgeProfiler.GameObjectPath.GetPath(AgeRenderManager.Instance.gameObject);
            errorParentPath = renderManagerPath + "::AssetData";
        }
        
        dump.DumpViaReflection(this, errorParentPath);

        /* Dump resources */
        dump.PushArray("Materials");
        dump.Add("materialIndexAllocator.Count", materialIndexAllocator.Count.ToString());
        dump.Add("materialIndexAllocator.Capacity", materialIndexAllocator.Capacity.ToString());
        for (int i = 0, e = materialCache.Length; i < e; i++) {
            dump.PushObject("[" + i + "]");
            dump.Add("IsAllocated", materialIndexAllocator.IsIndexAllocated(i).ToString());
            dump.Add("AllocatorContent", materialIndexAllocator.GetContent(i).ToString());
            dump.Add("Name", materialCache[i] != null ? materialCache[i].name : "NULL");
            dump.Add("DontCopy", materialInfoCache[i].DontCopy.ToString());
            dump.Add("ReferenceCount", materialReferenceCount[i].ToString());
            dump.PopObject();
        }

        dump.PushArray("Textures");
        dump.Add("textureIndexAllocator.Count", textureIndexAllocator.Count.ToString());
        dump.Add("textureIndexAllocator.Capacity", textureIndexAllocator.Capacity.ToString());
        for (int i = 0, e = textureCache.Length; i < e; i++) {
            dump.PushObject("[" + i + "]");
            dump.Add("IsAllocated", textureIndexAllocator.IsIndexAllocated(i).ToString());
            dump.Add("AllocatorContent", textureIndexAllocator.GetContent(i).ToString());
            dump.Add("Texture Name", textureCache[i] != null ? textureCache[i].name : "NULL");
            dump.Add("Info Name", textureInfoCache[i].Name);
            dump.Add("AtlasId", textureInfoCache[i].AtlasId.ToString());
            dump.Add("Size", textureInfoCache[i].Size.ToString());
            dump.Add("UV", textureInfoCache[i].Uv.ToString());
            dump.Add("ReferenceCount", textureReferenceCount[i].ToString());
            dump.PopObject();
        }

        dump.PushArray("Atlas");
        dump.Add("atlasIndexAllocator.Count", atlasIndexAllocator.Count.ToString());
        dump.Add("atlasIndexAllocator.Capacity", atlasIndexAllocator.Capacity.ToString());
        for (int i = 0, e = atlasCache.Length; i < e; i++) {
            dump.PushObject("[" + i + "]");
            dump.Add("IsAllocated", atlasIndexAllocator.IsIndexAllocated(i).ToString());
            dump.Add("AllocatorContent", atlasIndexAllocator.GetContent(i).ToString());
            dump.Add("IsAgeAtlas", atlasCache[i].IsAgeAtlas.ToString());
            dump.Add("Texture Name", atlasTextureCache[i] != null ? atlasTextureCache[i].name : "NULL");
            dump.Add("Info Name", atlasCache[i].TextureInfo.Name);
            dump.Add("AtlasId", atlasCache[i].TextureInfo.AtlasId.ToString());
            dump.Add("Size", atlasCache[i].TextureInfo.Size.ToString());
            dump.Add("UV", atlasCache[i].TextureInfo.Uv.ToString());
            dump.Add("ReferenceCount", atlasReferenceCount[i].ToString());
            dump.PopObject();
        }
        dump.PopArray();
    }

    public virtual void CheckInternalState(bool recoverIFP = true) {
        AgeDebug.Assert(atlasIndexAllocator.Capacity == atlasCache.Length, this,
                "Atlas Cache has invalid size");
        AgeDebug.Assert(atlasIndexAllocator.Capacity == atlasReferenceCount.Length, this,
                "Atlas Reference Count Array has invalid size");
        AgeDebug.Assert(atlasIndexAllocator.Capacity == atlasTextureCache.Length, this,
                "Atlas Texture Cache has invalid size");

        AgeDebug.Assert(textureIndexAllocator.Capacity == textureCache.Length, this,
                "Texture Cache Array has invalid size");
        AgeDebug.Assert(textureIndexAllocator.Capacity == textureReferenceCount.Length, this,
                "Texture Reference Count Array has invalid size");
        AgeDebug.Assert(textureIndexAllocator.Capacity == textureInfoCache.Length, this,
                "Texture Info Cache has invalid size");

        AgeDebug.Assert(materialIndexAllocator.Capacity == materialCache.Length, this,
                "Material Cache has invalid size");
        AgeDebug.Assert(materialIndexAllocator.Capacity == materialReferenceCount.Length, this,
                "Material Reference Count Array has invalid size");
        AgeDebug.Assert(materialIndexAllocator.Capacity == materialInfoCache.Length, this,
                "Material Texture Cache has invalid size");

        for (int i = 0, e = textureIndexAllocator.Capacity; i < e; i++) {
            if (textureIndexAllocator.IsIndexAllocated(i)) {
                AgeDebug.Assert(textureReferenceCount[i] > 0, this,
                    "Texture reference count must be greater than 0 for an allocated texture at index: " + i);
                if (textureCache[i] != null) {
                    AgeDebug.Assert(textureCache[i].name == textureInfoCache[i].Name, this,
                        "Name of texture must match in texture cache for an allocated texture at index: " + i);
                }
            } else {
                AgeDebug.Assert(textureReferenceCount[i] == 0, this,
                    "Texture reference count must be greater than 0 for an allocated texture at index: " + i);
            }
        }

        for (int i = 0, e = materialIndexAllocator.Capacity; i < e; i++) {
            if (materialIndexAllocator.IsIndexAllocated(i)) {
                AgeDebug.Assert(materialReferenceCount[i] > 0, this,
                    "Material reference count must be greater than 0 for an allocated material at index: " + i);
                AgeDebug.Assert(materialCache[i] != null, this,
                    "Material must not be null for an allocated material at index: " + i);
            } else {
                AgeDebug.Assert(materialReferenceCount[i] == 0, this,
                    "Material reference count must be greater than 0 for an allocated material at index: " + i);
            }
        }

        for (int i = 0, e = atlasIndexAllocator.Capacity; i < e; i++) {
            if (atlasIndexAllocator.IsIndexAllocated(i)) {
                AgeDebug.Assert(atlasReferenceCount[i] > 0, this,
                    "Atlas reference count must be greater than 0 for an allocated atlas at index: " + i);
            } else {
                AgeDebug.Assert(atlasReferenceCount[i] == 0, this,
                    "Atlas reference count must be greater than 0 for an allocated atlas at index: " + i);
            }
        }
    }

    public void Init() {
        if (isInitialized) {
            return;
        }

        int materialCacheSize = AgeRenderManager.Parameters.MaterialCacheSize;
        int textureCacheSize = AgeRenderManager.Parameters.TextureCacheSize;
        int atlasCacheSize = AgeRenderManager.Parameters.AtlasCacheSize;

        materialIndexAllocator = new AgeDynamicIndexAllocator(materialCacheSize);
        textureIndexAllocator = new AgeDynamicIndexAllocator(textureCacheSize);
        atlasIndexAllocator = new AgeDynamicIndexAllocator(atlasCacheSize);

        materialIndexAllocator.OnCapacityChanged += OnMaterialAllocatorCapacityChanged;
        textureIndexAllocator.OnCapacityChanged += OnTextureAllocatorCapacityChanged;
        atlasIndexAllocator.OnCapacityChanged += OnAtlasAllocatorCapacityChanged;

        materialCache = new UnityEngine.Material[materialIndexAllocator.Capacity];
        materialInfoCache = new AgeMaterialInfo[materialIndexAllocator.Capacity];
        materialReferenceCount = new int[materialIndexAllocator.Capacity];

        textureCache = new Texture[textureIndexAllocator.Capacity];
        textureInfoCache = new AgeTextureInfo[textureIndexAllocator.Capacity];
        textureReferenceCount = new int[textureIndexAllocator.Capacity];

        atlasCache = new AtlasRef[atlasIndexAllocator.Capacity];
        atlasTextureCache = new Texture[atlasIndexAllocator.Capacity];
        atlasReferenceCount = new int[atlasIndexAllocator.Capacity];

        RegisterPlaceholders();
        isInitialized = true;
    }

    static Texture2D CreateTexture1x1(Color color, string name = null) {
        Texture2D t = new Texture2D(1, 1);
        t.name = name;
        t.SetPixel(0, 0, color);
        t.Apply();
        return t;
    }

    void RegisterPlaceholders() {
        if (clearTexture == null) {
            clearTexture = CreateTexture1x1(Color.clear, "AgeAssetData_ClearTex");
        }
        if (notFoundTexture == null) {
            notFoundTexture = CreateTexture1x1(Color.magenta, "AgeAssetData_NotFoundTex");
        }
        ClearTextureId = RegisterTexture(clearTexture, null);
        NotFoundTextureId = RegisterTexture(notFoundTexture, null);
    }

    void UnregisterPlaceholders() {
        ReleaseTexture(ref clearTextureId);
        ReleaseTexture(ref notFoundTextureId);
        if (Application.isPlaying) {
            if (clearTexture != null) {
                UnityEngine.Object.Destroy(clearTexture);
            }
            if (notFoundTexture != null) {
                UnityEngine.Object.Destroy(notFoundTexture);
            }
        } else {
            if (clearTexture != null) {
                UnityEngine.Object.DestroyImmediate(clearTexture);
            }
            if (notFoundTexture != null) {
                UnityEngine.Object.DestroyImmediate(notFoundTexture);
            }
        }
    }

    public void CheckResources() {

    }

    public void Clear(bool forceClear = false) {
        if (forceClear) {
            Array.Clear(materialCache, 0, materialIndexAllocator.Count);
            Array.Clear(materialInfoCache, 0, materialIndexAllocator.Count);
            Array.Clear(materialReferenceCount, 0, materialIndexAllocator.Count);

            Array.Clear(textureCache, 0, textureIndexAllocator.Count);
            Array.Clear(textureInfoCache, 0, textureIndexAllocator.Count);
            Array.Clear(textureReferenceCount, 0, textureIndexAllocator.Count);

            Array.Clear(atlasCache, 0, atlasIndexAllocator.Count);
            Array.Clear(atlasTextureCache, 0, atlasIndexAllocator.Count);
            Array.Clear(atlasReferenceCount, 0, atlasIndexAllocator.Count);
        }

        materialIndexAllocator.Clear();
        textureIndexAllocator.Clear();
        atlasIndexAllocator.Clear();

        UnregisterPlaceholders();
        isInitialized = false;
    }

    public MaterialEnumerator GetMaterialEnumerator() {
        return new MaterialEnumerator(this);
    }

    public AgeAssetDataId RegisterMaterial(Material material, AgeMaterialInfo info = new AgeMaterialInfo()) {
        int index;
        if ((index = GetIndexMaterial(material)) < 0) {
            if (!materialIndexAllocator.CanReserve()) {
                Age.LogError("Can not reserve material: expand Material Buffer Size");
                return AgeAssetDataId.Invalid;
            }
            index = materialIndexAllocator.ReserveIndex();
            Age.Assert(index >= 0);

            materialCache[index] = material;
            materialInfoCache[index] = info;
        }

        var materialId = new AgeAssetDataId(AgeAssetData.AssetDataType.Material, index);

        IncreaseMaterialReferenceCount(materialId);

        return materialId;
    }

    public AgeAssetDataId RegisterTexture(string textureResourcePath, bool noAtlasCheck = false) {
        AtlasElementRef atlasElementRef = FindTextureInAtlas(textureResourcePath);

        if ((atlasElementRef.AtlasIndex >= 0) && (atlasElementRef.AtlasIndex < atlasIndexAllocator.Count)) {
            if (atlasCache[atlasElementRef.AtlasIndex].IsAtlasBuilderMapping) {
                Age.LogError("AtlasBuilderMapping not supported (see #AtlasBuilderMappingSupport comments)");
                return RegisterAtlassedTexture(atlasElementRef);
            } else if (atlasCache[atlasElementRef.AtlasIndex].IsAgeAtlas) {
                string key = GetAgeAtlasTextureKeyForPath(textureResourcePath);
                if (!atlasCache[atlasElementRef.AtlasIndex].AgeAtlas.TextureByName.ContainsKey(key)) {
                    Age.LogError("AgeAtlas {0} doesn't contain key {1} for texture {2} ",
                        atlasCache[atlasElementRef.AtlasIndex].AgeAtlas.ForceAtlasedPath, key, textureResourcePath);
                    return AgeAssetDataId.Invalid;
                }
                return RegisterAgeAtlassedTexture(atlasElementRef, textureResourcePath);
            } else {
                Age.LogError("Invalid AtlasRef for texture {0}", textureResourcePath);
                return AgeAssetDataId.Invalid;
            }
        } else {
            return AgeAssetDataId.Invalid;
        }
    }

    public AgeAssetDataId RegisterTexture(Texture texture, string textureResourcePath = null) {
        if (texture == null) {
            return AgeAssetDataId.Invalid;
        }

        AtlasElementRef atlasElementRef = FindTextureInAtlas(texture);

        if ((atlasElementRef.AtlasIndex >= 0) && (atlasElementRef.AtlasIndex < atlasIndexAllocator.Count)) {
            if (atlasCache[atlasElementRef.AtlasIndex].IsAtlasBuilderMapping) {
                Age.LogError("AtlasBuilderMapping not supported (see #AtlasBuilderMappingSupport comments)");
                return RegisterAtlassedTexture(atlasElementRef);
            } else if (atlasCache[atlasElementRef.AtlasIndex].IsAgeAtlas) {
                Texture2D texture2D = texture as Texture2D;
                if (texture2D == null) {
                    Age.LogError("AgeAtlas supports only UnityEngine.Texture2D");
                }
                return RegisterAgeAtlassedTexture(atlasElementRef, texture2D);
            } else {
                Age.LogError("Invalid AtlasRef for texture {0}", textureResourcePath);
                return AgeAssetDataId.Invalid;
            }
        } else {
            return RegisterStandaloneTexture(texture, textureResourcePath);
        }
    }

    public AgeAssetDataId RegisterAtlas(AgeAtlas ageAtlas) {
        int index;
        if ((index = GetIndexAtlas(ageAtlas)) < 0) {
            if (!atlasIndexAllocator.CanReserve()) {
                Age.LogError("Can not reserve atlas: expand Atlas Buffer Size");
                return AgeAssetDataId.Invalid;
            }
            index = atlasIndexAllocator.ReserveIndex();
            Age.Assert(index >= 0);
            atlasCache[index] = new AtlasRef(ageAtlas);
            atlasTextureCache[index] = null;
        }

        var atlasId = new AgeAssetDataId(AgeAssetData.AssetDataType.Atlas, index);

        if (!MainAgeAtlas.IsValid) {
            MainAgeAtlas = atlasId;
        }

        IncreaseAtlasReferenceCount(atlasId);

        return atlasId;
    }

    public void ReleaseTexture(ref AgeAssetDataId textureId) {
        DecreaseTextureReferenceCount(textureId);
        textureId = AgeAssetDataId.Invalid;
    }

    public void ReleaseMaterial(ref AgeAssetDataId materialId) {
        DecreaseMaterialReferenceCount(materialId);
        materialId = AgeAssetDataId.Invalid;
    }

    public void ReleaseAtlas(ref AgeAssetDataId atlasId) {
        DecreaseAtlasReferenceCount(atlasId);
        atlasId = AgeAssetDataId.Invalid;
    }

    public Material GetMaterial(AgeAssetDataId materialId) {
        Age.Assert(IsValidMaterial(materialId));
        return materialCache[materialId.Index];
    }

    public AgeMaterialInfo GetMaterialInfo(AgeAssetDataId materialId) {
        Age.Assert(IsValidMaterial(materialId));
        return materialInfoCache[materialId.Index];
    }

    public Texture GetTexture(AgeAssetDataId textureId, bool forceLoad = true) {
        Age.Assert(IsValidTexture(textureId));
        if (textureId.AssetDataType == AgeAssetData.AssetDataType.AtlassedTexture) {
            Age.Assert(textureInfoCache[textureId.Index].AtlasId.IsValid, "Invalid Texture Info");
            return GetAtlasTexture(textureInfoCache[textureId.Index].AtlasId, forceLoad);
        }
        if ((textureCache[textureId.Index] == null) && forceLoad
            && !string.IsNullOrEmpty(textureInfoCache[textureId.Index].Name)) {
            string textureResourcePath = textureInfoCache[textureId.Index].Name;
            textureCache[textureId.Index] = Resources.Load<Texture>(textureResourcePath);
            if (textureCache[textureId.Index] == null) {
                Age.LogError("Resource (Texture) not found at path " + textureResourcePath);
                AgeAssetData assetData = AgeRenderManager.AssetData;
                textureCache[textureId.Index] = assetData.GetTexture(assetData.NotFoundTextureId);
            }
        }
        return textureCache[textureId.Index];
    }

    public Texture GetAtlasTexture(AgeAssetDataId atlasId, bool forceLoad = true) {
        Age.Assert(IsValidAtlas(atlasId));
        if (atlasCache[atlasId.Index].IsAgeAtlas) {
            Texture tex = atlasCache[atlasId.Index].AgeAtlas.MegaTexture;
            if (tex == null) {
                Age.LogError("Atlas texture not found");
                tex = notFoundTexture;
            }
            return tex;
        } else if (atlasCache[atlasId.Index].IsAtlasBuilderMapping) {
            if (atlasTextureCache[atlasId.Index] == null && forceLoad) {
                Age.LogError("AtlasBuilderMapping not supported (see #AtlasBuilderMappingSupport comments)");
            }
        }
        return atlasTextureCache[atlasId.Index];
    }

    public Texture GetTextureOrAtlasTexture(AgeAssetDataId textureOrAtlasId, bool forceLoad = true) {
        if ((textureOrAtlasId.AssetDataType == AgeAssetData.AssetDataType.Texture)
            || (textureOrAtlasId.AssetDataType == AgeAssetData.AssetDataType.AtlassedTexture)) {
            return GetTexture(textureOrAtlasId, forceLoad);
        } else if (textureOrAtlasId.AssetDataType == AgeAssetData.AssetDataType.Atlas) {
            return GetAtlasTexture(textureOrAtlasId, forceLoad);
        } else {
            Age.LogError("Invalid asset data type");
        }
        return null;
    }

    public AgeTextureInfo GetTextureInfo(AgeAssetDataId textureId) {
        if (IsValidTexture(textureId)) {
            return textureInfoCache[textureId.Index];
        } else if (IsValidAtlas(textureId)) {
            return atlasCache[textureId.Index].TextureInfo;
        }

        Age.LogError("Invalid AgeAssetDataId type, should be a valid Texture, AtlassedTexture or Atlas Id");
        return new AgeTextureInfo();
    }

    public void GetTextureInfo_Unsafe_Ref(ref AgeAssetDataId textureId, ref AgeTextureInfo textureInfo) {
        if ((textureId.AssetDataType == AgeAssetData.AssetDataType.Texture) 
            || (textureId.AssetDataType == AgeAssetData.AssetDataType.AtlassedTexture)) {
            textureInfo = textureInfoCache[textureId.Index];
            return;
        } else if (textureId.AssetDataType == AgeAssetData.AssetDataType.Atlas) {
            textureInfo = atlasCache[textureId.Index].TextureInfo;
            return;
        }

        Age.LogError("Invalid AgeAssetDataId type, should be a valid Texture, AtlassedTexture or Atlas Id");
    }

    static readonly Vector4 DefaultUV = new Vector4(0.0f, 0.0f, 1.0f, 1.0f);

    public Vector4 GetTextureUV(AgeAssetDataId textureId) {
        Age.Assert(IsValidTexture(textureId));
        return textureInfoCache[textureId.Index].Uv;
    }

    public Vector4 GetTexelOffset(AgeAssetDataId textureOrAtlasId) {
        Age.Assert(IsValidTexture(textureOrAtlasId) || IsValidAtlas(textureOrAtlasId));
        var texelOffset = Vector4.zero;
        switch (textureOrAtlasId.AssetDataType) {
            case AgeAssetData.AssetDataType.AtlassedTexture: {
                var atlasId = textureInfoCache[textureOrAtlasId.Index].AtlasId;
                Age.Assert(IsValidAtlas(atlasId));
                if (atlasCache[atlasId.Index].IsAgeAtlas) {
                    texelOffset.x = AgeUtils.ComputeTexelOffset((int)atlasCache[atlasId.Index].TextureInfo.Size.x);
                }
                break;
            }
            case AgeAssetData.AssetDataType.Atlas: {
                if (atlasCache[textureOrAtlasId.Index].IsAgeAtlas) {
                    texelOffset.x = AgeUtils.ComputeTexelOffset((int)atlasCache[textureOrAtlasId.Index].TextureInfo.Size.x);
                }
                break;
            }
        }
        return texelOffset;
    }

    public void SetMaterialInfo(AgeAssetDataId materialId, AgeMaterialInfo info) {
        Age.Assert(IsValidMaterial(materialId));
        materialInfoCache[materialId.Index] = info;
    }

    public bool IsValidMaterial(AgeAssetDataId materialId) {
        return materialId.IsValid
            && (materialId.AssetDataType == AgeAssetData.AssetDataType.Material)
            && materialIndexAllocator.IsIndexAllocated(materialId.Index);
    }

    public bool IsValidAtlas(AgeAssetDataId atlasId) {
        return atlasId.IsValid
            && (atlasId.AssetDataType == AgeAssetData.AssetDataType.Atlas)
            && atlasIndexAllocator.IsIndexAllocated(atlasId.Index);
    }

    public bool IsValidTexture(AgeAssetDataId textureId) {
        var isTexItem = (textureId.AssetDataType == AgeAssetData.AssetDataType.Texture) 
                        || (textureId.AssetDataType == AgeAssetData.AssetDataType.AtlassedTexture);
        int index = textureId.Index;
        return index != AgeAssetDataId.InvalidIndex
            && (textureId.AssetDataType != AgeAssetData.AssetDataType.Invalid)
            && isTexItem
            && textureIndexAllocator.IsIndexAllocated(index);
    }

    public void FlushTexture(AgeAssetDataId textureId) {
        Age.Assert(IsValidTexture(textureId));

        if (!textureInfoCache[textureId.Index].IsFlushable) {
            return;
        }
        if (textureCache[textureId.Index] != null) {
            UnityEngine.Object.Destroy(textureCache[textureId.Index]);
            textureCache[textureId.Index] = null;
        }
    }

    public AgeAssetDataId GetMaterialId(Material material) { 
        int index = GetIndexMaterial(material);
        if (index < 0) {
            return AgeAssetDataId.Invalid;
        }
        return new AgeAssetDataId(AgeAssetData.AssetDataType.Material, index);
    }

    public AgeAssetDataId GetTextureId(string textureResourcePath) {
        int index = GetIndexTexture(textureResourcePath);
        if (index < 0) {
            return AgeAssetDataId.Invalid;
        }
        return new AgeAssetDataId(AgeAssetData.AssetDataType.Texture, index);
    }

    public AgeAssetDataId GetTextureId(Texture texture) {
        int index = GetIndexTexture(texture);
        if (index < 0) {
            return AgeAssetDataId.Invalid;
        }
        return new AgeAssetDataId(AgeAssetData.AssetDataType.Texture, index);
    }

    public AgeAssetDataId UpdateTextureSize(UnityEngine.Texture texture, string textureResourcePath = null) {
        var assetId = GetTextureId(texture);
        if (assetId.IsValid) {
            textureInfoCache[assetId.Index] = new AgeTextureInfo() {

                Name = textureResourcePath,

                AtlasId = AgeAssetDataId.Invalid,
                
                Uv = DefaultUV,
                
                Size = new Vector4(texture.width, texture.height, texture.width, texture.height),
            };
        }
        return assetId;
    }

    public void OnAtlasRebuild(AgeAssetDataId atlasId) {
        Age.Assert(IsValidAtlas(atlasId));
        if (atlasCache[atlasId.Index].IsAgeAtlas) {
            OnAgeAtlasRebuild(atlasId);
        } else {
            throw new NotSupportedException();
        }
    }

    void OnMaterialAllocatorCapacityChanged(ref AgeDynamicIndexAllocator allocator, int oldCapacity, int newCapacity) {
        var newMaterialCache = new UnityEngine.Material[materialIndexAllocator.Capacity];
        var newMaterialInfoCache = new AgeMaterialInfo[materialIndexAllocator.Capacity];
        var newMaterialReferenceCount = new int[materialIndexAllocator.Capacity];

        int refSize = Marshal.SizeOf(typeof(int));
        Array.Copy(materialCache, newMaterialCache, materialCache.Length);
        Array.Copy(materialInfoCache, newMaterialInfoCache, materialInfoCache.Length);
        Buffer.BlockCopy(materialReferenceCount, 0, newMaterialReferenceCount, 0, materialReferenceCount.Length * refSize);

        materialCache = newMaterialCache;
        materialInfoCache = newMaterialInfoCache;
        materialReferenceCount = newMaterialReferenceCount;

        if (OnMaterialBufferCapacityChanged != null) {
            OnMaterialBufferCapacityChanged(this, oldCapacity, newCapacity);
        }
    }

    void OnTextureAllocatorCapacityChanged(ref AgeDynamicIndexAllocator allocator, int oldCapacity, int newCapacity) {
        var newTextureCache = new UnityEngine.Texture[textureIndexAllocator.Capacity];
        var newTextureInfoCache = new AgeTextureInfo[textureIndexAllocator.Capacity];
        var newTextureReferenceCount = new int[textureIndexAllocator.Capacity];

        int refSize = Marshal.SizeOf(typeof(int));
        Array.Copy(textureCache, newTextureCache, textureCache.Length);
        Array.Copy(textureInfoCache, newTextureInfoCache, textureInfoCache.Length);
        Buffer.BlockCopy(textureReferenceCount, 0, newTextureReferenceCount, 0, textureReferenceCount.Length * refSize);

        textureCache = newTextureCache;
        textureInfoCache = newTextureInfoCache;
        textureReferenceCount = newTextureReferenceCount;

        if (OnTextureBufferCapacityChanged != null) {
            OnTextureBufferCapacityChanged(this, oldCapacity, newCapacity);
        }
    }

    void OnAtlasAllocatorCapacityChanged(ref AgeDynamicIndexAllocator allocator, int oldCapacity, int newCapacity) {
        var newAtlasCache = new AtlasRef[atlasIndexAllocator.Capacity];
        var newAtlasTextureCache = new UnityEngine.Texture[atlasIndexAllocator.Capacity];
        var newAtlasReferenceCount = new int[atlasIndexAllocator.Capacity];

        int refSize = Marshal.SizeOf(typeof(int));
        Array.Copy(atlasCache, newAtlasCache, atlasCache.Length);
        Array.Copy(atlasTextureCache, newAtlasTextureCache, atlasTextureCache.Length);
        Buffer.BlockCopy(atlasReferenceCount, 0, newAtlasReferenceCount, 0, atlasReferenceCount.Length * refSize);

        atlasCache = newAtlasCache;
        atlasTextureCache = newAtlasTextureCache;
        atlasReferenceCount = newAtlasReferenceCount;

        if (OnAtlasBufferCapacityChanged != null) {
            OnAtlasBufferCapacityChanged(this, oldCapacity, newCapacity);
        }
    }

    void IncreaseTextureReferenceCount(AgeAssetDataId textureId) {
        Age.Assert(IsValidTexture(textureId));
        if (textureId.AssetDataType == AgeAssetData.AssetDataType.AtlassedTexture) {
            var atlasId = textureInfoCache[textureId.Index].AtlasId;
            IncreaseAtlasReferenceCount(atlasId);
        }
        Age.Assert(textureReferenceCount[textureId.Index] >= 0);
        ++textureReferenceCount[textureId.Index];
    }

    void DecreaseTextureReferenceCount(AgeAssetDataId textureId) {
        if (!IsValidTexture(textureId)) {
            return;
        }
        if (textureId.AssetDataType == AgeAssetData.AssetDataType.AtlassedTexture) {
            var atlasId = textureInfoCache[textureId.Index].AtlasId;
            DecreaseAtlasReferenceCount(atlasId);
        }
        --textureReferenceCount[textureId.Index];

        if (textureReferenceCount[textureId.Index] <= 0) {
            textureIndexAllocator.ReleaseIndex(textureId.Index);
            textureReferenceCount[textureId.Index] = 0;
            textureCache[textureId.Index] = null;
            textureInfoCache[textureId.Index] = new AgeTextureInfo();
        }
    }

    void IncreaseMaterialReferenceCount(AgeAssetDataId materialId) {
        Age.Assert(IsValidMaterial(materialId));
        Age.Assert(materialReferenceCount[materialId.Index] >= 0);
        ++materialReferenceCount[materialId.Index];
    }

    void DecreaseMaterialReferenceCount(AgeAssetDataId materialId) {
        if (!IsValidMaterial(materialId)) {
            return;
        }
        --materialReferenceCount[materialId.Index];

        if (materialReferenceCount[materialId.Index] <= 0) {
            materialIndexAllocator.ReleaseIndex(materialId.Index);
            materialReferenceCount[materialId.Index] = 0;
            materialCache[materialId.Index] = null;
            materialInfoCache[materialId.Index] = new AgeMaterialInfo();
        }
    }

    void IncreaseAtlasReferenceCount(AgeAssetDataId atlasId) {
        Age.Assert(IsValidAtlas(atlasId));
        Age.Assert(atlasReferenceCount[atlasId.Index] >= 0);
        ++atlasReferenceCount[atlasId.Index];
    }

    void DecreaseAtlasReferenceCount(AgeAssetDataId atlasId) {
        if (!IsValidAtlas(atlasId)) {
            return;
        }
        --atlasReferenceCount[atlasId.Index];

        if (atlasReferenceCount[atlasId.Index] <= 0) {
            atlasIndexAllocator.ReleaseIndex(atlasId.Index);
            atlasReferenceCount[atlasId.Index] = 0;
            atlasCache[atlasId.Index] = new AtlasRef();
            atlasTextureCache[atlasId.Index] = null;
        }
    }

    AgeAssetDataId RegisterStandaloneTexture(UnityEngine.Texture texture, string textureResourcePath = null) {
        int index;
        if ((index = GetIndexTexture(texture)) >= 0) {
            var isAtlassedTexture = textureInfoCache[index].AtlasId.IsValid;
            var assetType = isAtlassedTexture ? AssetDataType.AtlassedTexture : AssetDataType.Texture;
            if (isAtlassedTexture) {
                Age.LogWarning("Trying to register a texture at path {0} as 'Standalone texture' while the texture is already registered as 'Atlased texture'", textureResourcePath);
            }
            var assentIdTex = new AgeAssetDataId(assetType, index);
            IncreaseTextureReferenceCount(assentIdTex);
            return assentIdTex;
        }

        var textureId = DoRegisterTexture(new AgeTextureInfo() {

            Name = textureResourcePath,

            AtlasId = AgeAssetDataId.Invalid,

            Uv = DefaultUV,

            Size = new Vector4(texture.width, texture.height, texture.width, texture.height),

        }, false);
        
        if (textureId.IsValid) {
            textureCache[textureId.Index] = texture;
            IncreaseTextureReferenceCount(textureId);
        }

        return textureId;
    }

    AgeAssetDataId RegisterAtlassedTexture(AtlasElementRef atlasElementRef) {
        Age.LogError("AtlasBuilderMapping not supported (see #AtlasBuilderMappingSupport comments)");
        return AgeAssetDataId.Invalid;
    }

    AgeAssetDataId RegisterAgeAtlassedTexture(AtlasElementRef atlasElementRef, string source) {
        Age.Assert(atlasIndexAllocator.IsIndexAllocated(atlasElementRef.AtlasIndex));
        Age.Assert(atlasCache[atlasElementRef.AtlasIndex].IsAgeAtlas);

        int index;
        if ((index = GetIndexTexture(source)) >= 0) {
            var linkId = textureInfoCache[index].AtlasId;
            var isAtlassedTexture = linkId.IsValid;
            var assetType = isAtlassedTexture ? AssetDataType.AtlassedTexture : AssetDataType.Texture;
            if (!isAtlassedTexture) {
                Age.LogWarning("Trying to register a texture at path {0} as 'Atlased texture' while the texture is already registered as 'Standalone texture'", source);
            }
            var existingTextureId = new AgeAssetDataId(assetType, index);
            IncreaseTextureReferenceCount(existingTextureId);
            return existingTextureId;
        }

        AgeAtlas atlas = atlasCache[atlasElementRef.AtlasIndex].AgeAtlas;

        Rect rect = new Rect();
        Texture2D texture = null;

        string textureKey = GetAgeAtlasTextureKeyForPath(source);

        if (!atlas.TextureByName.TryGetValue(textureKey, out texture)) {
            Age.LogError("Invalid registeration request for texture {0}. Texture not found.", source);
            return AgeAssetDataId.Invalid;
        }
        if (!atlas.RectByTexture.TryGetValue(texture, out rect)) {
            Age.LogError("Invalid registeration request for texture {0}. Rectangle not found", source);
            return AgeAssetDataId.Invalid;
        }

        var textureId = DoRegisterTexture(new AgeTextureInfo() {
            
            Name = textureKey,

            AtlasId = new AgeAssetDataId(AgeAssetData.AssetDataType.Atlas, atlasElementRef.AtlasIndex),

            Uv = ComputeAgeAtlasUV(atlas, rect),
            
            Size =  new Vector4(
                        texture.width,
                        texture.height,
                        rect.width * atlas.MegaTexture.width,
                        rect.height * atlas.MegaTexture.height)
        }, true);

        if (textureId.IsValid) {
            IncreaseTextureReferenceCount(textureId);
        }

        return textureId;
    }

    AgeAssetDataId RegisterAgeAtlassedTexture(AtlasElementRef atlasElementRef, Texture2D texture) {
        Age.Assert(atlasIndexAllocator.IsIndexAllocated(atlasElementRef.AtlasIndex));
        Age.Assert(atlasCache[atlasElementRef.AtlasIndex].IsAgeAtlas);

        int index;
        if ((index = GetIndexTexture(texture)) >= 0) {
            var isAtlassedTexture = textureInfoCache[index].AtlasId.IsValid;
            var assetType = isAtlassedTexture ? AssetDataType.AtlassedTexture : AssetDataType.Texture;
            if (!isAtlassedTexture) {
                Age.LogWarning("Trying to register a texture {0} as 'Atlased texture' while the texture is already registered as 'Standalone texture'", texture.name);
            }
            var existingTextureId = new AgeAssetDataId(assetType, index);
            IncreaseTextureReferenceCount(existingTextureId);
            return existingTextureId;
        }

        AgeAtlas atlas = atlasCache[atlasElementRef.AtlasIndex].AgeAtlas;

        Rect rect = new Rect();

        if (!atlas.RectByTexture.TryGetValue(texture, out rect)) {
            Age.LogError("Invalid registeration request for texture {0}. Rectangle not found", texture.name);
            return AgeAssetDataId.Invalid;
        }

        var textureId = DoRegisterTexture(new AgeTextureInfo() {

            Name = texture.name.ToUpper(),

            AtlasId = new AgeAssetDataId(AgeAssetData.AssetDataType.Atlas, atlasElementRef.AtlasIndex),

            Uv = ComputeAgeAtlasUV(atlas, rect),

            Size = new Vector4(
                        texture.width,
                        texture.height,
                        rect.width * atlas.MegaTexture.width,
                        rect.height * atlas.MegaTexture.height)
        }, true);
        
        if (textureId.IsValid) {
            textureCache[textureId.Index] = texture;
            IncreaseTextureReferenceCount(textureId);
        }

        return textureId;
    }

    Vector4 ComputeAgeAtlasUV(AgeAtlas atlas, Rect rect) {
        return new Vector4(rect.x, rect.y, rect.width, rect.height);
    }

    AgeAssetDataId DoRegisterTexture(AgeTextureInfo textureInfo, bool atlassed) {
        if (!textureIndexAllocator.CanReserve()) {
            Age.LogError("Can not reserve texture: expand Texture Buffer Size");
            return AgeAssetDataId.Invalid;
        }

        int textureIndex = textureIndexAllocator.ReserveIndex();
        Age.Assert(textureIndex >= 0);

        textureInfoCache[textureIndex] = textureInfo;
        var assetDataType = atlassed ? AgeAssetData.AssetDataType.AtlassedTexture : AgeAssetData.AssetDataType.Texture;
        var textureId = new AgeAssetDataId(assetDataType, textureIndex);
        return textureId;
    }

    int GetIndexMaterial(UnityEngine.Material material) {
        for (int i = 0; i < materialIndexAllocator.Count; ++i) {
            if (materialIndexAllocator.IsIndexAllocated(i) && (material == materialCache[i])) {
                return i;
            }
        }
        return -1;
    }

    int GetIndexTexture(string textureResourcePath) {
        for (int i = 0; i < textureIndexAllocator.Count; ++i) {
            if (textureIndexAllocator.IsIndexAllocated(i) && (textureResourcePath == textureInfoCache[i].Name)) {
                return i;
            }
        }
        return -1;
    }

    int GetIndexTexture(UnityEngine.Texture texture) {
        for (int i = 0; i < textureIndexAllocator.Count; ++i) {
            if (textureIndexAllocator.IsIndexAllocated(i) && (texture == textureCache[i])) {
                return i;
            }
        }
        return -1;
    }

    int GetIndexAtlas(AgeAtlas atlas) {
        for (int i = 0; i < atlasIndexAllocator.Count; ++i) {
            if (atlasIndexAllocator.IsIndexAllocated(i)) {
                if (atlasCache[i].IsAgeAtlas 
                    && (atlasCache[i].AgeAtlas.ForceAtlasedPath == atlas.ForceAtlasedPath)) {
                    return i;
                } 
            }
        }
        return -1;
    }

    struct AtlasElementRef {
        public int AtlasIndex;
        public int ElementIndex;
    };

    AtlasElementRef FindTextureInAtlas(string textureResourcePath) {
        for (int i = 0; i < atlasIndexAllocator.Count; ++i) {
            if (atlasCache[i].IsAtlasBuilderMapping) {
                Age.LogError("AtlasBuilderMapping not supported (see #AtlasBuilderMappingSupport comments)");
            } else if (atlasCache[i].IsAgeAtlas) {
                string key = GetAgeAtlasTextureKeyForPath(textureResourcePath);
                if (atlasCache[i].AgeAtlas.TextureByName.ContainsKey(key)) {
                    return new AtlasElementRef() { AtlasIndex = i, ElementIndex = -1 };
                }
            } else {
                Age.LogError("Invalid AtlasRef");
            }
        }
        return new AtlasElementRef() { AtlasIndex = -1, ElementIndex = -1 };
    }

    AtlasElementRef FindTextureInAtlas(Texture texture) {
        Texture2D tex2d = texture as Texture2D;
        for (int i = 0; i < atlasIndexAllocator.Count; ++i) {
            if (atlasCache[i].IsAtlasBuilderMapping) {
                continue;
            }
            if (atlasCache[i].IsAgeAtlas && (tex2d != null)) {
                if (atlasCache[i].AgeAtlas.RectByTexture.ContainsKey(tex2d)) {
                    return new AtlasElementRef() { AtlasIndex = i, ElementIndex = -1 };
                }
            }
        }
        return new AtlasElementRef() { AtlasIndex = -1, ElementIndex = -1 };
    }

    
    string GetAgeAtlasTextureKeyForPath(string texturePath) {
        return Path.GetFileNameWithoutExtension(texturePath).ToUpper();
    }

    void OnAgeAtlasRebuild(AgeAssetDataId atlasId) {
        Age.Assert(IsValidAtlas(atlasId));

        AtlasRef refAtlas = atlasCache[atlasId.Index];
        AgeAtlas atlas = refAtlas.AgeAtlas;

        for (int i = 0; i < TextureCount; ++i) {
            if (textureInfoCache[i].AtlasId == atlasId) {
                AgeTextureInfo info = textureInfoCache[i];
                Rect rect = new Rect();
                Texture2D texture = null;

                string textureKey = GetAgeAtlasTextureKeyForPath(info.Name);
                if (!atlas.TextureByName.TryGetValue(textureKey, out texture)) {
                    Age.LogWarning("Broken reference to texture {0}", info.Name);
                    continue;
                }
                if (!atlas.RectByTexture.TryGetValue(texture, out rect)) {
                    Age.LogWarning("Broken reference to texture {0}", info.Name);
                    continue;
                }

                info.Uv = ComputeAgeAtlasUV(atlas, rect);
                info.Size = new Vector4(
                                texture.width,
                                texture.height,
                                rect.width * atlas.MegaTexture.width,
                                rect.height * atlas.MegaTexture.height);

                textureInfoCache[i] = info;
            }
        }
    }
}
