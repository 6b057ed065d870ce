/*
 * Draws a background texture across the whole screen from OnGUI. It uses an optional material or,
 * without one, a centre crop that keeps the texture's aspect ratio, with an optional vertical
 * flip. Subclasses override BackgroundTexture and BackgroundMaterial to supply movie frames and
 * set flip.
 */
using UnityEngine;

namespace Cyrotor.Unity.Framework
{
    using Graphics = UnityEngine.Graphics;
    public class BackgroundImageBootstrapper : Bootstrapper
    {
        [SerializeField]
        protected bool flip;

        [SerializeField]
        private Texture2D backgroundTexture;

        [SerializeField]
        private Material backgroundMaterial;

        protected virtual Material BackgroundMaterial
        {
            get { return this.backgroundMaterial; }
        }

        protected virtual Texture BackgroundTexture
        {
            get { return this.backgroundTexture; }
        }

        protected virtual void OnGUI()
        {
            // Nothing is drawn until a texture exists, for example before a movie starts.
            if (BackgroundTexture == null)
            {
                return;
            }

            var fullscreenRect = new Rect(0, 0, Screen.width, Screen.height);
            if (BackgroundMaterial != null)
            {
                // With a material, the texture is stretched over the full screen, and the crop and
                // flip below are skipped.
                UnityEngine.Graphics.DrawTexture(fullscreenRect, BackgroundTexture, BackgroundMaterial);
            }
            else
            {
                var backgroundAspectRatio = BackgroundTexture.width / (float) BackgroundTexture.height;
                var fullscreenAspectRatio = fullscreenRect.width / fullscreenRect.height;
                var widthRatio = 1.0f;
                var heightRatio = 1.0f;
                // Crops whichever dimension is relatively too long. For example, a 1920x1080
                // texture (1.78) on a 1280x1024 screen (1.25) gives widthRatio 0.70, so u runs
                // from 0.15 to 0.85: the sides are cut off while the height stays full.
                if (backgroundAspectRatio > fullscreenAspectRatio)
                {
                    widthRatio = fullscreenAspectRatio / backgroundAspectRatio;
                }
                else
                {
                    heightRatio = backgroundAspectRatio / fullscreenAspectRatio;
                }

                var flipFactor = flip ? -1 : 1;
                // When flip is set, the sign reverses the v range; for example, heightRatio 1
                // gives v running from 1 down to 0, so the image is drawn upside down.
                var textureCoordinates = Rect.MinMaxRect(0.5f - 0.5f * widthRatio, 0.5f - (flipFactor) * 0.5f * heightRatio, 0.5f + 0.5f * widthRatio, 0.5f + (flipFactor) * 0.5f * heightRatio);
                GUI.DrawTextureWithTexCoords(fullscreenRect, BackgroundTexture, textureCoordinates);
            }
        }
    }
}
