/*
 * Registers a scene object as a collider with the effect system of its renderer context and
 * streams its transform, speed, flags, mesh index and shield link to that system as one
 * HxFxColliderData entry. Start calls Load, which loads at once when the IHxFxSystem service
 * exists or else starts a coroutine that polls for it. Loading registers the mesh, creates an
 * HxFxColliderParameter and can write that parameter's index into renderer property blocks. The
 * parameter's SetData reads the owner's fields whenever the system refreshes it, and OnDestroy
 * marks it dead, unregisters it and cuts its link to the owner.
 */
using System;
using System.Collections;
using Cyrotor.Unity.Graphics;
using UnityEngine;
using System.Collections.Generic;
using Cyrotor.Unity.Framework;

/// <summary>
/// Sequential layout with 4-byte packing keeps the fields in declaration order: 14 four-byte
/// values, 56 bytes per entry. Reordering or adding fields changes the layout of every buffer built
/// from this struct.
/// </summary>
[System.Runtime.InteropServices.StructLayout (System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 4)]
public struct HxFxColliderData
{
    public Vector3 Position;
    public Vector4 EncodedRotation;
    public float Scale;

    public Vector3 Speed;
    public int ColliderMask;
    public int ColliderMeshIndex;
    public int ShieldDataIndex;

    /// <summary>
    /// The rotation default (0.5, 0.5) is what EncodeOct gives for the direction (0, 0, 1); the
    /// Vector3 widens to a Vector4 with z and w set to zero.
    /// </summary>
    public static HxFxColliderData DefaultValue()
    {
        HxFxColliderData data;
        data.Speed = Vector3.zero;
        data.ColliderMask = 0;
        data.ColliderMeshIndex = 0;
        data.ShieldDataIndex = 0;
        data.Position = Vector3.zero;
        data.EncodedRotation = new Vector3(0.5f,0.5f,0);
        data.Scale = 1;
        return data;
    }

    /// <summary>
    /// Folds a point from the lower half of the octahedral map onto the outer triangles. Each
    /// coordinate becomes one minus the other's absolute value and keeps its own sign, so (0, 0)
    /// maps to (1, 1).
    /// </summary>
    public static Vector2 OctWrap(Vector2 v)
    {
        Vector2 ret = Vector2.zero;
        ret.x = (1.0f - System.Math.Abs(v.y)) * (v.x >= 0.0 ? 1.0f : -1.0f);
        ret.y = (1.0f - System.Math.Abs(v.x)) * (v.y >= 0.0 ? 1.0f : -1.0f);
        return ret;
    }

    /// <summary>
    /// Octahedral encoding of a direction into the unit square. n is scaled so that |x|+|y|+|z| =
    /// 1, the lower hemisphere (z &lt; 0) is folded with OctWrap, and the result is shifted from
    /// [-1, 1] to [0, 1]. (0, 0, 1) gives (0.5, 0.5) and (0, 0, -1) gives (1, 1); a zero vector
    /// divides by zero.
    /// </summary>
    public static Vector2 EncodeOct(Vector3 n)
    {
        Vector3 tmp = n / (System.Math.Abs(n.x) + System.Math.Abs(n.y) + System.Math.Abs(n.z));
        Vector2 o = new Vector2(tmp.x,tmp.y);
        Vector2 p = (n.z >= 0.0 ? o : OctWrap(o)) * 0.5f;
        p += new Vector2(0.5f,0.5f);
        return p;
    }
}

public class HxFxCollider : HxFxBehaviour, IHxFxCollider
{
	public static readonly string ColliderIndexMaterialPropertyName = "_ColliderIndex";
	/// <summary>
	/// Cached shader property ID, resolved on the first Load of any collider; -1 means it has not
	/// been looked up yet.
	/// </summary>
	static int colliderIndexMaterialPropertyNameId = -1;

	public static readonly int HiddenMask = (int)MaskEnum.Hidden;

    /// <summary>
    /// Chooses where Load writes the parameter index: nowhere, only the Renderer on this object, or
    /// every Renderer on this object and below it, inactive ones included.
    /// </summary>
    [Serializable]
    public enum AutoAffectColliderIndexToSubRenderer
    {
        No,
        Yes,
        YesInSonsToo,
    }

	bool IHxFxCollider.Loaded { get { return base.Loaded; }}

    [SerializeField, HideInInspector]
    int rendererContextIndex;

    public int RendererContextIndex
    {
        get
        {
            return rendererContextIndex;
        }
    }

