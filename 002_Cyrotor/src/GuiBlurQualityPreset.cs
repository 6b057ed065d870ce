/*
 * Stores a blur quality preset as a Unity asset: whether to downscale, the downscale factor (0.5
 * unless changed), and the ordered blur passes, each pairing a technique with a kernel size. Each
 * property setter stores the value and then invokes OnPresetChanged with the preset; writes that
 * go straight to the serialized fields raise nothing.
 */
using Cyrotor.Unity.Gui;
using System;
using UnityEngine;

public class GuiBlurQualityPreset : ScriptableObject
{
    public enum BlurTechnique
    {
        Gaussian9,
        Gaussian15,
        Kawase,
        Box,
        VerticalKawase,
        VerticalGaussian9,
        VerticalGaussian15
    }

    [Serializable]
    public struct BlurPassInfo
    {
        public BlurTechnique Technique;

        public uint KernelSize;

        /// <summary>
        /// True only for Box, Gaussian9 and Gaussian15; Kawase and every Vertical technique report
        /// false.
        /// </summary>
        public bool HasSeperatedKernel
        {
            get
            {
                return Technique == BlurTechnique.Box || Technique == BlurTechnique.Gaussian9 || Technique == BlurTechnique.Gaussian15;
            }
        }
    }

    public delegate void PresetCallback(GuiBlurQualityPreset preset);

    public PresetCallback OnPresetChanged;

    [SerializeField]
    private bool useDownscale;

    [SerializeField]
    private BlurPassInfo[] blurPasses;

    [SerializeField]
    private float downscaleCoef = 0.5f;

    public bool UseDownscale
    {
        get
        {
            return useDownscale;
        }

        set
        {
            useDownscale = value;
            if (OnPresetChanged != null)
            {
                OnPresetChanged(this);
            }
        }
    }

    public float DownscaleCoef
    {
        get
        {
            return downscaleCoef;
        }

        set
        {
            downscaleCoef = value;
            if (OnPresetChanged != null)
            {
                OnPresetChanged(this);
            }
        }
    }

    public BlurPassInfo[] BlurPasses
    {
        get
        {
            return blurPasses;
        }

        set
        {
            // Replacing the array raises the callback, but editing an element of the returned
            // array in place does not.
            blurPasses = value;
            if (OnPresetChanged != null)
            {
                OnPresetChanged(this);
            }
        }
    }
}
