/*
 * Describes an anomaly asset: a source Material, an option mask, a strength parameter name and a
 * list of property mappings, each pairing a source property name with an output property name, a
 * value kind and an action. Load turns the strength name and every mapping's names into shader
 * property ids once, guarded by the loaded flag, and logs an error when Material is unset.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using System;
using UnityEngine;
using Diagnostics = Cyrotor.Diagnostics;

public class PlanetoidAnomaly : HxFxScriptableObject
{
    #region Nested Structure
    [Serializable]
    public struct PropertyConfiguration
    {
        public PropertyConfiguration(string materialPropertyName, string outputMaterialPropertyName, PropertyType propertyType, ActionType actionType)
        {
            this.MaterialPropertyName = materialPropertyName;
            this.OutputMaterialPropertyName = outputMaterialPropertyName;
            this.PropertyType = propertyType;
            this.ActionType = actionType;

            // Both ids are set to -1 first so every field of the struct is assigned before the
            // instance method UpdateMaterialId is called.
            this.MaterialPropertyId = -1;
            this.OutputMaterialPropertyId = -1;

            this.UpdateMaterialId();
        }

        public string MaterialPropertyName;
        public string OutputMaterialPropertyName;
        public PropertyType PropertyType;
        public ActionType ActionType;

        /// <summary>
        /// Not serialized, so these ids are lost on deserialization and must be rebuilt by
        /// UpdateMaterialId, which Load does for every entry.
        /// </summary>
        [NonSerialized]
        public int MaterialPropertyId;
        [NonSerialized]
        public int OutputMaterialPropertyId;

        public void UpdateMaterialId()
        {
            this.MaterialPropertyId = Shader.PropertyToID(MaterialPropertyName);
            this.OutputMaterialPropertyId = Shader.PropertyToID(OutputMaterialPropertyName);
        }
    }

    public enum PropertyType
    {
        Undefined,
        PropertyFloat,
        PropertyVector,
        PropertyColor,
        PropertyTexture,
    }

    public enum ActionType
    {
        Interpolate,
        Copy,
        Replicate,
    }
    #endregion

    [HideInInspector]
    public PropertyConfiguration[] Properties;
    public int OptionMask;
    public Material Material;
    public Shader OutputShader;

    public string StrengthParameterName;

    [NonSerialized]
    public int StrengthParameterId = -1;

    public void Load()
    {
        if (loaded == false)
        {
            this.StrengthParameterId = Shader.PropertyToID(this.StrengthParameterName);

            for (int i = this.Properties != null ? this.Properties.Length : 0, c = 0; c < i; c++)
            {
                this.Properties[c].UpdateMaterialId();
            }

            // A missing Material is only logged and loaded is still set, so the error appears once
            // per asset.
            if (this.Material == null)
            {
                Diagnostics.LogError("In {0} object [{1}] property Material is not defined.", new object[] { this.GetType(), this.name });
            }
            loaded = true;
        }
    }
}