    [SerializeField, HideInInspector]
    Mesh mesh;

    [SerializeField, HideInInspector]
    HxFxShieldData shieldData;

    [SerializeField]
	private bool exportScale = true;

    /// <summary>
    /// Bit 0 is left out because SetData uses it to mark a dead parameter, and AddFlags and
    /// RemoveFlags mask it off.
    /// </summary>
    public enum MaskEnum
    {
        Hidden = 1 << 1,
        ShieldDown = 1 << 2,
        Disabled = 1 << 3,
        DieAtTheEndOfIteration = 1 << 4,
    }

    /// <summary>
    /// The MaskEnum values as the int flags that AddFlags and RemoveFlags take.
    /// </summary>
    public static class Flags
    {
        public const int Disabled = (int)MaskEnum.Disabled;
        public const int DieAtTheEndOfIteration = (int)MaskEnum.DieAtTheEndOfIteration;
    }

    [SerializeField]
    AutoAffectColliderIndexToSubRenderer applyColliderIndexToSubRenderer = AutoAffectColliderIndexToSubRenderer.No;
    int colliderMask;
    public int ColliderMask { get { return colliderMask; } }

    public int ColliderImpactUniqueId { get { return colliderImpactUniqueId; } }

    public Matrix4x4 WorldToLocalMatrix
    {
        get { return transform.worldToLocalMatrix; }
    }

    public Matrix4x4 LocalToWorldMatrix
    {
        get { return transform.localToWorldMatrix; }
    }
       
    /// <summary>
    /// Once the parameter exists, a new mesh is registered at once, so the index sent to the system
    /// follows the swap; before that, Load picks up the change.
    /// </summary>
    public Mesh Mesh
    {
        get
        {
            return mesh;
        }
        set
        {
            if (mesh != value)
            {
                mesh = value;
                if (fxParameter != null)
                {
                    IHxFxSystem hxFxSystemManager = Cyrotor.Unity.Graphics.Services.GetService<IHxFxSystem>(rendererContextIndex);
                    if (hxFxSystemManager != null)
                    {
                        RegisterMeshIFN(hxFxSystemManager);
                    }
                }
            }
        }
    }

    public HxFxShieldData ShieldData
    {
        get
        {
            return shieldData;
        }
        set
        {
            if (shieldData != value)
            {
                shieldData = value;
            }
        }
    }

    /// <summary>
    /// Stays 0 until Load has created the parameter.
    /// </summary>
    public int ParameterIndex
    {
        get
        {
            return fxParameter != null ? fxParameter.Index : 0;
        }
    }

    Vector3 speed;
    public Vector3 Speed
    {
        get
        {
            return speed;
        }
        set
        {
            speed = value;
        }
    }

    /// <summary>
    /// Bit 0 is stripped so callers cannot set the dead bit: AddFlags(3) sets only bit 1 (Hidden),
    /// and RemoveFlags(1) changes nothing.
    /// </summary>
    public void AddFlags(int flags)
    {
        int mask = ~1;
        colliderMask |= (flags & mask);
    }

    public void RemoveFlags(int flags)
    {
        int mask = ~1;
        colliderMask &= ~(flags & mask);
    }

    /// <summary>
    /// Ignored once the parameter exists, because it is already registered with the system found
    /// under the old context.
    /// </summary>
    public void SetRendererContextIndex(int value)
    {
        if (fxParameter == null)
        {
            rendererContextIndex = value;
        }
    }

    HxFxColliderParameter fxParameter;
    /// <summary>
    /// Index the mesh content manager returned for registeredMesh, or 0 when no such manager was
    /// found.
    /// </summary>
    int meshIndex = 0;
    Mesh registeredMesh = null;


    /// <summary>
    /// Assigns an id only while none is set and keeps a non-zero id. SetData makes the same lazy
    /// assignment when shield data is present.
    /// </summary>
    public void CreateColliderImpactUniqueId(IHxFxSystem  hxFxSystemManager)
    {
        if (colliderImpactUniqueId == 0)
        {
            HxFxParameterBufferInitializer parameterBufferInitializer = hxFxSystemManager.GetHxFxSystemComponent<HxFxParameterBufferInitializer>();
            colliderImpactUniqueId = parameterBufferInitializer.GetNewColliderImpactUniqueId();
        }
    }

