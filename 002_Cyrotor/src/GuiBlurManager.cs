/*
 * Builds one applied blur per serialized blur description and lets GUI zones share these blurs by
 * index. A zone registers with its blur, which keeps the union of all its zones, clipped to the
 * screen, as the blurred area, and writes each zone's texture coordinates back to it. Zones
 * request the blur when they draw. At the start of each render frame every blur's applied flag is
 * cleared, so a blur pass is added to the command buffer once per frame however many zones ask.
 * BindServices builds the blur array, so the index-based methods depend on it having run.
 */
using Cyrotor.Unity.Framework;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GuiBlurManager : Manager, IService
{
    public class AppliedGuiBlur : GuiBlur
    {
        /// <summary>
        /// Set by the first Apply in a frame and cleared by ResetApplied, so later requests in the
        /// same frame do nothing.
        /// </summary>
        private bool isApplied;

        /// <summary>
        /// Created on the first AddZone and null until then.
        /// </summary>
        private List<GuiBlurZoneRef> zones;

        public bool Enable { get; set; }

        public bool Applied
        {
            get
            {
                return isApplied;
            }
        }

        public string Name { get; set; }

        public AppliedGuiBlur(BlurData blurData)
            : base(blurData, null)
        {
            Enable = true;
            Name = blurData.Name;
        }

        public void AddZone(GuiBlurZoneRef blurZone)
        {
            if (zones == null)
            {
                zones = new List<GuiBlurZoneRef>();
            }

            zones.Add(blurZone);
            // Subscribing means a later change to this zone's rectangle recomputes the shared
            // area.
            blurZone.OnZoneChanged += OnZoneChanged;

            RefreshZone();
        }

        public void RemoveZone(GuiBlurZoneRef blurZone)
        {
            // Only a zone this blur actually holds is unsubscribed and causes a refresh; null or
            // unknown zones are ignored.
            if (zones != null && blurZone != null && zones.Remove(blurZone))
            {
                blurZone.OnZoneChanged -= OnZoneChanged;
                RefreshZone();
            }
        }

        public override void Apply(AgeCommandBuffer ageCommandBuffer, uint layerIndex = 1u)
        {
            if (Enable && !isApplied)
            {
                base.Apply(ageCommandBuffer, layerIndex);
                isApplied = true;
            }
        }

        public void ResetApplied()
        {
            isApplied = false;
        }

        private void RefreshZone()
        {
            // After the shared area is rebuilt, each zone gets new texture coordinates from the
            // base GetTextureCoordinates, which fires the zone's OnTextureCoordinatesChanged when
            // they differ.
            BlurZone = ComputeZone();
            for (int i = 0; i < zones.Count; i++)
            {
                zones[i].TextureCoordinates = GetTextureCoordinates(zones[i].Zone);
            }
        }

        private void OnZoneChanged(GuiBlurZoneRef blurZone)
        {
            RefreshZone();
        }

        private Rect ComputeZone()
        {
            // Starts from inverted extremes so the first zone sets all four bounds; x and y hold
            // the minimum corner, z and w the maximum. For example, zones (10,20)-(110,70) and
            // (50,0)-(300,40) give x=10, y=0, z=300, w=70.
            Vector4 zoneBounds = new Vector4(float.MaxValue, float.MaxValue, float.MinValue, float.MinValue);
            for (int i = 0; i < zones.Count; i++)
            {
                zoneBounds.x = Math.Min(zoneBounds.x, zones[i].Zone.xMin);
                zoneBounds.y = Math.Min(zoneBounds.y, zones[i].Zone.yMin);
                zoneBounds.z = Math.Max(zoneBounds.z, zones[i].Zone.xMax);
                zoneBounds.w = Math.Max(zoneBounds.w, zones[i].Zone.yMax);
            }

            // Clips to the screen: on a 1920x1080 screen, a union spanning x from -50 to 2000 is
            // reduced to 0 to 1920.
            zoneBounds.x = Math.Max(zoneBounds.x, 0f);
            zoneBounds.y = Math.Max(zoneBounds.y, 0f);
            zoneBounds.z = Math.Min(zoneBounds.z, Screen.width);
            zoneBounds.w = Math.Min(zoneBounds.w, Screen.height);

            // Converts the corners to position plus size; the earlier example becomes Rect(10, 0,
            // 290, 70).
            return new Rect(zoneBounds.x, zoneBounds.y, zoneBounds.z - zoneBounds.x, zoneBounds.w - zoneBounds.y);
        }
    }

    [SerializeField]
    private GuiBlur.BlurData[] blurData;

    /// <summary>
    /// Filled in BindServices in the same order as blurData, so a zone's BlurIndex selects the
    /// entry at that position.
    /// </summary>
    private AppliedGuiBlur[] blurs;

    public int BlurCount
    {
        get
        {
            return blurs.Length;
        }
    }

    /// <summary>
    /// blurIndex must lie in 0 to BlurCount-1; the array access throws otherwise, as do the other
    /// index-based methods.
    /// </summary>
    public GuiBlur GetBlurAt(int blurIndex)
    {
        return blurs[blurIndex];
    }

    public void EnableBlurAt(int blurIndex, bool enable = true)
    {
        blurs[blurIndex].Enable = enable;
    }

    public bool IsBlurEnable(int blurIndex)
    {
        return blurs[blurIndex].Enable;
    }

    public override IEnumerator BindServices()
    {
        BuildBlurList();
        // The start-of-frame handler is what clears the per-frame applied flags, so without it
        // each blur would apply only once in total.
        AgeRenderManager.Instance.OnStartFrame += OnAgeStartsFrame;
        AgeRenderManager.Instance.OnEndFrame += OnAgeEndsFrame;
        AgeRenderManager.Instance.OnStartUpdate += OnAgeStartsUpdate;
        AgeRenderManager.Instance.OnEndUpdate += OnAgeEndsUpdate;
        yield return base.BindServices();
        // The service becomes available only after the base binding has finished.
        Services.AddService(this);
    }

    public void RequestBlurApplication(GuiBlurZoneRef blurZone, AgeCommandBuffer ageCommandBuffer, uint layerIndex)
    {
        // Several zones on one blur can call this in the same frame; only the first call while
        // Enable is set reaches the base Apply.
        blurs[blurZone.BlurIndex].Apply(ageCommandBuffer, layerIndex);
    }

    public void RegisterZone(GuiBlurZoneRef blurZone)
    {
        blurs[blurZone.BlurIndex].AddZone(blurZone);
    }

    public void UnregisterZone(GuiBlurZoneRef blurZone)
    {
        blurs[blurZone.BlurIndex].RemoveZone(blurZone);
    }

    /// <summary>
    /// Linear search by name that returns the first match, or -1 when no blur has that name.
    /// </summary>
    public int GetBlurIndex(string name)
    {
        for (int i = 0; i < blurs.Length; i++)
        {
            if (blurs[i].Name == name)
            {
                return i;
            }
        }

        return -1;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Services.RemoveService<GuiBlurManager>();
        AgeRenderManager.Instance.OnStartFrame -= OnAgeStartsFrame;
        AgeRenderManager.Instance.OnEndFrame -= OnAgeEndsFrame;
    }

    private void BuildBlurList()
    {
        // One AppliedGuiBlur per serialized entry, so indices follow the serialized order.
        blurs = new AppliedGuiBlur[blurData.Length];
        for (int i = 0; i < blurData.Length; i++)
        {
            blurs[i] = new AppliedGuiBlur(blurData[i]);
        }
    }

    private void OnAgeStartsUpdate(AgeRenderManager renderManager)
    {
    }

    private void OnAgeEndsUpdate(AgeRenderManager renderManager)
    {
    }

    private void OnAgeStartsFrame(AgeRenderManager renderManager)
    {
        // Clearing every flag here lets each blur apply once again in the new frame.
        for (int i = 0; i < blurs.Length; i++)
        {
            blurs[i].ResetApplied();
        }
    }

    private void OnAgeEndsFrame(AgeRenderManager renderManager)
    {
    }
}
