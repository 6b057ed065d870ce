/*
 * Turns a ScriptableObject's named, per-kind saved values into one HxFxEvolverMaterialParameter
 * struct for an HxFx system. Reading Index registers a nested HxEvolverMaterialFxSystemParameter
 * with the system of the loaded evolver descriptor. That parameter's SetData calls FillData, which
 * walks every property the descriptor declares, looks up the saved value with the same name or
 * falls back to the descriptor default, and writes floats, vectors, packed asset indexes, bit
 * fields and value-table slots into the struct. Unregistering drops the cached parameter and the
 * reserved table slots through ForgetFxEvolverMaterialParameter, so the next Index read registers
 * again.
 */
using System;
using UnityEngine;

namespace Cyrotor.Unity.Graphics {
    /// <summary>
    /// Saved entries are matched to the descriptor by Name, not by position, so the arrays may be
    /// in any order and entries the descriptor does not name are ignored.
    /// </summary>
    public class HxFxEvolverMaterial : ScriptableObject {
        /// <summary>
        /// Index 0 with count 16 spans bits 0 to 15, and index 16 with count 2 spans bits 16 and
        /// 17, so the two ranges meet without overlapping.
        /// </summary>
        public const int EvolverIndexBitIndex = 0;
        public const int EvolverIndexBitCount = 16;
        public const int DebugModeBitIndex = 16;
        public const int DebugModeBitCount = 2;

        [SerializeField]
        public SavedPropertyFloat[] Floats;
        [SerializeField]
        public SavedPropertyVector[] Vectors;
        [SerializeField]
        public SavedPropertyColor[] Colors;
        [SerializeField]
        public SavedPropertyMaterial[] EvolverMaterials;
        [SerializeField]
        public SavedPropertyTextureName[] TextureNames;
        [SerializeField]
        public SavedPropertyMesh[] Meshes;
        [SerializeField]
        public SavedPropertyAsset[] Assets;
        /// <summary>
        /// The four arrays below are private but still serialized through SerializeField and read
        /// through the properties further down; FillData may replace FloatTables and GradientTables
        /// with longer copies.
        /// </summary>
        [SerializeField]
        SavedPropertySizedInteger[] SizedIntegers;
        [SerializeField]
        SavedPropertyBoolean[] Booleans;
        [SerializeField]
        SavedPropertyFloatTable[] FloatTables;
        [SerializeField]
        SavedPropertyGradientTable[] GradientTables;
        /// <summary>
        /// Descriptor that lists the properties, their slots in the parameter struct and their
        /// defaults; FillData logs an error and writes nothing when it is null.
        /// </summary>
        [SerializeField]
        HxFxEvolverDescriptor evolver;

        /// <summary>
        /// Runtime-only registration cache: null until Index succeeds, and null again after
        /// unregistration.
        /// </summary>
        [NonSerialized]
        HxEvolverMaterialFxSystemParameter hxFxEvolverMaterialParameter;

        /// <summary>
        /// Link between this material and the system's parameter container: the system hands it a
        /// struct and it forwards the work to FillData on the owning material.
        /// </summary>
        public class HxEvolverMaterialFxSystemParameter : HxFxSystemParameter<HxFxEvolverMaterialParameter> {
            HxFxEvolverMaterial evolverMaterial;

            public HxEvolverMaterialFxSystemParameter(HxFxEvolverMaterial evolverMaterial) : base(HxFxSystemParameterRefreshType.Static) {
                this.evolverMaterial = evolverMaterial;
            }

            public HxFxEvolverMaterial EvolverMaterial { get { return evolverMaterial; } }

            /// <summary>
            /// The material fills the whole struct, including the evolver index and debug mode.
            /// </summary>
            public override void SetData(ref HxFxEvolverMaterialParameter dataStruct, IHxFxSystem hxFxSystemManager) {
                evolverMaterial.FillData(ref dataStruct, hxFxSystemManager);
            }

            /// <summary>
            /// Clears the material's cache and table slots so the next Index read creates and
            /// registers a fresh parameter; the back-reference is dropped only after that call,
            /// which needs it.
            /// </summary>
            protected override void OnUnregistered() {
                base.OnUnregistered();
                evolverMaterial.ForgetFxEvolverMaterialParameter();
                evolverMaterial = null;
            }
        }

        /// <summary>
        /// Common base that gives every saved property the Name FillData matches against descriptor
        /// property names.
        /// </summary>
        public abstract class ASavedProperty {
            public string Name;
        }

        [System.Serializable]
        public class SavedProperty<T> : ASavedProperty {
            public T Value;

            /// <summary>
            /// Makes a new U with the same Name and lets the virtual CopyValues copy Value and any
            /// subclass fields; U should match this instance's type so the casts in the overrides
            /// succeed.
            /// </summary>
            public U Clone<U>() where U : SavedProperty<T>, new() {
                U u = new U();
                u.Name = this.Name;
                u.CopyValues(this);
                return u;
            }

