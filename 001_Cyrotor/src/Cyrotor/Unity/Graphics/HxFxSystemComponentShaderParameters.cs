/*
 * Holds shader values set in the inspector (vectors, floats, colors and textures) for an effect
 * system component, and routes each value to the stages that use it. Load resolves each
 * parameter's ids and sorts it into arrays for pre-evolve, evolve, render and sort, based on its
 * flags. The stage callbacks then only walk those arrays. PreEvolve can refresh values from global
 * shader state before they are pushed to the evolve part or to a MaterialPropertyBlock. Load must
 * run before the stage callbacks, because the arrays stay null until then; Unload clears the
 * evolve, render and sort arrays.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Cyrotor.Unity.Graphics
{
    public class HxFxSystemComponentShaderParameters : HxFxSystemComponent
    {
        /// <summary>
        /// Serialized per-type parameter lists edited in the inspector. Load and Unload walk all
        /// four lists in this order (vector, float, color, texture), so this order is also the
        /// order inside every per-stage array.
        /// </summary>
        [UnityEngine.SerializeField]
        private ShaderParameterFloat4[] shaderParameterFloat4;

        [UnityEngine.SerializeField]
        private ShaderParameterFloat[] shaderParameterFloat;

        [UnityEngine.SerializeField]
        private ShaderParameterColor[] shaderParameterColor;

        [UnityEngine.SerializeField]
        private ShaderParameterTexture[] shaderParameterTexture;

        /// <summary>
        /// Per-stage subsets built by Load from the four serialized lists. One parameter can appear
        /// in several of them. Each array is null rather than empty when no parameter qualifies,
        /// which is why every loop below checks for null before reading Length.
        /// </summary>
        private ShaderParameter[] shaderParametersForPreEvolve;
        private ShaderParameter[] shaderParametersForEvolve;
        private ShaderParameter[] shaderParametersForRender;
        private ShaderParameter[] shaderParametersForSort;

        /// <summary>
        /// Sums one value per non-empty stage array: evolve adds 8, render adds 2 and sort adds 1.
        /// For example, parameters exported to evolve and sort but not render give 8 + 0 + 1 = 9.
        /// The pre-evolve array does not contribute.
        /// </summary>
        public override int ComputeNeededFlags()
        {
            int Result = (this.shaderParametersForEvolve != null && this.shaderParametersForEvolve.Length > 0 ? 8 : 0) +
                        (this.shaderParametersForRender != null && this.shaderParametersForRender.Length > 0  ? 2 : 0) +
                        (this.shaderParametersForSort != null && this.shaderParametersForSort.Length > 0     ? 1 : 0);

            return Result;
        }

        /// <summary>
        /// The base pre-evolve runs first. Then only parameters whose NeededForPreEvolve was true
        /// at Load time get to pull fresh values, so later AddEvolveParameters and
        /// AddRenderParameters calls in the same frame see the updated values.
        /// </summary>
        public override void PreEvolve(IHxFxSystem hxFxSystemManager, int[] globalIndexBuffer, float[] globalFloatBuffer)
        {
            base.PreEvolve(hxFxSystemManager, globalIndexBuffer, globalFloatBuffer);

            int LoopCount = (this.shaderParametersForPreEvolve != null) ? this.shaderParametersForPreEvolve.Length : 0;
            for(int ForIndex = 0; ForIndex < LoopCount; ++ForIndex)
            {
                this.shaderParametersForPreEvolve[ForIndex].PreEvolve(hxFxSystemManager, globalIndexBuffer, globalFloatBuffer);
            }
        }

        /// <summary>
        /// Pushes only the render-exported parameters into the property block. The material
        /// argument is passed through but the shown overrides write only to materialPropertyBlock.
        /// </summary>
        public override void AddRenderParameters(IHxFxSystem hxFxSystemManager, int rendererContextIndex, Material renderMaterial, MaterialPropertyBlock materialPropertyBlock)
        {
            int LoopCount = (this.shaderParametersForRender != null) ? this.shaderParametersForRender.Length : 0;
            for(int ForIndex = 0; ForIndex < LoopCount; ++ForIndex)
            {
                this.shaderParametersForRender[ForIndex].AddRenderParameters(renderMaterial, materialPropertyBlock);
            }
        }

        /// <summary>
        /// Pushes only the evolve-exported parameters into the evolve part, in the order Load
        /// collected them.
        /// </summary>
        public override void AddEvolveParameters(IHxFxSystem hxFxSystemManager, HxFxSystemManager.EvolvePart evolvePart)
        {
            int LoopCount = (this.shaderParametersForEvolve != null) ? this.shaderParametersForEvolve.Length : 0;
            for(int ForIndex = 0; ForIndex < LoopCount; ++ForIndex)
            {
                this.shaderParametersForEvolve[ForIndex].AddEvolveParameters(evolvePart);
            }
        }

        /// <summary>
        /// Sort parameters use the same AddEvolveParameters call as evolve ones, so a sort part
        /// receives exactly what an evolve part would for that parameter.
        /// </summary>
        public override void AddSortParameters(IHxFxSystem hxFxSystemManager, HxFxSystemManager.EvolvePart evolvePart)
        {
            int LoopCount = (this.shaderParametersForSort != null) ? this.shaderParametersForSort.Length : 0;
            for(int ForIndex = 0; ForIndex < LoopCount; ++ForIndex)
            {
                this.shaderParametersForSort[ForIndex].AddEvolveParameters(evolvePart);
            }
        }

        /// <summary>
        /// The base load runs first. Then each parameter resolves its ids before it is classified,
        /// because AddToNeededListIFN reads NeededForPreEvolve, which the texture type derives from
        /// its own fields.
        /// </summary>
        public override void Load(IHxFxSystem hxFxSystemManager)
        {
            base.Load(hxFxSystemManager);

            List<ShaderParameter> neededParameterForEvolve   = new List<ShaderParameter>();
            List<ShaderParameter> neededParameterForRender   = new List<ShaderParameter>();
            List<ShaderParameter> neededParameterForSort     = new List<ShaderParameter>();
            List<ShaderParameter> neededParameterForPreEvolve = new List<ShaderParameter>();

            // A null serialized list is skipped, so a component with no vectors still loads the
            // other types.
            if(this.shaderParameterFloat4 != null)
            {
                for(int IndexParameter = 0; IndexParameter < this.shaderParameterFloat4.Length; ++IndexParameter)
                {
                    this.shaderParameterFloat4[IndexParameter].Load();
                    HxFxSystemComponentShaderParameters.AddToNeededListIFN(this.shaderParameterFloat4[IndexParameter], neededParameterForEvolve, neededParameterForRender, neededParameterForSort, neededParameterForPreEvolve);
                }
            }

            if(this.shaderParameterFloat != null)
            {
                for(int IndexParameter = 0; IndexParameter < this.shaderParameterFloat.Length; ++IndexParameter)
                {
                    this.shaderParameterFloat[IndexParameter].Load();
                    HxFxSystemComponentShaderParameters.AddToNeededListIFN(this.shaderParameterFloat[IndexParameter], neededParameterForEvolve, neededParameterForRender, neededParameterForSort, neededParameterForPreEvolve);
                }
            }

            if(this.shaderParameterColor != null)
            {
                for(int IndexParameter = 0; IndexParameter < this.shaderParameterColor.Length; ++IndexParameter)
                {
                    this.shaderParameterColor[IndexParameter].Load();
                    HxFxSystemComponentShaderParameters.AddToNeededListIFN(this.shaderParameterColor[IndexParameter], neededParameterForEvolve, neededParameterForRender, neededParameterForSort, neededParameterForPreEvolve);
                }
            }

            if(this.shaderParameterTexture != null)
            {
                for(int IndexParameter = 0; IndexParameter < this.shaderParameterTexture.Length; ++IndexParameter)
                {
                    this.shaderParameterTexture[IndexParameter].Load();
                    HxFxSystemComponentShaderParameters.AddToNeededListIFN(this.shaderParameterTexture[IndexParameter], neededParameterForEvolve, neededParameterForRender, neededParameterForSort, neededParameterForPreEvolve);
                }
            }

            // Empty lists become null instead of zero-length arrays. ComputeNeededFlags and the
            // stage loops treat both the same way.
            this.shaderParametersForEvolve   = (neededParameterForEvolve.Count > 0) ? neededParameterForEvolve.ToArray() : null;
            this.shaderParametersForRender   = (neededParameterForRender.Count > 0) ? neededParameterForRender.ToArray() : null;
            this.shaderParametersForSort     = (neededParameterForSort.Count > 0) ? neededParameterForSort.ToArray() : null;
            this.shaderParametersForPreEvolve = (neededParameterForPreEvolve.Count > 0) ? neededParameterForPreEvolve.ToArray() : null;

            // Called last, once every per-stage array matches the loaded parameters.
            this.ResetNeededFlags();
        }

        /// <summary>
        /// Calls the base first, then lets each parameter free what it created at Load or PreEvolve
        /// time. For textures, that is the wrapping buffer and the fallback texture.
        /// </summary>
        public override void Unload()
        {
            base.Unload();

            if(this.shaderParameterFloat4 != null)
            {
                for(int IndexParameter = 0; IndexParameter < this.shaderParameterFloat4.Length; ++IndexParameter)
                {
                    this.shaderParameterFloat4[IndexParameter].Unload();
                }
            }

            if(this.shaderParameterFloat != null)
            {
                for(int IndexParameter = 0; IndexParameter < this.shaderParameterFloat.Length; ++IndexParameter)
                {
                    this.shaderParameterFloat[IndexParameter].Unload();
                }
            }

            if(this.shaderParameterColor != null)
            {
                for(int IndexParameter = 0; IndexParameter < this.shaderParameterColor.Length; ++IndexParameter)
                {
                    this.shaderParameterColor[IndexParameter].Unload();
                }
            }

            if(this.shaderParameterTexture != null)
            {
                for(int IndexParameter = 0; IndexParameter < this.shaderParameterTexture.Length; ++IndexParameter)
                {
                    this.shaderParameterTexture[IndexParameter].Unload();
                }
            }

            // After this, the evolve, render and sort loops do nothing and ComputeNeededFlags
            // returns 0 until Load runs again.
            this.shaderParametersForEvolve   = null;
            this.shaderParametersForRender   = null;
            this.shaderParametersForSort     = null;
        }

        /// <summary>
        /// Adds the parameter to every list whose flag is set, independently. With the default
        /// flags (evolver and renderer true, sorter false) and no global name, a parameter lands in
        /// the evolve and render lists only.
        /// </summary>
        static void AddToNeededListIFN(ShaderParameter shaderParameter, List<ShaderParameter> neededParameterForEvolve, List<ShaderParameter> neededParameterForRender, List<ShaderParameter> neededParameterForSort, List<ShaderParameter> neededParameterForPreEvolve)
        {
            if(shaderParameter.ExportToEvolver)
            {
                neededParameterForEvolve.Add(shaderParameter);
            }

            if(shaderParameter.ExportToRenderer)
            {
                neededParameterForRender.Add(shaderParameter);
            }

            if(shaderParameter.ExportToSorter)
            {
                neededParameterForSort.Add(shaderParameter);
            }

            if(shaderParameter.NeededForPreEvolve)
            {
                neededParameterForPreEvolve.Add(shaderParameter);
            }
        }

        /// <summary>
        /// Base for one named shader value. It stores the name, the optional global property to
        /// copy from, the stage export flags and the ids resolved at Load. The stage methods here
        /// do nothing, so a plain ShaderParameter is classified but pushes nothing.
        /// </summary>
        [System.Serializable]
        public class ShaderParameter
        {
            #region Public properties

            public string ParameterName
            {
                get
                {
                    return this.parameterName;
                }
            }

            public string ExtractFromGlobalShaderName
            {
                get
                {
                    return this.extractFromGlobalShaderName;
                }
            }

            /// <summary>
            /// The id resolved through HxGlobalShaderState for renderer-side property blocks. It is
            /// -1 before Load.
            /// </summary>
            public int ParameterId
            {
                get
                {
                    return this.renderShaderParameterId;
                }
            }

            /// <summary>
            /// The id resolved through EvolvePart.GetStringId for the evolve and sort parts. It
            /// stays separate from ParameterId because the two come from different lookups.
            /// </summary>
            public int ComputeShaderParameterId
            {
                get
                {
                    return this.computeShaderParameterId;
                }
            }

            /// <summary>
            /// Stays -1 when no global name is configured, because Load only resolves it for a
            /// non-empty name.
            /// </summary>
            public int ExtractFromGlobalShaderParameterId
            {
                get
                {
                    return this.extractFromGlobalShaderParameterId;
                }
            }

            /// <summary>
            /// True only when a global source name is set, which is what puts the parameter in the
            /// pre-evolve list so its value can be refreshed from global state.
            /// </summary>
            public virtual bool NeededForPreEvolve
            {
                get
                {
                    return this.ExtractFromGlobalShaderName != string.Empty;
                }
            }
            #endregion
        
            #region Serialized datafields

            /// <summary>
            /// Stage export flags read by AddToNeededListIFN. Only evolver and renderer default to
            /// true, so sorting must be enabled explicitly.
            /// </summary>
            [FormerlySerializedAs("exportToEvolver")]
            public bool ExportToSorter;

            [FormerlySerializedAs("exportToEvolver")]
            public bool ExportToEvolver = true;

            [FormerlySerializedAs("exportToEvolver")]
            public bool ExportToRenderer = true;

            [UnityEngine.SerializeField]
            private string parameterName = string.Empty;

            /// <summary>
            /// Name of a global shader property to copy the value from each pre-evolve. Empty means
            /// the inspector value is used as is.
            /// </summary>
            [UnityEngine.SerializeField]
            private string extractFromGlobalShaderName = string.Empty;
            #endregion            

            /// <summary>
            /// The three ids start at -1 and are filled by Load, so reading them earlier gives -1.
            /// </summary>
            private int renderShaderParameterId         = -1;
            private int computeShaderParameterId        = -1;
            private int extractFromGlobalShaderParameterId            = -1;

            #region Public functions

            /// <summary>
            /// Resolves the name twice, once for the renderer and once for the evolve part. The
            /// global id is only looked up when a global name is given.
            /// </summary>
            public virtual void Load()
            {
                this.renderShaderParameterId = HxGlobalShaderState.PropertyToId(this.parameterName);
                this.computeShaderParameterId = HxFxSystemManager.EvolvePart.GetStringId(this.parameterName);

                if(extractFromGlobalShaderName != string.Empty)
                {
                    this.extractFromGlobalShaderParameterId = HxGlobalShaderState.PropertyToId(this.extractFromGlobalShaderName);
                }
            }

            public virtual void Unload()
            {
            }

            /// <summary>
            /// Default no-op stage hooks. A subclass overrides only the stages it supports.
            /// </summary>
            public virtual void PreEvolve(IHxFxSystem hxFxSystemManager, int[] globalIndexBuffer, float[] globalFloatBuffer)
            {
            }
            public virtual void AddRenderParameters(Material renderMaterial, MaterialPropertyBlock materialPropertyBlock)
            {
            }

            public virtual void AddEvolveParameters(HxFxSystemManager.EvolvePart evolvePart)
            {
            }

            #endregion

        }

        /// <summary>
        /// A four-component vector parameter, sent unchanged to both the property block and the
        /// evolve part.
        /// </summary>
        [System.Serializable]
        public class ShaderParameterFloat4 : ShaderParameter
        {
            #region DataFields

            public Vector4 Value;
            #endregion
            #region Override methods

            /// <summary>
            /// Overwrites the inspector value with the current global vector. This runs only for
            /// parameters in the pre-evolve list, that is, those with a global name.
            /// </summary>
            public override void PreEvolve(IHxFxSystem hxFxSystemManager, int[] globalIndexBuffer, float[] globalFloatBuffer)
            {
                this.Value = HxGlobalShaderState.GetGlobalVector(this.ExtractFromGlobalShaderParameterId, true);
            }

            public override void AddRenderParameters(Material renderMaterial, MaterialPropertyBlock materialPropertyBlock)
            {
                materialPropertyBlock.SetVector(this.ParameterId, this.Value);
            }

            /// <summary>
            /// The evolve part receives both the id and the name, with no special uniform options.
            /// </summary>
            public override void AddEvolveParameters(HxFxSystemManager.EvolvePart evolvePart)
            {
                evolvePart.SetVector(this.ComputeShaderParameterId, this.ParameterName, this.Value, HxFxSystemManager.EvolvePart.SetUniformOptions.noOption);
            }
            #endregion
        }


        /// <summary>
        /// A single float parameter. It follows the same flow as the vector type but uses the float
        /// setters.
        /// </summary>
        [System.Serializable]
        public class ShaderParameterFloat : ShaderParameter
        {
            #region DataFields

            public float Value;
            #endregion
            #region Override methods

            /// <summary>
            /// Replaces Value with the global float identified at Load. Parameters without a global
            /// name never reach this through the component.
            /// </summary>
            public override void PreEvolve(IHxFxSystem hxFxSystemManager, int[] globalIndexBuffer, float[] globalFloatBuffer)
            {
                this.Value = HxGlobalShaderState.GetGlobalFloat(this.ExtractFromGlobalShaderParameterId, true);
            }

            public override void AddRenderParameters(Material renderMaterial, MaterialPropertyBlock materialPropertyBlock)
            {
                materialPropertyBlock.SetFloat(this.ParameterId, this.Value);
            }

            public override void AddEvolveParameters(HxFxSystemManager.EvolvePart evolvePart)
            {
                evolvePart.SetFloat(this.ComputeShaderParameterId, this.ParameterName, this.Value, HxFxSystemManager.EvolvePart.SetUniformOptions.noOption);
            }
            #endregion
        }


        /// <summary>
        /// A color parameter. The renderer receives a Color, while the evolve part receives the
        /// same four channels as a vector.
        /// </summary>
        [System.Serializable]
        public class ShaderParameterColor : ShaderParameter
        {
            #region DataFields

            public Color Value;
            #endregion
            #region Override methods

            /// <summary>
            /// Replaces Value with the current global color, so the inspector color is used only
            /// until the first pre-evolve.
            /// </summary>
            public override void PreEvolve(IHxFxSystem hxFxSystemManager, int[] globalIndexBuffer, float[] globalFloatBuffer)
            {
                this.Value = HxGlobalShaderState.GetGlobalColor(this.ExtractFromGlobalShaderParameterId, true);
            }

            public override void AddRenderParameters(Material renderMaterial, MaterialPropertyBlock materialPropertyBlock)
            {
                materialPropertyBlock.SetColor(this.ParameterId, this.Value);
            }

            /// <summary>
            /// Copies the channels in r, g, b, a order into x, y, z, w. For example, color (1, 0.5,
            /// 0, 1) becomes vector (1, 0.5, 0, 1).
            /// </summary>
            public override void AddEvolveParameters(HxFxSystemManager.EvolvePart evolvePart)
            {
                Vector4 Value4 = new Vector4(this.Value.r, this.Value.g, this.Value.b, this.Value.a);

                evolvePart.SetVector(this.ComputeShaderParameterId, this.ParameterName, Value4, HxFxSystemManager.EvolvePart.SetUniformOptions.noOption);
            }
            #endregion
        }

        /// <summary>
        /// A 2D texture parameter. Besides the texture itself, it publishes texel size and texel
        /// info values and wraps the texture in an HxFxRWBuffer2D, which is how the evolve part
        /// receives it.
        /// </summary>
        [System.Serializable]
        public class ShaderParameterTexture : ShaderParameter
        {
            #region Public properties

            /// <summary>
            /// Dynamic-change textures also join the pre-evolve list even without a global source,
            /// so PreEvolve can rewrap a Value that changed at runtime.
            /// </summary>
            public override bool NeededForPreEvolve
            {
                get
                {
                    return this.supportDynamicChange || this.ExtractFromGlobalShaderName != string.Empty;
                }
            }
            #endregion
            #region DataFields

            public Texture2D Value;
            #endregion
            #region Override methods

            /// <summary>
            /// Picks the texture to use and keeps the wrapping buffer pointing at it. The buffer is
            /// created on first need and later only has its content swapped when the front texture
            /// differs by reference.
            /// </summary>
            public override void PreEvolve(IHxFxSystem hxFxSystemManager, int[] globalIndexBuffer, float[] globalFloatBuffer)
            {
                if(this.ExtractFromGlobalShaderName != string.Empty)
                {
                    this.Value = HxGlobalShaderState.GetGlobalTexture(this.ExtractFromGlobalShaderParameterId, true) as Texture2D;
                }

                // A null Value, or one that is Texture2D.blackTexture, is replaced by the
                // component's own fallback texture.
                Texture2D TextureToUse = (this.Value != null && this.Value != Texture2D.blackTexture) ? this.Value : GetTextureInCaseValueNull();

                if(this.rwBufferEncapsulatingTexture == null)
                {
                    this.rwBufferEncapsulatingTexture = new HxFxRWBuffer2D<Color32>(this.ParameterName, TextureToUse, HxFxRwBuffer2DOption.MaterialParameters | HxFxRwBuffer2DOption.ExternalContent);
                }
                else if(this.rwBufferEncapsulatingTexture.FrontTexture != TextureToUse)
                {
                    this.rwBufferEncapsulatingTexture.ChangeExternalContent(TextureToUse);
                }
            }

            /// <summary>
            /// Always sets a texture and texel size, using the fallback if Value is null. Texel
            /// info is written only once a wrapping buffer exists.
            /// </summary>
            public override void AddRenderParameters(Material renderMaterial, MaterialPropertyBlock materialPropertyBlock)
            {
                Texture2D TextureToUse = (this.Value != null) ? this.Value : GetTextureInCaseValueNull();
                // Packs (1/width, 1/height, width, height). For a 256x128 texture this gives
                // (0.00390625, 0.0078125, 256, 128).
                Vector4   TexelSize    = new Vector4(1.0f / TextureToUse.width, 1.0f / TextureToUse.height, TextureToUse.width, TextureToUse.height);

                materialPropertyBlock.SetTexture(this.ParameterId, TextureToUse);
                materialPropertyBlock.SetVector(this.texelSizeParameterId, TexelSize);

                if(this.rwBufferEncapsulatingTexture != null)
                {
                    materialPropertyBlock.SetVector(this.texelInfoParameterId, this.rwBufferEncapsulatingTexture.TexelInfo);
                }
            }

            /// <summary>
            /// Without a wrapping buffer nothing is sent, so the evolve part sees this texture only
            /// after Load or PreEvolve has created one. TextureToUse is computed here but not
            /// passed on.
            /// </summary>
            public override void AddEvolveParameters(HxFxSystemManager.EvolvePart evolvePart)
            {
                Texture2D TextureToUse = (this.Value != null) ? this.Value : GetTextureInCaseValueNull();

                if(this.rwBufferEncapsulatingTexture != null)
                {
                    // The buffer is bound read-only for the GPU, and its texel info is sent under
                    // the derived "_TexelInfo" name.
                    evolvePart.SetFrontTexture(this.ComputeShaderParameterId, this.ParameterName, this.rwBufferEncapsulatingTexture, HxFxSystemManager.EvolvePart.SetUniformOptions.gpuReadonly);
                    evolvePart.SetVector(this.computeShaderTexelInfoParameterId, this.texelInfoParameterName, this.rwBufferEncapsulatingTexture.TexelInfo, HxFxSystemManager.EvolvePart.SetUniformOptions.noOption);
                }
            }

            /// <summary>
            /// Derives the companion property names from the parameter name, for example "_Noise"
            /// gives "_Noise_TexelSize" and "_Noise_TexelInfo", and resolves their ids for both the
            /// renderer and the evolve part.
            /// </summary>
            public override void Load()
            {
                base.Load();

                this.texelSizeParameterName = this.ParameterName + "_TexelSize";
                this.texelSizeParameterId = HxGlobalShaderState.PropertyToId(this.texelSizeParameterName);

                this.texelInfoParameterName = this.ParameterName + "_TexelInfo";
                this.texelInfoParameterId = HxGlobalShaderState.PropertyToId(this.texelInfoParameterName);
                this.computeShaderTexelInfoParameterId = HxFxSystemManager.EvolvePart.GetStringId(this.texelInfoParameterName);

                // Wraps the texture up front only for a fixed texture with no global source.
                // Global or missing textures are wrapped later by PreEvolve, if the parameter is
                // in the pre-evolve list.
                if(this.ExtractFromGlobalShaderName == string.Empty && this.Value != null)
                {
                    this.rwBufferEncapsulatingTexture = new HxFxRWBuffer2D<Color32>(this.ParameterName, this.Value, HxFxRwBuffer2DOption.MaterialParameters | HxFxRwBuffer2DOption.ExternalContent);
                }
            }

            /// <summary>
            /// Releases the wrapping buffer and destroys the fallback texture. Both are recreated
            /// on demand the next time PreEvolve or GetTextureInCaseValueNull runs.
            /// </summary>
            public override void Unload()
            {
                if(this.rwBufferEncapsulatingTexture != null)
                {
                    this.rwBufferEncapsulatingTexture.Release();
                }

                if(this.valueTextureInCaseValueNull != null)
                {
                    GameObject.DestroyImmediate(this.valueTextureInCaseValueNull);
                    this.valueTextureInCaseValueNull = null;
                }

                this.rwBufferEncapsulatingTexture = null;
            }
            #endregion

            /// <summary>
            /// Lazily creates one fallback texture per parameter and reuses it until Unload
            /// destroys it.
            /// </summary>
            private Texture2D GetTextureInCaseValueNull()
            {
                if(this.valueTextureInCaseValueNull == null)
                {
                    // 32x32 ARGB32 with no mip chain. The last argument selects a linear color
                    // space for the texture data.
                    this.valueTextureInCaseValueNull = new Texture2D(32, 32, TextureFormat.ARGB32, false, true);
                    this.valueTextureInCaseValueNull.name = "ShaderParameterTexture.valueTextureInCaseValueNull";

                    // Write black into.
                    Color32[] AllBlack = this.valueTextureInCaseValueNull.GetPixels32();
                    int AllBlackLenght = AllBlack.Length;
                    // All four channels are zero, so the fallback is transparent black rather than
                    // opaque black.
                    Color32 BlackColor = new Color32(0, 0, 0, 0);

                    for(int IndexColor = 0; IndexColor < AllBlackLenght; ++IndexColor)
                    {
                        AllBlack[IndexColor] = BlackColor;
                    }

                    // The pixels are set on the CPU side, then uploaded to the GPU with Apply.
                    this.valueTextureInCaseValueNull.SetPixels32(AllBlack);
                    this.valueTextureInCaseValueNull.Apply();
                }

                return this.valueTextureInCaseValueNull;
            }

            #region Attribute

            /// <summary>
            /// When set, this texture stays in the pre-evolve list even without a global name, so a
            /// runtime change to Value is picked up.
            /// </summary>
            [UnityEngine.SerializeField]
            private bool supportDynamicChange;

            /// <summary>
            /// The buffer that passes this texture to the evolve part, and the lazily made fallback
            /// texture. Both are owned here and freed in Unload.
            /// </summary>
            private HxFxRWBuffer2D<Color32> rwBufferEncapsulatingTexture;
            private Texture2D valueTextureInCaseValueNull;
            private string texelSizeParameterName = string.Empty;
            private string texelInfoParameterName = string.Empty;
            /// <summary>
            /// Ids start at -1 and are resolved in Load. texelInfoParameterId serves the renderer,
            /// and computeShaderTexelInfoParameterId serves the evolve part.
            /// </summary>
            private int texelSizeParameterId = -1;
            private int texelInfoParameterId = -1;
            private int computeShaderTexelInfoParameterId = -1;
            #endregion
        }
    }
}
