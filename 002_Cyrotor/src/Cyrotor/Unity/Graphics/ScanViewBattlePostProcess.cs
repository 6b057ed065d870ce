/*
 * Post-process pass that builds a 256x2 color correction ramp from two sets of per-channel curves,
 * binds it to the material and blits each rendered image through that material. Row 0 holds the
 * default correction and row 1 the scan view correction.
 */
namespace Cyrotor.Unity.Graphics
{
    using System;
    using UnityEngine;
    using Graphics = UnityEngine.Graphics;


    public class ScanViewBattlePostProcess : MonoBehaviour
    {
        #region Serialized Fields

        public Material Material;

        public ColorCorrectionSettings DefaultColorCorrection;

        public ColorCorrectionSettings ScanViewColorCorrection;

        #endregion

        #region Members Fields

        private static readonly string ColorCorrectionRampTextureShaderProperty = "_ColorCorrectionRamp";

        /// <summary>
        /// Shader property id for the ramp, shared by all instances; -1 means it has not been
        /// looked up yet.
        /// </summary>
        private static int colorCorrectionRampTextureShaderPropertyHash = -1;

        private Texture2D colorCorrectionRamp;

        #endregion

        #region Properties
        public bool IsUsed
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region Serialization structure

        [Serializable]
        public struct ColorCorrectionSettings
        {
            public AnimationCurve Red;

            public AnimationCurve Green;

            public AnimationCurve Blue;

            /// <summary>
            /// Writes one ramp row: pixel i holds each curve evaluated at i/256, so inputs run from
            /// 0 to 255/256 and pixel 128 samples 0.5. Other widths get an error logged and the row
            /// is still written for x from 0 to 255.
            /// </summary>
            public void FillRampTexture(Texture2D tex, int rowIndex)
            {
                if (tex.width != 256)
                {
                    Age.LogError("Invalid texture size");
                }

                float r = 1.0f / 256.0f;
                for (int i = 0; i < 256; ++i)
                {
                    float vr = i * r;
                    Color color = new Color(this.Red.Evaluate(vr),
                                       this.Green.Evaluate(vr),
                                       this.Blue.Evaluate(vr));
                    tex.SetPixel(i, rowIndex, color);
                }
            }
        }
        #endregion

        #region Public Methods
        [ContextMenu("Apply Changes")]
        public void Apply()
        {
            // The id must be resolved before SetTexture, since it starts at -1.
            CheckShadersProperties();
            GenerateColorCorrectionRampTexture();

            this.Material.SetTexture(ScanViewBattlePostProcess.colorCorrectionRampTextureShaderPropertyHash, this.colorCorrectionRamp);
        }

        #endregion

        #region MonoBehaviour Methods

        /// <summary>
        /// Rebuilds the pixels on inspector changes; the same texture object is reused, so a
        /// material bound in Apply sees the new values.
        /// </summary>
        protected virtual void OnValidate()
        {
            GenerateColorCorrectionRampTexture();
        }

        protected virtual void Awake()
        {
            Apply();
        }


        protected virtual void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            if (!this.IsUsed)
            {
                Graphics.Blit(source, destination);
                return;
            }

            // Runs the rendered image through the material, which holds the ramp.
            Graphics.Blit(source, destination, this.Material);
        }

        #endregion

        #region Private Methods

        private void CheckShadersProperties()
        {
            if (ScanViewBattlePostProcess.colorCorrectionRampTextureShaderPropertyHash == -1)
            {
                ScanViewBattlePostProcess.colorCorrectionRampTextureShaderPropertyHash = Shader.PropertyToID(ScanViewBattlePostProcess.ColorCorrectionRampTextureShaderProperty);
            }
        }

        private void GenerateColorCorrectionRampTexture()
        {
            // Created once and reused; later calls only rewrite the pixels.
            if (this.colorCorrectionRamp == null)
            {
                this.colorCorrectionRamp = new Texture2D(256, 2);
                this.colorCorrectionRamp.filterMode = FilterMode.Bilinear;
                // Clamp stops samples near either end from wrapping to the opposite end of the
                // ramp.
                this.colorCorrectionRamp.wrapMode = TextureWrapMode.Clamp;
            }

            this.DefaultColorCorrection.FillRampTexture(this.colorCorrectionRamp, 0);
            this.ScanViewColorCorrection.FillRampTexture(this.colorCorrectionRamp, 1);
            // Uploads the SetPixel changes; without this the written pixels are not used for
            // rendering.
            this.colorCorrectionRamp.Apply();
        }

        #endregion
    }
}