            public virtual void CopyValues(SavedProperty<T> from) {
                Value = from.Value;
            }

            /// <summary>
            /// Hook for deriving secondary values from the primary one; it does nothing here and
            /// the table types override it.
            /// </summary>
            public virtual void InitOtherValues(HxFxEvolverDescriptor.PropertyIndex propertyIndex) {

            }
        }

        [System.Serializable]
        public class SavedPropertyFloat : SavedProperty<float> {};

        [System.Serializable]
        public class SavedPropertyVector : SavedProperty<Vector4> { };

        [System.Serializable]
        public class SavedPropertyColor : SavedProperty<Color> { };

        [System.Serializable]
        public class SavedPropertyMaterial : SavedProperty<HxFxEvolverMaterial> { }

        [Serializable]
        public class SavedPropertyTexture : SavedProperty<Texture> {
            public int Layer;

            public HxFxOutputLayer CustomOutputLayer;

            public bool UseCustomOutputLayer;

            /// <summary>
            /// Copies the layer settings besides Value; the cast expects from to be a
            /// SavedPropertyTexture.
            /// </summary>
            public override void CopyValues(SavedProperty<Texture> from) {
                base.CopyValues(from);
                SavedPropertyTexture from2 = from as SavedPropertyTexture;
                Layer = from2.Layer;
                CustomOutputLayer = from2.CustomOutputLayer;
                UseCustomOutputLayer = from2.UseCustomOutputLayer;
            }
        }

        /// <summary>
        /// FillData resolves this name through the texture content manager and picks the layer from
        /// the fields below.
        /// </summary>
        [Serializable]
        public class SavedPropertyTextureName : SavedProperty<string> {
            /// <summary>
            /// Used only when UseCustomOutputLayer is off and the descriptor property has ShowLayer
            /// set.
            /// </summary>
            public int Layer;

            public HxFxOutputLayer CustomOutputLayer;

            /// <summary>
            /// When set, CustomOutputLayer decides the layer, or the descriptor default does if
            /// CustomOutputLayer is null.
            /// </summary>
            public bool UseCustomOutputLayer;

            public override void CopyValues(SavedProperty<string> from) {
                base.CopyValues(from);
                SavedPropertyTextureName from2 = from as SavedPropertyTextureName;
                Layer = from2.Layer;
                CustomOutputLayer = from2.CustomOutputLayer;
                UseCustomOutputLayer = from2.UseCustomOutputLayer;
            }
        }

        [Serializable]
        public class SavedPropertyMesh : SavedProperty<Mesh> {
            /// <summary>
            /// PredefinedMeshIndex below zero is a marker: -1 means the Unity mesh in Value and -2
            /// means HxFxMesh; zero or more indexes the descriptor's predefined mesh table.
            /// </summary>
            public static int PredefinedMeshIndexNoPredefinedMesh = -1;
            public static int PredefinedMeshIndexUseHxFxMesh = -2;


            public HxFxMesh HxFxMesh;

            public int Layer;
            public int PredefinedMeshIndex = PredefinedMeshIndexNoPredefinedMesh;

            public override void CopyValues(SavedProperty<Mesh> from) {
                base.CopyValues(from);
                SavedPropertyMesh from2 = from as SavedPropertyMesh;
                HxFxMesh = from2.HxFxMesh;
                Layer = from2.Layer;
                PredefinedMeshIndex = from2.PredefinedMeshIndex;
            }
        }

        [Serializable]
        public class SavedPropertyAsset : SavedProperty<UnityEngine.Object> {
            /// <summary>
            /// Layer passed to the asset content manager when this entry supplies the value.
            /// </summary>
            public int Layer;
        }

        /// <summary>
        /// Raw bits for a descriptor-defined field; FillData masks them to the field width, so
        /// higher bits are dropped.
        /// </summary>
        [Serializable]
        public class SavedPropertySizedInteger : SavedProperty<uint> { };

        /// <summary>
        /// Stored as uint and masked to the descriptor's GetBitCount width, so the stored value is
        /// not limited to 0 and 1.
        /// </summary>
        [Serializable]
        public class SavedPropertyBoolean : SavedProperty<uint> { };

        /// <summary>
        /// FillData turns this entry into a slot in the value table manager and writes the slot
        /// number, not the float itself.
        /// </summary>
        [Serializable]
        public class SavedPropertyFloatTable : SavedProperty<float> {
            public enum TableTypeEnum {
                Constant,
                RandomBetweenTwoConstants,
                Curve,
                CurveRandomBetweenTwoConstants,
                RandomBetweenTwoCurve
            }

