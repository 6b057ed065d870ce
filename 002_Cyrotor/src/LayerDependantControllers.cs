/*
 * Two components that follow the GalaxyLayerController on the same object and map each layer
 * descriptor name to a value. The mouse key controller keeps at most one cursor key registered
 * with the mouse cursor service, chosen by the current descriptor. The shader value controller
 * eases a global shader vector each frame toward the entry for the next descriptor. Both check in
 * Load that every descriptor has an entry, and a Load that stops early leaves their Update doing
 * nothing.
 */
using Cyrotor;
using Cyrotor.Unity;
using Cyrotor.Unity.Graphics;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Diagnostics = Cyrotor.Diagnostics;


public class LayerDependantMouseKeyController : GalaxyViewTechniqueAncillary
{
    public string[] MouseKeyValues;
    public string[] LayerNames;

    private StaticString[] layerNameStaticStrings;
    private StaticString[] mouseKeyStaticStrings;

    private GalaxyLayerController galaxyLayerController;
    IMouseCursorService mouseCursorService;
    /// <summary>
    /// A value of -1 means no key is currently registered with the cursor service.
    /// </summary>
    int currentMouseKeyIndex = -1;

    public override IEnumerator Load()
    {
        this.galaxyLayerController = transform.GetComponent<GalaxyLayerController>();
        mouseCursorService = Cyrotor.Unity.Framework.Services.GetService<IMouseCursorService>();

        if (this.LayerNames == null)
        {
            Diagnostics.LogError("In LayerDependantMouseKeyController {0}, LayerNames should be defined", name);
            yield break;
        }
        // MouseKeyValues may be left empty, in which case each layer name also serves as its
        // cursor key; otherwise the two counts must match.
        if (this.LayerNames != null && MouseKeyValues != null && MouseKeyValues.Length>0 && MouseKeyValues.Length != this.LayerNames.Length)
        {
            Diagnostics.LogError("In LayerDependantMouseKeyController {0}, MouseKeyValues should has the same element count than LayerNames", name);
            yield break;
        }

        this.layerNameStaticStrings = new StaticString[this.LayerNames.Length];
        for (int i = 0; i < this.layerNameStaticStrings.Length; i++)
        {
            layerNameStaticStrings[i] = new StaticString(LayerNames[i]);
        }
        mouseKeyStaticStrings = new StaticString[LayerNames.Length];
        for (int i = 0; i < layerNameStaticStrings.Length; i++)
        {
            if (MouseKeyValues != null && MouseKeyValues.Length > 0)
                mouseKeyStaticStrings[i] = new StaticString(MouseKeyValues[i]);
            else
                mouseKeyStaticStrings[i] = new StaticString(LayerNames[i]);
        }
        // Descriptors with no matching name are only logged; Load still continues, and such a
        // descriptor later maps to no key.
        for (int i = 0; i < this.galaxyLayerController.LayerDescriptors.Length; i++)
        {
            StaticString name = this.galaxyLayerController.LayerDescriptors[i].Name;

            bool found = false;
            for (int j = 0; j < this.LayerNames.Length; j++)
            {
                if (name == this.layerNameStaticStrings[j])
                {
                    found = true;
                    break;
                }
            }
            if (!found)
                Diagnostics.LogError("In LayerDependantMouseKeyController {0}, missing layer entry {1}", this.name, name);
        }

        SetMouseKeyCurrentValue(GetDestinationValueIndex());
    }

    public override void Unload()
    {
        this.galaxyLayerController = null;
        // Passing -1 removes the key currently held, if there is one.
        SetMouseKeyCurrentValue(-1);
        base.Unload();
    }

    protected void Update()
    {
        // layerNameStaticStrings stays null when Load stopped early, and Unload clears the
        // controller, so either case skips the update.
        if (this.layerNameStaticStrings == null || this.galaxyLayerController == null)
        {
            return;
        }
        SetMouseKeyCurrentValue(GetDestinationValueIndex());
    }
    private int GetDestinationValueIndex()
    {
        // Follows the current descriptor, while the shader controller follows NextLayerDescriptor.
        // A name with no match gives -1.
        StaticString nextName = this.galaxyLayerController.LayerDescriptorCurrent;
        for (int i = 0; i < this.layerNameStaticStrings.Length; i++)
        {
            if (layerNameStaticStrings[i] == nextName)
                return i;
        }
        return -1;
    }
    private void SetMouseKeyCurrentValue(int index)
    {
        if (this.currentMouseKeyIndex != index)
        {
            // Keys are compared rather than indices, so moving between two layers that share a key
            // sends nothing to the cursor service. Index -1 on either side stands for no key.
            StaticString olderKey = this.currentMouseKeyIndex < 0 ? null : this.mouseKeyStaticStrings[this.currentMouseKeyIndex];
            StaticString newKey = index < 0 ? null : this.mouseKeyStaticStrings[index];
            this.currentMouseKeyIndex = index;
            if (olderKey != newKey)
            {
                if (olderKey != null)
                    mouseCursorService.RemoveKey(olderKey);
                if (newKey != null)
                    mouseCursorService.AddKey(newKey);
            }
        }
    }
}