    /// <summary>
    /// Set when loading or waiting starts, so repeated Load calls before the service appears do not
    /// start more coroutines.
    /// </summary>
    bool loadCalled;
    public void Load()
    {
        if (!loaded)
        {
            IHxFxSystem hxFxSystemManager = Cyrotor.Unity.Graphics.Services.GetService<IHxFxSystem>(rendererContextIndex);
            if (hxFxSystemManager != null)
            {
                loadCalled = true;
                Load(hxFxSystemManager);
            }
            else if (!loadCalled)
            {
                loadCalled = true;
                StartCoroutine(WaitForRendererService());
            }
        }
    }

    public void Start()
    {
        Load();       
    }

    public void OnDestroy()
    {
        // Marking the parameter dead makes SetData set bit 0 of its mask; ForgetOwner then drops
        // its references to this component and its transform.
        if (fxParameter != null)
        {
            fxParameter.SetAsDead();
			fxParameter.Unregister();
							
			fxParameter.ForgetOwner();
		}
        fxParameter = null;

        loaded = false;
        meshIndex = 0;
    }

    private void RegisterMeshIFN(IHxFxSystem hxFxSystemManager)
    {
        // The content manager is only queried when the mesh differs from the one last registered,
        // so setting the same mesh again costs nothing.
        if (mesh != registeredMesh)
        {
            HxFxSystemComponentMeshContentManager hxFxSystemComponentContent = hxFxSystemManager.GetHxFxSystemComponent<HxFxSystemComponentMeshContentManager>();
            if (hxFxSystemComponentContent != null)
            {
                meshIndex = hxFxSystemComponentContent.GetMeshStructIndex(mesh, 0);
            }
            else
            {
                meshIndex = 0;
                Diagnostics.LogError("Unable to register mesh {0} in {1} because there is no HxFxSystemComponentMeshContentManager component near the HxFxSystemManager", mesh.name, name);
            }
            registeredMesh = mesh;
        }
    }

    private void CreateFxParameterIFP(IHxFxSystem hxFxSystemManager)
    {
        if (fxParameter == null)
        {             
            fxParameter = new HxFxColliderParameter(this);
            fxParameter.Register(hxFxSystemManager);
		}
    }

    IEnumerator WaitForRendererService()
    {
        var warnIndex = 0;
        IHxFxSystem fxSystem = null;
        int warnLoopWarning = 100;
        // Also stops if another path loaded the component in the meantime, and the Load below is
        // then skipped.
        while (fxSystem == null &&  !loaded )
        {
            fxSystem = Cyrotor.Unity.Graphics.Services.GetService<IHxFxSystem>(rendererContextIndex);
            if (fxSystem == null)
            {
                warnIndex++;
                if (warnIndex % warnLoopWarning == 0)
                {
                    // Builds the hierarchy path from the root down, for example Root/Ship/Hull, so
                    // the warning identifies the object.
                    string name = string.Empty;
                    Transform parent = transform;
                    while (parent != null)
                    {
                        if (name != string.Empty)
                        {
                            name = '/' + name;
                        }
                        name = parent.gameObject.name + name;
                        parent = parent.parent;
                    }
                    // Doubling the interval spreads the warnings out to 100, 200, 400, 800 frames
                    // and so on.
                    warnLoopWarning *= 2;
                    Diagnostics.LogWarning("Still waiting service {0} with context {1} by component {2} in {3} for {4} iterations.", typeof(IHxFxSystem).ToString(), RendererContext.ToString(RendererContextIndex), GetType().ToString(), name, warnIndex);
                }
                yield return null;
            }
        }
        if (!loaded)
        {
            Load(fxSystem);
        }
    }