            /// <summary>
            /// Its two members have the same numbers, 0 and 1, as the first two members of
            /// TableTypeEnum, so either enum can read the int TableType.
            /// </summary>
            public enum TableTypeEnumNoCurve {
                Constant,
                RandomBetweenTwoConstants,
            }

            public int TableType;
            public float OtherValue;
            public AnimationCurve Curve;
            public AnimationCurve OtherCurve;
            public float TimeModifier = 1f;

            /// <summary>
            /// Slot reserved in the value table manager, or -1 for none. It is private without
            /// SerializeField, so it is not serialized and is -1 after each load and on each Clone.
            /// </summary>
            int tableIndex = -1;
            public int TableIndex {
                get { return tableIndex; }
            }
            /// <summary>
            /// Resetting to -1 makes the next FillData reserve a new slot.
            /// </summary>
            public void ForgetTableIndex() {
                tableIndex = -1;
            }
            /// <summary>
            /// FillData stores here the slot that ReserveIndex returned.
            /// </summary>
            public void SetTableIndex(int tableIndex) {
                this.tableIndex = tableIndex;
            }

            /// <summary>
            /// When fromObj is not a float table, only Value is copied. Curves are rebuilt from the
            /// source keys, not shared, so later edits to one curve leave the other alone, and
            /// TableIndex is not copied, so a clone reserves its own slot.
            /// </summary>
            public override void CopyValues(SavedProperty<float> fromObj) {
                base.CopyValues(fromObj);
                SavedPropertyFloatTable from = fromObj as SavedPropertyFloatTable;
                if (from != null) {
                    TableType = from.TableType;
                    OtherValue = from.OtherValue;
                    if (from.Curve != null) {
                        if (Curve == null) {
                            Curve = new AnimationCurve(from.Curve.keys);
                        } else {
                            Curve.keys = from.Curve.keys;
                        }
                    } else {
                        Curve = null;
                    }
                    if (from.OtherCurve != null) {
                        if (OtherCurve == null) {
                            OtherCurve = new AnimationCurve(from.OtherCurve.keys);
                        } else {
                            OtherCurve.keys = from.OtherCurve.keys;
                        }
                    } else {
                        OtherCurve = null;
                    }
                }
            }

            /// <summary>
            /// Starts the second constant equal to the first; propertyIndex is not read.
            /// </summary>
            public override void InitOtherValues(HxFxEvolverDescriptor.PropertyIndex propertyIndex) {
                OtherValue = Value;
            }
        }

        [Serializable]
        public class SavedPropertyGradientTable : SavedProperty<Color> {
            public enum TableTypeEnum {
                Constant,
                RandomBetweenTwoConstants,
                Curve,
                RandomBetweenTwoCurve,
            }

            public int TableType;

            public Gradient Gradient;

            public Gradient OtherGradient;

            /// <summary>
            /// Stays black until InitOtherValues or FillData sets it from Value.
            /// </summary>
            public Color OtherValue = Color.black;
            int tableIndex = -1;
            public int TableIndex {
                get { return tableIndex; }
            }
            public void ForgetTableIndex() {
                tableIndex = -1;
            }
            public void SetTableIndex(int tableIndex) {
                this.tableIndex = tableIndex;
            }

            /// <summary>
            /// Gradients get their own instances filled through SetKeys, so source and copy never
            /// share a Gradient object; a null source gradient makes the target null.
            /// </summary>
            public override void CopyValues(SavedProperty<Color> fromObj) {
                base.CopyValues(fromObj);
                SavedPropertyGradientTable from = fromObj as SavedPropertyGradientTable;
                if (from != null) {
                    TableType = from.TableType;
                    OtherValue = from.OtherValue;
                    if (from.Gradient != null) {
                        if (Gradient == null) {
                            Gradient = new Gradient();
                        }
                        Gradient.SetKeys(from.Gradient.colorKeys, from.Gradient.alphaKeys);
                    } else {
                        Gradient = null;
                    }
                    if (from.OtherGradient != null) {
                        if (OtherGradient == null) {
                            OtherGradient = new Gradient();
                        }
                        OtherGradient.SetKeys(from.OtherGradient.colorKeys, from.OtherGradient.alphaKeys);
                    } else {
                        OtherGradient = null;
                    }
                }
            }

            public override void InitOtherValues(HxFxEvolverDescriptor.PropertyIndex propertyIndex) {
                OtherValue = Value;
            }

        }

        /// <summary>
        /// These return the arrays themselves, so callers can edit entries in place; FillData may
        /// swap in new table arrays later.
        /// </summary>
        public HxFxEvolverDescriptor Evolver { get { return evolver; } }

