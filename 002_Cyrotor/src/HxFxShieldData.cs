/*
 * Holds a shield's impact materials, size, offset, and boost and collapse effects and sounds, and
 * exposes them to the fx system as one registered parameter. The first read of Index that finds a
 * service registers an HxFxShieldDataParameter with the fx system of the configured renderer
 * context. That parameter's SetData calls FillData, which packs the shield size, offset and impact
 * material indices into HxFxShieldDataParameterStruct. When the fx system unregisters the
 * parameter, OnUnregistered clears the link on both sides, so the next read of Index registers a
 * new one.
 */
using IHxFxSystem = Cyrotor.Unity.Graphics.IHxFxSystem;
using UnityEngine;
using System;
using System.Runtime.InteropServices;
using Cyrotor.Unity.Graphics;
using Object = UnityEngine.Object;
using Cyrotor.Unity.Audio;

/// <summary>
/// Represents one shield data, used to render sparks of this shield.
/// Contains all data about sparks for this shield and its corresponding Fx shader index
/// </summary>
public class HxFxShieldData : HxFxScriptableObject
{
    /// <summary>
    /// Sequential layout with 4-byte packing fixes the field order and size. The fields fill four
    /// 16-byte rows (Size and DefaultImpactIndex; Offset and word 0; words 1 to 4; words 5 to 7 and
    /// Padding0), 64 bytes in all.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct HxFxShieldDataParameterStruct
    {
        public Vector3  Size;
        public int      DefaultImpactIndex;

        public Vector3  Offset;

        /// <summary>
        /// Each word holds two 16-bit material indices, the smaller size in the low half. FillData
        /// fills them in the order plasma (0-1), missile (2-3), kinetic (4-5) and beam (6-7), which
        /// is not the order the material fields are declared in.
        /// </summary>
        public uint     ImpactIndexTypeMagnitude0;
        public uint     ImpactIndexTypeMagnitude1;
        public uint     ImpactIndexTypeMagnitude2;
        public uint     ImpactIndexTypeMagnitude3;
        public uint     ImpactIndexTypeMagnitude4;
        public uint     ImpactIndexTypeMagnitude5;
        public uint     ImpactIndexTypeMagnitude6;
        public uint     ImpactIndexTypeMagnitude7;
        public uint     Padding0;

        /// <summary>
        /// Unit size, no offset and every index 0, the same index FillData writes for unassigned
        /// materials.
        /// </summary>
        public static HxFxShieldDataParameterStruct DefaultValue()
        {
            var data                    = new HxFxShieldDataParameterStruct();

            data.Size                   = Vector3.one;
            data.Offset                 = Vector3.zero;

            data.DefaultImpactIndex     = 0;
            data.ImpactIndexTypeMagnitude0 = 0;
            data.ImpactIndexTypeMagnitude1 = 0;
            data.ImpactIndexTypeMagnitude2 = 0;
            data.ImpactIndexTypeMagnitude3 = 0;
            data.ImpactIndexTypeMagnitude4 = 0;
            data.ImpactIndexTypeMagnitude5 = 0;
            data.ImpactIndexTypeMagnitude6 = 0;
            data.ImpactIndexTypeMagnitude7 = 0;
            data.Padding0   = 0;

            return data;
        }
    }

    /// <summary>
    /// Links one HxFxShieldData to the fx system. The EachFrame refresh type goes to the base
    /// constructor, and SetData hands the struct to the owner's FillData.
    /// </summary>
    public class HxFxShieldDataParameter : HxFxSystemParameter<HxFxShieldDataParameterStruct>
    {
        private HxFxShieldData hxFxShieldData = null;

        public HxFxShieldDataParameter(HxFxShieldData shieldData) : base(HxFxSystemParameterRefreshType.EachFrame)
        {
            hxFxShieldData = shieldData;
        }

        public HxFxShieldData HxFxShieldData
        {
            get
            {
                return hxFxShieldData;
            }
        }

        public override void SetData(ref HxFxShieldDataParameterStruct dataStruct, IHxFxSystem hxFxSystemManager)
        {
            hxFxShieldData.FillData(ref dataStruct, hxFxSystemManager);
        }

        /// <summary>
        /// The owner drops its cached parameter before this reference is cleared, so the owner's
        /// next Index read registers a fresh parameter.
        /// </summary>
        protected override void OnUnregistered()
        {
            base.OnUnregistered();

            hxFxShieldData.ForgetFxMaterialParameter();
            hxFxShieldData = null;
        }
    }

    /// <summary>
    /// NonSerialized so the registration is never saved with the asset; null means not registered
    /// yet.
    /// </summary>
    [NonSerialized]
    private HxFxShieldDataParameter hxFxDataParameter = null;