public class LayerDependantShaderValueController : GalaxyViewTechniqueAncillary
{
    public UnityEngine.Vector4[] ShaderValues;
    public string[] LayerNames;
    public string ShaderParamName = string.Empty;
    public float TransitionTimeFactor = 1f;

    private StaticString[] layerNameStaticStrings;
    private GalaxyLayerController galaxyLayerController;
    int shaderParamId = -1;

    private Vector4 currentValue;
    public Vector4 CurrentValue { get { return this.currentValue; } }

    public override IEnumerator Load()
    {
        this.galaxyLayerController = transform.GetComponent<GalaxyLayerController>();

        if (this.LayerNames == null)
        {
            Diagnostics.LogError("In LayerDependantShaderValueController {0}, LayerNames should be defined", name);
            yield break;
        }
        if (this.ShaderValues == null)
        {
            Diagnostics.LogError("In LayerDependantShaderValueController {0}, ShaderValues should be defined", name);
            yield break;
        }
        // Each ShaderValues entry pairs with the LayerNames entry at the same index.
        if (this.LayerNames != null && this.ShaderValues != null && this.ShaderValues.Length != this.LayerNames.Length)
        {
            Diagnostics.LogError("In LayerDependantShaderValueController {0}, ShaderValues should has the same element count than LayerNames", name);
            yield break;
        }
        if (this.ShaderParamName == null || this.ShaderParamName == string.Empty)
        {
            Diagnostics.LogError("In LayerDependantShaderValueController {0}, ShaderParamName should be defined", name);
            yield break;
        }
        // Resolved once here; Update and Unload both set the global vector through this id.
        this.shaderParamId = Cyrotor.Unity.Graphics.HxGlobalShaderState.PropertyToId(ShaderParamName);

        this.layerNameStaticStrings = new StaticString[this.LayerNames.Length];
        for (int i = 0; i < this.layerNameStaticStrings.Length; i++)
        {
            layerNameStaticStrings[i] = new StaticString(LayerNames[i]);
        }
        for (int i = 0; i < this.galaxyLayerController.LayerDescriptors.Length; i++)
        {
            StaticString name = this.galaxyLayerController.LayerDescriptors[i].Name;

            bool found = false;
            for (int j = 0; j < this.LayerNames.Length; j++)
            {
                if (name == this.layerNameStaticStrings[j])
                {
                    found = true;
                    break;
                }
            }
            if (!found)
                Diagnostics.LogError("In LayerDependantShaderValueController {0}, missing layer entry {1}", this.name, name);
        }

        // Load writes the target value directly, so there is no easing on the first frame.
        this.currentValue = GetDestinationValue();
        SetShaderCurrentValue(this.currentValue);
    }

    public override void Unload()
    {
        this.galaxyLayerController = null;
        // On unload the global vector is reset to zero.
        SetShaderCurrentValue(Vector4.zero);
        base.Unload();
    }

    protected void Update()
    {
        if (this.layerNameStaticStrings == null || this.galaxyLayerController == null)
        {
            return;
        }

        float dt = UnityEngine.Time.deltaTime;
        // Exponential smoothing: each frame closes a fraction 1 - e^(-factor·dt) of the remaining
        // gap, so the speed does not depend on frame rate. With a factor of 1 and a 0.1 s frame, f
        // is about 0.095.
        float f = 1.0f - (float)System.Math.Exp(-this.TransitionTimeFactor * dt);

        Vector4 destinationValue = GetDestinationValue();
        this.currentValue = Vector4.Lerp(this.currentValue, destinationValue, f);
        SetShaderCurrentValue(this.currentValue);
    }
    private Vector4 GetDestinationValue()
    {
        StaticString nextName = this.galaxyLayerController.NextLayerDescriptor;
        for (int i = 0; i < this.layerNameStaticStrings.Length; i++)
        {
            if (layerNameStaticStrings[i] == nextName)
                return ShaderValues[i];
        }
        // With no matching name the target is the current value, so the shader vector simply
        // holds.
        return this.currentValue;
    }
    private void SetShaderCurrentValue(Vector4 value)
    {
        Cyrotor.Unity.Graphics.HxGlobalShaderState.SetGlobalVector(this.shaderParamId, value);
    }
}