        public SavedPropertyFloat[] FloatProperties { get { return Floats; } }
        public SavedPropertyVector[] VectorProperties { get { return Vectors; } }
        public SavedPropertyMaterial[] EvolverMaterialProperties { get { return EvolverMaterials; } }
        public SavedPropertyColor[] ColorProperties { get { return Colors; } }
        public SavedPropertyTextureName[] TextureNameProperties { get { return TextureNames; } }
        public SavedPropertyMesh[] MeshProperties { get { return Meshes; } }
        public SavedPropertyAsset[] AssetProperties { get { return Assets; } }
        public SavedPropertySizedInteger[] SizedIntegerProperties { get { return SizedIntegers; } }
        public SavedPropertyBoolean[] BooleanProperties { get { return Booleans; } }
        public SavedPropertyFloatTable[] FloatTableProperties { get { return FloatTables; } }
        public SavedPropertyGradientTable[] GradientTableProperties { get { return GradientTables; } }

        /// <summary>
        /// Not serialized; FillData writes it into DebugMode, so a change shows up only when the
        /// struct is filled again.
        /// </summary>
        public int MaterialDebugMode { get; set; }

        /// <summary>
        /// Linear search by Name. It returns the first match, so duplicate names hide later
        /// entries, and -1 when none matches, which FillData reads as use the descriptor default.
        /// The lookups below follow the same rule for their arrays.
        /// </summary>
        public int GetParameterFloatIndex(string parameterName) {
            for (int i = 0; i < Floats.Length; i++) {
                if (Floats[i].Name == parameterName) {
                    return i;
                }
            }
            return -1;
        }

        public int GetParameterVectorIndex(string parameterName) {
            for (int i = 0; i < Vectors.Length; i++) {
                if (Vectors[i].Name == parameterName) {
                    return i;
                }
            }
            return -1;
        }

        public int GetParameterColorIndex(string parameterName) {
            for (int i = 0; i < Colors.Length; i++) {
                if (Colors[i].Name == parameterName) {
                    return i;
                }
            }
            return -1;
        }

        public int GetParameterMaterialEvolverIndex(string parameterName) {
            for (int i = 0; i < EvolverMaterials.Length; i++) {
                if (EvolverMaterials[i].Name == parameterName) {
                    return i;
                }
            }
            return -1;
        }

        public int GetParameterTextureIndex(string parameterName) {
            for (int i = 0; i < TextureNames.Length; i++) {
                if (TextureNames[i].Name == parameterName) {
                    return i;
                }
            }
            return -1;
        }

        public int GetParameterMeshIndex(string parameterName) {
            for (int i = 0; i < Meshes.Length; i++) {
                if (Meshes[i].Name == parameterName) {
                    return i;
                }
            }
            return -1;
        }

        public int GetParameterAssetIndex(string parameterName) {
            for (int i = 0; i < Assets.Length; i++) {
                if (Assets[i].Name == parameterName) {
                    return i;
                }
            }
            return -1;
        }

        public int GetParameterSizedIntegerIndex(string parameterName) {
            for (int i = 0; i < SizedIntegers.Length; i++) {
                if (SizedIntegers[i].Name == parameterName) {
                    return i;
                }
            }
            return -1;
        }

        public int GetParameterBooleanIndex(string parameterName) {
            // Goes through BooleanProperties, which is the Booleans array.
            for (int i = 0; i < BooleanProperties.Length; i++) {
                if (BooleanProperties[i].Name == parameterName) {
                    return i;
                }
            }
            return -1;
        }


        public int GetParameterFloatTableIndex(string parameterName) {
            for (int i = 0; i < FloatTableProperties.Length; i++) {
                if (FloatTableProperties[i].Name == parameterName) {
                    return i;
                }
            }
            return -1;
        }