    /// <summary>
    /// This material's index goes to DefaultImpactIndex. The sixteen per-type, per-size materials
    /// below are packed in pairs into the ImpactIndexTypeMagnitude words.
    /// </summary>
    [HideInInspector, SerializeField]
    private HxFxEvolverMaterial defaultImpact;
    
    [HideInInspector, SerializeField]
    private HxFxEvolverMaterial verySmallImpactMissile;

    [HideInInspector, SerializeField]
    private HxFxEvolverMaterial smallImpactMissile;

    [HideInInspector, SerializeField]
    private HxFxEvolverMaterial mediumImpactMissile;

    [HideInInspector, SerializeField]
    private HxFxEvolverMaterial largeImpactMissile;

    [HideInInspector, SerializeField]
    private HxFxEvolverMaterial verySmallImpactKinetic;

    [HideInInspector, SerializeField]
    private HxFxEvolverMaterial smallImpactKinetic;
    
    [HideInInspector, SerializeField]
    private HxFxEvolverMaterial mediumImpactKinetic;

    [HideInInspector, SerializeField]
    private HxFxEvolverMaterial largeImpactKinetic;

    [HideInInspector, SerializeField]
    private HxFxEvolverMaterial verySmallImpactPlasma;

    [HideInInspector, SerializeField]
    private HxFxEvolverMaterial smallImpactPlasma;

    [HideInInspector, SerializeField]
    private HxFxEvolverMaterial mediumImpactPlasma;

    [HideInInspector, SerializeField]
    private HxFxEvolverMaterial largeImpactPlasma;

    [HideInInspector, SerializeField]
    private HxFxEvolverMaterial verySmallImpactBeam;

    [HideInInspector, SerializeField]
    private HxFxEvolverMaterial smallImpactBeam;

    [HideInInspector, SerializeField]
    private HxFxEvolverMaterial mediumImpactBeam;

    [HideInInspector, SerializeField]
    private HxFxEvolverMaterial largeImpactBeam;

    /// <summary>
    /// Material used to boost the shield
    /// </summary>
    [HideInInspector, SerializeField]
    private HxFxEvolverMaterial shieldBoost;

    /// <summary>
    /// Material used to collapse the shield
    /// </summary>
    [HideInInspector, SerializeField]
    private HxFxEvolverMaterial shieldCollapse;

    [HideInInspector, SerializeField]
    private AudioMaterial shieldCollapseAudio;

    [HideInInspector, SerializeField]
    private AudioMaterial shieldBoostAudio;

    /// <summary>
    /// Renderer Context index used to get the Fx system
    /// </summary>
    [HideInInspector, SerializeField]
    private RendererContextIndex rendererContexIndex = RendererContextIndex.Battle;

    /// <summary>
    /// Size of the shield, it is not height, width and depth but half-width, half-height, half-depth
    /// </summary>
    [HideInInspector, SerializeField]
    private Vector3              size = Vector3.one;

    /// <summary>
    /// Offset of the sphere, used for planet with atmosphere for instance
    /// </summary>
    [HideInInspector, SerializeField]
    private Vector3              offset = Vector3.zero;

    /// <summary>
    /// Returns the shield impact's local offset
    /// </summary>
    public Vector3 Offset  {  get { return offset; } }

    public HxFxEvolverMaterial ShieldBoost
    {
        get { return shieldBoost;  }
    }

    public HxFxEvolverMaterial ShieldCollapse
    {
        get { return shieldCollapse; }
    }

    public AudioMaterial ShieldCollapseAudio
    {
        get { return shieldCollapseAudio; }
    }

    public AudioMaterial ShieldBoostAudio
    {
        get { return shieldBoostAudio;  }
    }

    /// <summary>
    /// Registers lazily. If no fx service exists yet for rendererContexIndex, it returns 0 and
    /// tries again on the next read. Once registered, it returns the parameter's index until
    /// ForgetFxMaterialParameter clears it.
    /// </summary>
    public int Index
    {
        get
        {
            if(hxFxDataParameter == null)
            {
                var fxSystemService = Services.GetService<IHxFxSystem>((int)rendererContexIndex);
                if (fxSystemService != null)
                {
                    hxFxDataParameter = new HxFxShieldDataParameter(this);
                    hxFxDataParameter.Register(fxSystemService);
                }

                return (hxFxDataParameter != null) ? hxFxDataParameter.Index : 0;
            }

            return hxFxDataParameter.Index;
        }
    }

