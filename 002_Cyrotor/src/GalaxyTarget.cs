/*
 * Exposes a scene object as a target for the galaxy weapon system, with constant inner and outer
 * bounds, a linear motion prediction and lookups of the module sections that shots aim at.
 * Sections, hull and effect collider are found lazily and cached, so calls made before Start still
 * work. Sections are collected under an ancestor found by walking up
 * findModuleSectionInParentCount parents, and each one is given this transform as its center.
 * Speed is mirrored into the effect collider once one is found.
 */
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using UnityEngine;

public class GalaxyTarget : MonoBehaviour, IGalaxyTarget
{
    [SerializeField]
    private Bounds innerBounds;

    [SerializeField]
    private Bounds outerBounds;

    private HxFxCollider hxFxCollider;

    /// <summary>
    /// Set once the collider lookup fails, so later calls skip GetComponent and the warning is
    /// logged only once.
    /// </summary>
    private bool hxFxColliderNotFound;

    private IGalaxyModuleSection[] moduleSections;

    private GalaxyModuleHull moduleHull = null;

    [SerializeField]
    private int findModuleSectionInParentCount = 1;

    private Vector3 speed = Vector3.zero;

    public Vector3 Speed
    {
        get
        {
            return this.speed;
        }
        set
        {
            this.InitHxFxColliderIFN();
            if (this.hxFxCollider != null)
            {
                this.hxFxCollider.Speed = value;
            }
            this.speed = value;
        }
    }

    public IGalaxyModuleSection[] ModuleSections
    {
        get
        {
            return this.moduleSections;
        }
    }

    public GalaxyModuleHull ModuleHull
    {
        get
        {
            return this.moduleHull;
        }
    }

    Bounds IGalaxyTarget.GetInnerBounds(float time)
    {
        return this.innerBounds;
    }

    Bounds IGalaxyTarget.GetOuterBounds(float time)
    {
        return this.outerBounds;
    }

    int IGalaxyTarget.GetSectionId(string sectionName)
    {
        if (this.moduleSections == null)
        {
            this.InitModuleSectionIFN();
        }
        // Returns -2 when no section array is available, -1 when no section has the name, and
        // otherwise the array index.
        if (this.moduleSections == null)
        {
            return -2;
        }
        for (int i = 0; i < this.moduleSections.Length; i++)
        {
            if (this.moduleSections[i].SectionName == sectionName)
            {
                return i;
            }
        }
        return -1;
    }

    IGalaxyModuleSection IGalaxyTarget.GetSection(int sectionId)
    {
        // Any negative id, including -1 and -2 from GetSectionId, yields null; an id past the
        // array end throws.
        if (sectionId >= 0)
        {
            return this.moduleSections[sectionId];
        }
        return null;
    }

    /// <summary>
    /// Only the translation column moves, by speed times relativeTime, while rotation and scale
    /// stay current and absoluteTime is unused. A speed of (2,0,0) with relativeTime 3 shifts the
    /// position 6 along x.
    /// </summary>
    Matrix4x4 IGalaxyTarget.GetPredictedPositionInfo(float absoluteTime, float relativeTime)
    {
        Matrix4x4 result = base.transform.localToWorldMatrix;
        Vector3 displacement = this.speed * relativeTime;
        Vector4 translation = result.GetColumn(3);
        translation += new Vector4(displacement.x, displacement.y, displacement.z, 0f);
        result.SetColumn(3, translation);
        return result;
    }

    int IGalaxyTarget.HxFxColliderIndex()
    {
        this.InitHxFxColliderIFN();
        return (!(this.hxFxCollider != null)) ? 0 : this.hxFxCollider.ParameterIndex;
    }

    bool IGalaxyTarget.StillAlive(float time)
    {
        return true;
    }

    public void OnDrawGizmosSelected()
    {
        Camera currentCamera = Camera.current;
        // Draws only for the editor scene camera; the gizmo matrix puts the bounds in local space,
        // inner in green and outer in red.
        if (currentCamera.name == "SceneCamera")
        {
            Gizmos.color = new Color(0.5f, 1f, 0.5f, 1f);
            Gizmos.matrix = base.transform.localToWorldMatrix;
            Gizmos.DrawWireCube(this.innerBounds.center, this.innerBounds.size);
            Gizmos.color = new Color(1f, 0.5f, 0.5f, 1f);
            Gizmos.DrawWireCube(this.outerBounds.center, this.outerBounds.size);
        }
    }

    protected virtual void Start()
    {
        this.InitModuleSectionIFN();
        this.InitModuleHullIFN();
    }

    private void InitModuleSectionIFN()
    {
        if (this.moduleSections == null)
        {
            Transform transform = base.transform;
            for (int i = 0; i < this.findModuleSectionInParentCount; i++)
            {
                transform = transform.parent;
            }
            this.moduleSections = transform.GetComponentsInChildren<IGalaxyModuleSection>(true);
            for (int j = 0; j < this.moduleSections.Length; j++)
            {
                this.moduleSections[j].SetCenterTransform(base.transform);
            }
        }
    }

    private void InitModuleHullIFN()
    {
        if (this.moduleHull == null)
        {
            // The nearest Animator on this object or its parents scopes the hull search; with none
            // found, the hull stays null.
            Animator componentInParent = base.GetComponentInParent<Animator>();
            if (componentInParent != null)
            {
                this.moduleHull = componentInParent.GetComponentInChildren<GalaxyModuleHull>();
            }
        }
    }

    private void InitHxFxColliderIFN()
    {
        if (this.hxFxCollider == null && !this.hxFxColliderNotFound)
        {
            this.hxFxCollider = base.GetComponent<HxFxCollider>();
            if (this.hxFxCollider == null)
            {
                this.hxFxColliderNotFound = true;
                View.LogWarning("Unable to find a HxFxCollider in {0}", new object[]
                {
                    base.name
                });
            }
            else
            {
                // The current speed is pushed before Load so that a speed set earlier is not lost,
                // then an impact id is created with the effect system for the collider's renderer
                // context.
                this.hxFxCollider.Speed = this.speed;
                this.hxFxCollider.Load();
                IHxFxSystem hxFxSystem = Cyrotor.Unity.Graphics.Services.GetService<IHxFxSystem>(this.hxFxCollider.RendererContextIndex);
                this.hxFxCollider.CreateColliderImpactUniqueId(hxFxSystem);
            }
        }
    }
}