        public int GetParameterGradientTableIndex(string parameterName) {
            for (int i = 0; i < GradientTableProperties.Length; i++) {
                if (GradientTableProperties[i].Name == parameterName) {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Registers lazily. The first read with a loaded evolver whose HxFxSystem exists creates
        /// the parameter and registers it, and later reads return its index. Until then it returns
        /// 0, the same value FillData writes for a missing material.
        /// </summary>
        public int Index {
            get {
                if (hxFxEvolverMaterialParameter == null) {
                    if (Evolver != null && Evolver.Loaded) {
                        IHxFxSystem hxFxSystem = this.Evolver.HxFxSystem;
                        if (hxFxSystem != null) {
                            hxFxEvolverMaterialParameter = new HxEvolverMaterialFxSystemParameter(this);
                            hxFxEvolverMaterialParameter.Register(hxFxSystem);
                        }
                    }
                    return hxFxEvolverMaterialParameter != null ? hxFxEvolverMaterialParameter.Index : 0;
                }
                return hxFxEvolverMaterialParameter.Index;
            }
        }

        /// <summary>
        /// Has an effect only after Index has registered the parameter and the parameter has a
        /// Container.
        /// </summary>
        public void Refresh() {
            if (hxFxEvolverMaterialParameter != null && hxFxEvolverMaterialParameter.Container != null) {
                this.hxFxEvolverMaterialParameter.RefreshNow();
            }
        }

        /// <summary>
        /// Fills the struct in a fixed order. Sized integers and booleans read back the word they
        /// patch, so several fields can share one int slot. Reading Index on referenced materials
        /// can register them too, and the table sections may grow this asset's arrays.
        /// </summary>
        public void FillData(ref HxFxEvolverMaterialParameter materialProperties, IHxFxSystem hxFxSystemManager) {
            if (evolver == null) {
                Diagnostics.LogError(string.Format("In evolver mat {0} evolver is not defined", name));
                return;
            }

            // EvolverIndex and DebugMode are written before any property slot.
            materialProperties.EvolverIndex = evolver.EvolverIndex;
            materialProperties.DebugMode = MaterialDebugMode;

            // Float properties
            for (int i = 0; i < evolver.FloatPropertyIndexes.Length; i++) {
                HxFxEvolverDescriptor.FloatPropertyIndex property = evolver.FloatPropertyIndexes[i];
                int floatPropertyIndex = GetParameterFloatIndex(property.Name);

                float value = floatPropertyIndex >= 0 ? FloatProperties[floatPropertyIndex].Value : property.DefaultValue;
                materialProperties.SetFloat(property.Index, value);
            }

            // Vector properties
            for (int i = 0; i < evolver.VectorPropertyIndexes.Length; i++) {
                HxFxEvolverDescriptor.VectorPropertyIndex property = evolver.VectorPropertyIndexes[i];
                int vectorPropertyIndex = GetParameterVectorIndex(property.Name);
                Vector4 value = vectorPropertyIndex >= 0 ? VectorProperties[vectorPropertyIndex].Value : property.DefaultValue;
                materialProperties.SetVector(property.Index, value);
            }

            // Color properties
            for (int i = 0; i < evolver.ColorPropertyIndexes.Length; i++) {
                HxFxEvolverDescriptor.ColorPropertyIndex property = evolver.ColorPropertyIndexes[i];
                int colorPropertyIndex = GetParameterColorIndex(property.Name);
                // Colors go through Unity's Color to Vector4 conversion (r, g, b, a into x, y, z,
                // w) and use SetVector like the vectors.
                Vector4 value = (Vector4)( colorPropertyIndex >= 0 ? ColorProperties[colorPropertyIndex].Value : property.DefaultValue);
                materialProperties.SetVector(property.Index, value);
            }

            // Material properties
            for (int i = 0; i < evolver.EvolverMaterialPropertyIndexes.Length; i++) {
                HxFxEvolverDescriptor.EvolverMaterialPropertyIndex property = evolver.EvolverMaterialPropertyIndexes[i];
                int evolverMaterialPropertyIndex = GetParameterMaterialEvolverIndex(property.Name);
                HxFxEvolverMaterial evolverMaterial = evolverMaterialPropertyIndex >= 0 ? EvolverMaterials[evolverMaterialPropertyIndex].Value : property.DefaultValue;
                // Reading Index registers the referenced material on first use; a null material,
                // or one that cannot register yet, writes 0.
                int value = (evolverMaterial != null) ? evolverMaterial.Index : 0;
                materialProperties.SetShort(property.Index, property.HighBits, (uint)value);
            }

            // Textures
            if (evolver.TexturePropertyIndexes.Length > 0) {
                // The texture content manager and the renderer are fetched once per call, and only
                // when the descriptor has texture properties.
                var evolverContentManager = hxFxSystemManager.GetHxFxSystemAssetContentManager(typeof(Texture));
                var renderer = hxFxSystemManager.GetHxFxSystemComponent<HxFxSystemComponentRenderer>();
                for (int i = 0; i < evolver.TexturePropertyIndexes.Length; i++) {
                    HxFxEvolverDescriptor.TexturePropertyIndex property = evolver.TexturePropertyIndexes[i];
                    int textureNamePropertyIndex = GetParameterTextureIndex(property.Name);
                    SavedPropertyTextureName textureNameProperty = textureNamePropertyIndex >= 0 ? TextureNames[textureNamePropertyIndex] : null;
                    string textureName = textureNamePropertyIndex >= 0 ? textureNameProperty.Value : property.DefaultValue;
                    // Layer choice: with no saved entry, DefaultLayer. Next, a custom output layer
                    // wins, resolved through the renderer or falling back to DefaultLayer when
                    // unset. Otherwise the saved Layer counts only if the descriptor's ShowLayer
                    // is set.
                    int layerNumber = 0;
                    if (textureNamePropertyIndex < 0) {
                        layerNumber = property.DefaultLayer;
                    }
                    else if (textureNameProperty.UseCustomOutputLayer) {
                        if (textureNameProperty.CustomOutputLayer != null) {
                            layerNumber = renderer.GetLayerIndexAddItIFN(hxFxSystemManager, textureNameProperty.CustomOutputLayer);
                        } else {
                            layerNumber = property.DefaultLayer;
                        }
                    } else if (property.ShowLayer) {
                        layerNumber = textureNameProperty.Layer;
                    } else {
                        layerNumber = property.DefaultLayer;
                    }
                    // The camera layer code is looked up for every texture but encoded only when
                    // BitCountForCameraLayer is above zero.
                    int cameraLayerCode = renderer.GetCameraLayerIndex(layerNumber);
                    
                    int value = 0;
                    value = evolverContentManager.GetAssetIndex(textureName, layerNumber);
                    // An unknown name, including a null one, logs a warning and encodes asset
                    // index 0.
                    if (value < 0) {
                        Diagnostics.LogWarning(string.Format("In Material [{0}] texture [{1}] isn't in the atlas [{2}/{3}]", name, textureName ?? "null", layerNumber, evolverContentManager.GetAssetLayerName(layerNumber)));
                        value = 0;
                    }
                    // Packing puts the asset index in the low 16 bits, the layer from bit 16, and
                    // the camera code above the layer bits. With asset 5, layer 3,
                    // BitCountForLayer 2 and camera code 1, the value is 5 + (3 << 16) + (1 << 18)
                    // = 458757.
                    if (property.BitCountForLayer > 0) {
                        int bitCount = property.BitCountForLayer;
                        int layerNumberMaximumValue = 1 << bitCount;

                        // The check only logs; encoding goes on with the same layer value.
                        if (layerNumber >= layerNumberMaximumValue) {
                            Diagnostics.LogError("In Material [{0}] the layer index used [{1}] is too high to be encoded by only [{2}] bits. Please raise the BitCountForLayer of property [{3}] of evolver [{4}] ", name, layerNumber, bitCount, property.Name, evolver.name);
                        }
                        value = value + (layerNumber << 16);
                    }

                    if (property.BitCountForCameraLayer > 0) {
                        // The camera code starts right above the layer bits, so with
                        // BitCountForLayer 0 it starts at bit 16.
                        value += (cameraLayerCode << (16 + property.BitCountForLayer));
                    }

                    materialProperties.SetInt(property.Index, (uint)value);
                }
            }

            // Meshs
            if (evolver.MeshPropertyIndexes.Length > 0) {
                var evolverContentManager = hxFxSystemManager.GetHxFxSystemAssetContentManager(typeof(Mesh));
                for (int i = 0; i < evolver.MeshPropertyIndexes.Length; i++) {
                    HxFxEvolverDescriptor.MeshPropertyIndex property = evolver.MeshPropertyIndexes[i];
                    int meshPropertyIndex = GetParameterMeshIndex(property.Name);

                    int value = 0;
                    // The predefined path needs three things: the descriptor lists predefined
                    // names, a saved entry exists, and its PredefinedMeshIndex is zero or more.
                    // With a saved index of 2, for example, the slot gets the descriptor's
                    // PredefinedMeshIndex[2].
                    if (property.PredefinedMeshName != null && property.PredefinedMeshName.Length > 0 && meshPropertyIndex >= 0 && Meshes[meshPropertyIndex].PredefinedMeshIndex >= 0) {
                        value = property.PredefinedMeshIndex[Meshes[meshPropertyIndex].PredefinedMeshIndex];
                    } else {
                        // The descriptor default applies only without a saved entry; a saved entry
                        // whose Value is null and whose marker is not -2 yields no mesh and writes
                        // 0.
                        Mesh meshValue = property.DefaultValue;
                        HxFxMesh hxFxMesh = null;
                        if (meshPropertyIndex >= 0) {
                            SavedPropertyMesh savedMesh = Meshes[meshPropertyIndex];
                            // The -2 marker selects the HxFxMesh instead of the Unity mesh, and the
                            // descriptor default mesh is then not used.
                            if (savedMesh.PredefinedMeshIndex == SavedPropertyMesh.PredefinedMeshIndexUseHxFxMesh) {
                                meshValue = null;
                                hxFxMesh = savedMesh.HxFxMesh;
                            } else {
                                meshValue = savedMesh.Value;
                            }
                        }
                        if (meshValue != null) {
                            // Both lookups use the descriptor's DefaultLayer; with neither mesh,
                            // the slot keeps 0.
                            value = evolverContentManager.GetAssetIndex(meshValue, property.DefaultLayer);
                        } else if (hxFxMesh != null) {
                            value = evolverContentManager.GetAssetIndex(hxFxMesh, property.DefaultLayer);
                        }
                    }
                    materialProperties.SetShort(property.Index, property.HighBits, (uint)value);
                }
            }

            // Assets
            if (evolver.AssetPropertyIndexes != null && evolver.AssetPropertyIndexes.Length > 0) {
                // Each asset gets the content manager for its own type from GetAssetType; a null
                // value, or a type with no manager, writes 0.
                for (int i = 0; i < evolver.AssetPropertyIndexes.Length; i++) {
                    HxFxEvolverDescriptor.AssetPropertyIndex property = evolver.AssetPropertyIndexes[i];
                    int assetPropertyIndex = GetParameterAssetIndex(property.Name);

                    UnityEngine.Object assetValue = assetPropertyIndex >= 0 ? Assets[assetPropertyIndex].Value : property.DefaultValue;
                    int value = 0;
                    if (assetValue != null) {
                        Type valueType = property.GetAssetType();
                        var evolverContentManager = hxFxSystemManager.GetHxFxSystemAssetContentManager(valueType);
                        if (evolverContentManager != null) {
                            // The layer comes from the saved property, or from the descriptor
                            // default when the value did.
                            value = evolverContentManager.GetAssetIndex(assetValue, assetPropertyIndex >= 0 ? Assets[assetPropertyIndex].Layer : property.DefaultLayer);
                        }
                    }
                    materialProperties.SetShort(property.Index, property.HighBits, (uint)value);
                }
            }

            // Sized integers
            for (int i = 0; i < evolver.SizedIntegerPropertyIndexes.Length; i++) {
                HxFxEvolverDescriptor.SizedIntegerIndex parameterSizedIntegerIndex = evolver.SizedIntegerPropertyIndexes[i];
                int parameterSizedIntegerValueIndex = GetParameterSizedIntegerIndex(parameterSizedIntegerIndex.Name);

                uint parameterSizedIntegerValue = parameterSizedIntegerValueIndex >= 0 ? SizedIntegers[parameterSizedIntegerValueIndex].Value : parameterSizedIntegerIndex.DefaultValue;

                // Read-modify-write of a bit field. With BitLength 3, BitIndex 4 and value 13, the
                // mask is 7, bits 4 to 6 are cleared, and 13 & 7 = 5 is stored there as 80,
                // leaving the word's other bits intact.
                int propertyIndex = parameterSizedIntegerIndex.Index;
                uint currentValue = materialProperties.GetInt(propertyIndex);
                // C# keeps only the low five bits of a shift count for uint, so a BitLength of 32
                // gives 1u << 0 = 1 and a mask of 0.
                uint mask = (1u << (int)parameterSizedIntegerIndex.BitLength) - 1;
                currentValue = (currentValue & ~(mask << (int)parameterSizedIntegerIndex.BitIndex)) | ((parameterSizedIntegerValue & mask) << (int)parameterSizedIntegerIndex.BitIndex);
                materialProperties.SetInt(propertyIndex, currentValue);
            }

            // Booleans
            for (int i = 0; i < evolver.BooleanPropertyIndexes.Length; i++) {
                HxFxEvolverDescriptor.BooleanIndex parameterIndex = evolver.BooleanPropertyIndexes[i];
                // NotBound entries are skipped, so their bits keep whatever the word already held.
                if (!parameterIndex.NotBound) {
                    int parameterValueIndex = GetParameterBooleanIndex(parameterIndex.Name);

                    uint parameterValue = parameterValueIndex >= 0 ? BooleanProperties[parameterValueIndex].Value : parameterIndex.DefaultValue;

                    int propertyIndex = parameterIndex.Index;
                    uint currentValue = materialProperties.GetInt(propertyIndex);
                    uint mask = (1u << (int)parameterIndex.GetBitCount()) - 1;
                    currentValue = (currentValue & ~(mask << (int)parameterIndex.BitIndex)) | ((parameterValue & mask) << (int)parameterIndex.BitIndex);
                    materialProperties.SetInt(propertyIndex, currentValue);
                }
            }

            // Every float table ends up with a saved entry. A missing one is appended and stored
            // back in FloatTables, so filling the struct changes the asset's own data.
            if (evolver.FloatTablePropertyIndexes.Length > 0) {
                HxFxSystemComponentValueTableManager floatValueTableManager = hxFxSystemManager.GetHxFxSystemComponent<HxFxSystemComponentValueTableManager>();
                for (int i = 0; i < evolver.FloatTablePropertyIndexes.Length; i++) {
                    HxFxEvolverDescriptor.FloatTableIndex property = evolver.FloatTablePropertyIndexes[i];
                    int floatTablePropertyIndex = GetParameterFloatTableIndex(property.Name);
                    int value = 0;
                    if (floatTablePropertyIndex < 0) {
                        SavedPropertyFloatTable[] newFloatTableProperties = FloatTableProperties;
                        // Built one longer than the current array and filled with its entries,
                        // which leaves the last place for the new entry.
                        SavedPropertyFloatTable[] oldFloatTableProperties = new SavedPropertyFloatTable[newFloatTableProperties != null ? newFloatTableProperties.Length + 1 : 1];
                        if (newFloatTableProperties != null) {
                            for (int j = 0; j < newFloatTableProperties.Length; j++) {
                                oldFloatTableProperties[j] = newFloatTableProperties[j];
                            }
                        }
                        SavedPropertyFloatTable newFloatTableProperty = new SavedPropertyFloatTable();
                        newFloatTableProperty.Name = property.Name;
                        newFloatTableProperty.Value = property.DefaultValue;
                        // OtherValue equals Value, as InitOtherValues would set it.
                        newFloatTableProperty.OtherValue = newFloatTableProperty.Value;
                        floatTablePropertyIndex = oldFloatTableProperties.Length - 1;
                        oldFloatTableProperties[floatTablePropertyIndex] = newFloatTableProperty;

                        this.FloatTables = oldFloatTableProperties;
                    }

                    // Read again through the property because FloatTables may have just been
                    // replaced.
                    SavedPropertyFloatTable floatTable = this.FloatTableProperties[floatTablePropertyIndex];

                    value = floatTable.TableIndex;
                    // A slot is reserved once and cached on the entry; later fills reuse it until
                    // ForgetFxEvolverMaterialParameter resets it to -1.
                    if (value == -1) {
                        value = floatValueTableManager.ReserveIndex(floatTable);
                        floatTable.SetTableIndex(value);
                    }
                    // Called for every table property on every fill, even when the slot was
                    // already reserved.
                    floatValueTableManager.OnTableModified();
                    materialProperties.SetShort(property.Index, property.HighBits, (uint)value);
                }
            }


            // Same flow as the float tables, using the same value table manager type for
            // gradients.
            if (evolver.GradientTablePropertyIndexes.Length > 0) {
                HxFxSystemComponentValueTableManager gradientValueTableManager = hxFxSystemManager.GetHxFxSystemComponent<HxFxSystemComponentValueTableManager>();
                for (int i = 0; i < evolver.GradientTablePropertyIndexes.Length; i++) {
                    HxFxEvolverDescriptor.GradientTableIndex property = evolver.GradientTablePropertyIndexes[i];
                    int gradientTablePropertyIndex = GetParameterGradientTableIndex(property.Name);
                    int value = 0;
                    if (gradientTablePropertyIndex < 0) {
                        SavedPropertyGradientTable[] newGradientTableProperties = GradientTableProperties;
                        SavedPropertyGradientTable[] oldGradientTableProperties = new SavedPropertyGradientTable[newGradientTableProperties != null ? newGradientTableProperties.Length + 1 : 1];
                        if (newGradientTableProperties != null) {
                            for (int j = 0; j < newGradientTableProperties.Length; j++) {
                                oldGradientTableProperties[j] = newGradientTableProperties[j];
                            }
                        }
                        SavedPropertyGradientTable newGradientTableProperty = new SavedPropertyGradientTable();
                        newGradientTableProperty.Name = property.Name;
                        newGradientTableProperty.Value = property.DefaultValue;
                        // OtherValue equals Value, as InitOtherValues would set it.
                        newGradientTableProperty.OtherValue = newGradientTableProperty.Value;
                        gradientTablePropertyIndex = oldGradientTableProperties.Length - 1;
                        oldGradientTableProperties[gradientTablePropertyIndex] = newGradientTableProperty;

                        this.GradientTables = oldGradientTableProperties;
                    }

                    // Read again through the property because GradientTables may have just been
                    // replaced.
                    SavedPropertyGradientTable gradientTable = this.GradientTableProperties[gradientTablePropertyIndex];

                    value = gradientTable.TableIndex;
                    if (value == -1) {
                        value = gradientValueTableManager.ReserveIndex(gradientTable);
                        gradientTable.SetTableIndex(value);
                    }
                    gradientValueTableManager.OnTableModified();
                    materialProperties.SetShort(property.Index, property.HighBits, (uint)value);
                }
            }
        }

        /// <summary>
        /// Clears the cached parameter and every table slot index, skipping null arrays, so the
        /// next registration and fill reserve fresh slots.
        /// </summary>
        public void ForgetFxEvolverMaterialParameter() {
            hxFxEvolverMaterialParameter = null;
            if (FloatTableProperties != null) {
                for (int i = 0; i < FloatTableProperties.Length; i++) {
                    FloatTableProperties[i].ForgetTableIndex();
                }
            }

            if (GradientTableProperties != null) {
                for (int i = 0; i < GradientTableProperties.Length; i++) {
                    GradientTableProperties[i].ForgetTableIndex();
                }
            }
        }
    }
}