    void Load(IHxFxSystem fxSystem)
    {
        if (colliderIndexMaterialPropertyNameId == -1)
        {
            colliderIndexMaterialPropertyNameId = Shader.PropertyToID(ColliderIndexMaterialPropertyName);
        }
        RegisterMeshIFN(fxSystem);        
        loaded = true;
        // The parameter must exist before the renderer blocks are filled, because ParameterIndex
        // returns 0 while it is null.
        CreateFxParameterIFP(fxSystem);
        if (applyColliderIndexToSubRenderer != AutoAffectColliderIndexToSubRenderer.No)
        {
            if (colliderIndexMaterialPropertyBlock == null)
            {
                colliderIndexMaterialPropertyBlock = new MaterialPropertyBlock();
            }
        }

        if (applyColliderIndexToSubRenderer == AutoAffectColliderIndexToSubRenderer.Yes)
        {
            Renderer topRendererComponent = GetComponent<Renderer>();
            if (topRendererComponent != null)
            {
                // Reading the renderer's current block first keeps the properties already set on
                // it, and only the collider index is overwritten.
                topRendererComponent.GetPropertyBlock(colliderIndexMaterialPropertyBlock);
                colliderIndexMaterialPropertyBlock.SetFloat(colliderIndexMaterialPropertyNameId, ParameterIndex);
                topRendererComponent.SetPropertyBlock(colliderIndexMaterialPropertyBlock);
            }
        }
        if (applyColliderIndexToSubRenderer == AutoAffectColliderIndexToSubRenderer.YesInSonsToo)
        {
            // Passing true includes inactive children; the result also contains this object's own
            // Renderer.
            Renderer[] renderers = GetComponentsInChildren<Renderer>(true);

            foreach (var renderer in renderers)
            {
                renderer.GetPropertyBlock(colliderIndexMaterialPropertyBlock);           
                colliderIndexMaterialPropertyBlock.SetFloat(colliderIndexMaterialPropertyNameId, ParameterIndex);
                renderer.SetPropertyBlock(colliderIndexMaterialPropertyBlock);
            }
        }
    }
    

    MaterialPropertyBlock colliderIndexMaterialPropertyBlock;

    int colliderImpactUniqueId = 0;

    /// <summary>
    /// Parameter entry that copies its owning collider's state into an HxFxColliderData slot, using
    /// the DYNAMIC_MANY_UPDATE refresh type; it keeps its own dead flag apart from the owner's
    /// mask.
    /// </summary>
    public class HxFxColliderParameter : HxFxSystemParameter<HxFxColliderData>
    {
        HxFxCollider owner;
        Transform ownerTransform;
        bool dead;
        public HxFxColliderParameter(HxFxCollider owner)
            : base(HxFxSystemParameterRefreshType.DYNAMIC_MANY_UPDATE)
        {
            this.owner = owner;
            ownerTransform = owner.transform;
            dead = false;
        }


        public void SetAsDead()
        {
            dead = true;
        }

        public void ForgetOwner()
        {
            owner = null;
            ownerTransform = null;
        }

        /// <summary>
        /// Rotation is stored as the raw quaternion components. Position is the translation column
        /// of the world matrix, and Scale is the length of its first column, the world scale along
        /// local X: with no parent and a local scale of (2, 3, 4), it is 2.
        /// </summary>
        public override void SetData(ref HxFxColliderData dataStruct, IHxFxSystem hxFxSystemManager)
        {
            Quaternion rotation = ownerTransform.rotation;
            dataStruct.EncodedRotation = new Vector4(rotation.x, rotation.y, rotation.z, rotation.w);
            
            Matrix4x4 worldMatrix = ownerTransform.localToWorldMatrix;
            dataStruct.Position.x = worldMatrix.m03;
            dataStruct.Position.y = worldMatrix.m13;
            dataStruct.Position.z = worldMatrix.m23;

			if (owner.exportScale)
			{
				dataStruct.Scale = new Vector3(worldMatrix.m00, worldMatrix.m10, worldMatrix.m20).magnitude;
            }
			else
			{
				dataStruct.Scale = 1.0f;
			}

            dataStruct.ColliderMeshIndex = owner.meshIndex;

            dataStruct.Speed = owner.Speed;

            // The owner's flags never hold bit 0, so bit 0 is set here only when the parameter is
            // dead.
            dataStruct.ColliderMask = owner.colliderMask | (dead == false ? 0 : 1);
            if (owner.shieldData != null)
            {
                if( owner.colliderImpactUniqueId == 0)
                {
                    HxFxParameterBufferInitializer parameterBufferInitializer = hxFxSystemManager.GetHxFxSystemComponent<HxFxParameterBufferInitializer>();
                    owner.colliderImpactUniqueId = parameterBufferInitializer.GetNewColliderImpactUniqueId();
                }
                // Packs the shield index into the low 16 bits and the impact id into the high 16,
                // so shield index 5 with id 3 gives 5 | (3 << 16) = 196613. Any bits above 16 in
                // either value are dropped.
                dataStruct.ShieldDataIndex = (owner.shieldData.Index & 0x0000FFFF) | ((owner.colliderImpactUniqueId & 0x0000FFFF) << 16);
            }
            else
            {
                // Without shield data the field is 0, whatever the impact id.
                dataStruct.ShieldDataIndex = 0;
            }
        }
    }

}