    public void FillData(ref HxFxShieldDataParameterStruct dataStruct, IHxFxSystem hxFxSystemManager)
    {
        // Doubles the half extents to full extents and swaps y and z; e.g. a size of (1, 2, 3)
        // gives (2, 6, 4).
        dataStruct.Size                = new Vector3(2.0f * size.x, 2.0f * size.z, 2.0f * size.y);
        // An unassigned material maps to index 0, here and in every packed slot below.
        dataStruct.DefaultImpactIndex  = (defaultImpact != null) ? defaultImpact.Index : 0;
        dataStruct.Offset              = offset;

        var verySmallImpactPlasmaIndex = (uint)((verySmallImpactPlasma != null) ? verySmallImpactPlasma.Index : 0);
        var smallImpactPlasma          = (uint)((this.smallImpactPlasma != null) ? this.smallImpactPlasma.Index : 0);
        var mediumImpactPlasmaIndex    = (uint)((mediumImpactPlasma != null) ? mediumImpactPlasma.Index : 0);
        var largeImpactPlasmaIndex     = (uint)((largeImpactPlasma  != null) ? largeImpactPlasma.Index : 0);

        // The mask keeps the low 16 bits of each index, and the shift puts the larger size in the
        // high half. E.g. indices 5 and 9 give 5 | (9 << 16) = 0x00090005. An index above 65535
        // loses its upper bits.
        dataStruct.ImpactIndexTypeMagnitude0 = ((verySmallImpactPlasmaIndex & 0x0000FFFF) << 0) | 
                                               ((smallImpactPlasma          & 0x0000FFFF) << 16);
        dataStruct.ImpactIndexTypeMagnitude1 = ((mediumImpactPlasmaIndex    & 0x0000FFFF) << 0) | 
                                               ((largeImpactPlasmaIndex     & 0x0000FFFF) << 16);

        var verySmallImpactMissileIndex = (uint)((verySmallImpactMissile != null) ? verySmallImpactMissile.Index : 0);
        var smallImpactMissileIndex     = (uint)((smallImpactMissile     != null) ? smallImpactMissile.Index : 0);
        var mediumImpactMissileIndex    = (uint)((mediumImpactMissile    != null) ? mediumImpactMissile.Index : 0);
        var largeImpactMissileIndex     = (uint)((largeImpactMissile     != null) ? largeImpactMissile.Index : 0);

        // Missile pairs go to words 2 and 3, after plasma.
        dataStruct.ImpactIndexTypeMagnitude2 = ((verySmallImpactMissileIndex & 0x0000FFFF) << 0) | 
                                               ((smallImpactMissileIndex     & 0x0000FFFF) << 16);
        dataStruct.ImpactIndexTypeMagnitude3 = ((mediumImpactMissileIndex    & 0x0000FFFF) << 0) | 
                                               ((largeImpactMissileIndex     & 0x0000FFFF) << 16);

        var verySmallImpactKineticIndex   = (uint)((verySmallImpactKinetic  != null) ? verySmallImpactKinetic.Index : 0);
        var smallImpactKineticIndex       = (uint)((smallImpactKinetic      != null) ? smallImpactKinetic.Index : 0);
        var mediumImpactKineticIndex      = (uint)((mediumImpactKinetic     != null) ? mediumImpactKinetic.Index : 0);
        var largeImpactKineticIndex       = (uint)((largeImpactKinetic      != null) ? largeImpactKinetic.Index : 0);

        // Kinetic pairs go to words 4 and 5.
        dataStruct.ImpactIndexTypeMagnitude4 = ((verySmallImpactKineticIndex & 0x0000FFFF) << 0) | 
                                               ((smallImpactKineticIndex     & 0x0000FFFF) << 16);
        dataStruct.ImpactIndexTypeMagnitude5 = ((mediumImpactKineticIndex    & 0x0000FFFF) << 0) | 
                                               ((largeImpactKineticIndex     & 0x0000FFFF) << 16);

        var verySmallImpactBeamIndex    = (uint)((verySmallImpactBeam != null) ? verySmallImpactBeam.Index : 0);
        var smallImpactBeamIndex        = (uint)((smallImpactBeam     != null) ? smallImpactBeam.Index : 0);
        var mediumImpactBeamIndex       = (uint)((mediumImpactBeam    != null) ? mediumImpactBeam.Index : 0);
        var largeImpactBeamIndex        = (uint)((largeImpactBeam     != null) ? largeImpactBeam.Index : 0);

        // Beam pairs fill the last two words, 6 and 7.
        dataStruct.ImpactIndexTypeMagnitude6 = ((verySmallImpactBeamIndex    & 0x0000FFFF) << 0) | 
                                               ((smallImpactBeamIndex        & 0x0000FFFF) << 16);
        dataStruct.ImpactIndexTypeMagnitude7 = ((mediumImpactBeamIndex       & 0x0000FFFF) << 0) | 
                                               ((largeImpactBeamIndex        & 0x0000FFFF) << 16);

        dataStruct.Padding0 = 0;
    }
	
	/// <summary>
	/// Notifies this fx definition that its index is no longer valid
	/// </summary>
	public void ForgetFxMaterialParameter()
	{
	    hxFxDataParameter = null;
	}
}
