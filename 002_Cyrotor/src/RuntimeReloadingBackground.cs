/*
 * Draws a full-screen background texture with a horizontal progress gauge over it through
 * immediate-mode GUI, reading the fill from Progress.Current on every OnGUI call.
 */
using System;

using static Cyrotor.Diagnostics;

using UnityEngine;

public class RuntimeReloadingBackground : MonoBehaviour
{
    // Elements for new background
    [SerializeField]
    private GUISkin currentSkin;
    [SerializeField]
    private Texture2D backgroundTexture;
    [SerializeField]
    private Material backgroundMaterial;

    // Progress variables
    private float currentProgress;
    [SerializeField]
    private int progressGaugeWidth = 400;
    [SerializeField]
    private int progressGaugeHeight = 3;
    [SerializeField]
    private float progressGaugeXOffsetRatio = 0.5f;
    [SerializeField]
    private float progressGaugeYOffsetRatio = 0.95f;

    private void Awake()
    {
        // Starts disabled, so OnGUI draws nothing until other code enables the component.
        this.enabled = false;
    }

    private void OnGUI()
    {
        // Without a skin or texture, nothing is drawn, not even the gauge.
        if ((currentSkin == null)
         || (backgroundTexture == null))
        {
            return;
        }

        // Background texture drawing
        float xPos = 0;
        float yPos = 0;
        float width = Screen.width;
        float height = Screen.height;

        var texturePos = new Rect(xPos, yPos, width, height);
        if (backgroundMaterial != null)
        {
            Graphics.DrawTexture(texturePos, backgroundTexture, backgroundMaterial);
        }
        else
        {
            GUI.DrawTexture(texturePos, backgroundTexture);
        }

        // Scale down progress to fit on progressGauge.
        this.currentProgress = Progress.Current * 0.95f;

        GUISkin guiSkinUsed = GUI.skin;
        GUI.skin = this.currentSkin;

        // The ratios place the gauge within the free screen space; on 1920x1080, x = 0.5 × 1520 =
        // 760 and y = 0.95 × 1077 ≈ 1023.
        xPos = this.progressGaugeXOffsetRatio * (Screen.width - this.progressGaugeWidth);
        yPos = this.progressGaugeYOffsetRatio * (Screen.height - this.progressGaugeHeight);

        var backgroundProgressPos = new Rect(xPos, yPos, this.progressGaugeWidth, this.progressGaugeHeight);
        GUI.Label(backgroundProgressPos, string.Empty, GUI.skin.customStyles[10]);

        var currentProgressPos = new Rect(xPos, yPos, this.progressGaugeWidth * currentProgress, this.progressGaugeHeight);
        GUI.Label(currentProgressPos, string.Empty, GUI.skin.customStyles[11]);

        // Restores the previous skin so later GUI code keeps its own styles.
        GUI.skin = guiSkinUsed;
    }
}
