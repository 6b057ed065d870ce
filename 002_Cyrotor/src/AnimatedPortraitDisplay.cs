/*
 * Shows an AnimatedPortrait inside a UI element: Bind asks AnimatedPortraitManager for a portrait
 * built from a prefab and preset, and Refresh draws that portrait's renderer texture on a child
 * AgePrimitiveTexture through a private copy of a material. The display listens to its portrait's
 * renderer and refreshes when the texture changes or another portrait is removed. It also feeds
 * animation data to the portrait: a mouse enter sets a flag and raises OnAnimationDataChanged, and
 * the next enumeration of GetAnimationDatas yields one idle trigger and clears the flag.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.CompilerServices;

using Cyrotor;
using Cyrotor.Unity.Framework;

public class AnimatedPortraitDisplay : MonoBehaviour, IAnimationDataProvider
{
    public Material Material;
    private GameObject portraitPrefab;
    private Material actualMaterial;
    private AnimatedPortrait portrait;
    private AgePrimitiveTexture ageTexture;
    private AgeTransform ageTextureTransform;
    private AgeTransform ageTransform;

    /// <summary>
    /// Set by OnMouseEnter and cleared once GetAnimationDatas is enumerated past its yield.
    /// </summary>
    private bool triggerAltIdleAnimation = false;
    /// <summary>
    /// One trigger instance is yielded on every hover, so receivers see the same object each time.
    /// </summary>
    private AnimationData animationData = new AnimationData()
    {
        Name = "TriggerIdle1",
        Type = AnimationEventType.Trigger
    };

    [SerializeField]
    AnimatedPortraitPresetRef presetRef;

    [HideInInspector]
    [SerializeField]
    bool dontCopyMaterial = false;

    // ----------------------------------------------------------------------------
    #region IAnimationDataProvider implementation

    public event Action OnAnimationDataChanged;

    #endregion

    // ----------------------------------------------------------------------------
    #region Properties

    public AnimatedPortrait Portrait { get { return portrait; } }
    /// <summary>
    /// True between a Bind and the next Unbind.
    /// </summary>
    public bool IsBinded { get { return (portrait != null); } }
    public AnimatedPortraitPresetRef PresetRef
    {
        get
        {
            return presetRef;
        }
        set
        {
            // Assigning the same reference does nothing; a new one is pushed to the bound portrait
            // through OnPresetChanged.
            if (presetRef != value)
            {
                presetRef = value;
                OnPresetChanged();
            }
        }
    }

    public AgeTransform AgeTransform
    {
        get
        {
            if (ageTransform == null)
            {
                ageTransform = GetComponent<AgeTransform>();
            }

            return ageTransform;
        }
    }


    public AgePrimitiveTexture AgeTexture
    {
        get
        {
            if (ageTexture == null)
            {
                ageTexture = GetComponentInChildren<AgePrimitiveTexture>();
            }

            return ageTexture;
        }
    }

    public AgeTransform AgeTextureTransform
    {
        get
        {
            // Stays null while no AgePrimitiveTexture is found; the lookup is retried on the next
            // access.
            if (ageTextureTransform == null && AgeTexture != null)
            {
                ageTextureTransform = AgeTexture.GetComponent<AgeTransform>();
            }

            return ageTextureTransform;
        }
    }

    public Material ActualMaterial { get { return actualMaterial; } }

    #endregion

    // ----------------------------------------------------------------------------
    #region Public Methods

    public void Bind(GameObject prefab, IAnimationDataProvider dataProvider = null, bool duplicate = true, bool show = true, AnimatedPortraitPresetRef overridePresetRef = null, Empire empireWatching = null, Empire empireInspected = null)
    {
        // Rebinding the same prefab to a live portrait returns early, so a new provider, preset
        // override or lip sync empires passed here have no effect.
        if (portraitPrefab == prefab && portrait != null)
        {
            // If a portrait is already binded and we are asking to bind again the same thing... 
            // don't bind multiple times the same thing
            return;
        }

        portraitPrefab = prefab;
        if (overridePresetRef != null)
        {
            // Going through the property calls OnPresetChanged, which acts on a portrait already
            // bound before it is replaced below.
            this.PresetRef = overridePresetRef;
        }

        AnimatedPortraitManager portraitManager = Services.GetService<AnimatedPortraitManager>();
        AnimatedPortrait oldPortrait = portrait;
        if (oldPortrait != null)
        {
            // The old portrait's renderer handlers are removed while portrait still points at it;
            // the old portrait itself is removed only at the end.
            UnbindRenderer();
            if (oldPortrait.LipSync != null)
            {
                oldPortrait.LipSync.Unbind();
            }
        }
        // PresetRef has to be assigned, in the inspector or through overridePresetRef, because its
        // Preset is read here.
        portrait = portraitManager.AddPortrait(portraitPrefab, PresetRef.Preset, dataProvider, duplicate);
        portrait.Display = this;

        if (portrait != null && portrait.AnimationDataReceiver)
        {
            // Binds the portrait's receiver to this display, which supplies the hover trigger
            // through GetAnimationDatas.
            portrait.AnimationDataReceiver.Bind(this);
        }

        if (portrait.LipSync != null)
        {
            portrait.LipSync.Bind(empireWatching, empireInspected);
        }

        // Paired with UnbindRenderer, which removes both handlers.
        portrait.Renderer.OnTextureChange += OnRenderTextureChange;
        portrait.Renderer.OnRemovePortrait += OnRendererRemovePortrait;

        // Prepares the material and texture before the portrait is shown.
        OnPortraitDidChange();

        if (show)
        {
            ShowPortrait();
        }

        if (oldPortrait != null)
        {
            // Cleared first, so the removal does not unbind this display from the new portrait.
            oldPortrait.Display = null;
            portraitManager.RemovePortrait(oldPortrait, true);
        }
    }


    public void Unbind()
    {
        if (portrait == null)
        {
            return;
        }

        UnbindRenderer();

        if (portrait.LipSync != null)
        {
            portrait.LipSync.Unbind();
        }

        AnimatedPortraitManager portraitManager = Services.GetService<AnimatedPortraitManager>();
        // Removal from the manager is skipped if the service is no longer available.
        if (portraitManager != null)
        {
            portraitManager.RemovePortrait(portrait);
        }

        portrait.Display = null;
        portrait = null;
        // Clearing the prefab too lets a later Bind of the same prefab create a new portrait
        // instead of returning early.
        portraitPrefab = null;
    }

    public void UnbindRenderer()
    {
        if (portrait != null && portrait.Renderer != null)
        {
            portrait.Renderer.OnTextureChange -= OnRenderTextureChange;
            portrait.Renderer.OnRemovePortrait -= OnRendererRemovePortrait;
        }
    }

    public void ShowPortrait()
    {
        if (portrait == null)
        {
            return;
        }

        portrait.Show();
    }

    public void HidePortrait()
    {
        if (portrait == null)
        {
            return;
        }

        portrait.Hide();
    }

    public virtual void Refresh()
    {
        if (portrait == null || portrait.Renderer == null)
        {
            return;
        }

        // The copy is made once per display and kept across refreshes, so per-display properties
        // do not change the shared source material.
        if (actualMaterial == null)
        {
            var materialToUse = this.Material;

            if (materialToUse == null)
            {
                // The renderer's FallbackMaterial is used when no material is assigned.
                materialToUse = portrait.Renderer.FallbackMaterial;
            }

            actualMaterial = new Material(materialToUse);
            actualMaterial.name = materialToUse.name + "_Copy";
        }

        Rect position = this.AgeTransform.GetRenderedPosition();

        // The renderer fills the copy from the element's on-screen rectangle and the portrait's
        // Index.
        portrait.Renderer.SetMaterialProperties(actualMaterial, position, portrait.Index);

        // 1 when the portrait's LegacyMode is set, otherwise 0.
        actualMaterial.SetFloat("_LegacyMode", portrait.LegacyMode ? 1.0f : 0.0f);

        AgeTexture.MainMaterial = actualMaterial;
        AgeTexture.Texture = portrait.Renderer.RenderTexture;

        if (portrait.LipSync != null)
        {
            portrait.LipSync.Refresh();
        }
    }

    #endregion

    // ----------------------------------------------------------------------------
    #region Protected/Private Methods

    /// Called when the preset reference of this display changes.
    protected virtual void OnPresetChanged()
    {
        if (portrait == null)
        {
            return;
        }

        AnimatedPortraitManager portraitManager = Services.GetService<AnimatedPortraitManager>();
        // The new preset is handed to the manager rather than applied to the portrait here.
        portraitManager.ChangePortaitPreset(portrait, PresetRef.Preset);
    }

    protected virtual void OnEnable()
    {
        Refresh();
    }

    protected virtual void OnPortraitDidChange()
    {
        Refresh();
    }

    protected virtual void OnRenderTextureChange(AnimatedPortraitRenderer renderer, Texture newTexture)
    {
        Refresh();
    }

    protected virtual void OnRendererRemovePortrait(AnimatedPortraitRenderer renderer, AnimatedPortrait removedPortrait)
    {
        // Removing this display's own portrait triggers no refresh.
        if (removedPortrait != portrait)
        {
            Refresh();
        }
    }

    protected virtual void OnMouseEnter(UnityEngine.Object value)
    {
        // Hovering only triggers animation when a renderer and an Animator are present.
        if ((Portrait == null) || (Portrait.Renderer == null) || (Portrait.Animator == null))
        {
            return;
        }

        triggerAltIdleAnimation = true;

        if (OnAnimationDataChanged != null)
        {
            OnAnimationDataChanged();
        }
    }

    protected virtual void OnMouseLeave(UnityEngine.Object value)
    {
    }

    protected virtual void OnDestroy()
    {
        // Releases the portrait and its renderer handlers when the display goes away.
        Unbind();
    }
        
    #endregion

    #region IAnimationDataProvider implementation

    public IEnumerable<AnimationData> GetAnimationDatas(IAnimationDataReceiver receiver)
    {
        if (triggerAltIdleAnimation)
        {
            // At most one item is yielded per hover.
            yield return animationData;
        }

        // The iterator is lazy, so this runs only if the caller keeps enumerating after the yield;
        // a caller that stops early leaves the flag set.
        triggerAltIdleAnimation = false;
    }

    #endregion
}
