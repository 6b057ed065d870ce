using Cyrotor;
using Cyrotor.Serialization;
using System;
using UnityEngine;

/// <summary>
/// This class contain all informations about a shoot order.
/// <para>A shoot order contain at least the target, the weapon and the impact date.</para>
/// </summary>
public class TurretShootOrder
{
    /// <summary>
    /// A beam with shots and a shorter shoot window only triggers a warning in CheckConsistency,
    /// and the order is still built.
    /// </summary>
    public static readonly float MinimalBeamShotDuration = 0.1f;
    /// <summary>
    /// Flags are distinct powers of two combined with |, so a new flag needs the next free bit,
    /// 128. FlagMissTarget has no accessor and is read through Flags.
    /// </summary>
    public static readonly int FlagAlignAtEnd = 1;
    public static readonly int FlagIgnoreShield = 2;
    public static readonly int FlagStoppedByShield = 4;
    public static readonly int FlagPlayAlignmentSound = 8;
    public static readonly int FlagAlignementOrder = 16;
    public static readonly int FlagAlignementDirectionIsLocal = 32;
    public static readonly int FlagMissTarget = 64;

    /// <summary>
    /// The target where the bullets should go. 
    /// <para>It could be a zone or a planet, that does not matter a lot because IGalaxyTarget is a logical interface.</para>
    /// <para>The target forwards logical stuff to its graphic zone/planet.</para>
    /// </summary>
    private readonly IGalaxyTarget target;

    private readonly string sectionName;

    /// <summary>
    /// Resolved once at construction: -1 without a target or without a name match, and -2 when the
    /// target has no section list. The second constructor always stores -1.
    /// </summary>
    private readonly int sectionId;

    /// <summary>
    /// The weapon/missile definition that will be used.
    /// </summary>
    private readonly GalaxyWeaponDefinition galaxyWeaponDefinition;

    // The information below represent the shoot/impact daterange.
    // They are stored as absolute time

    /// <summary>
    /// The date when the first part of the projectile order is shot by the turret
    /// </summary>
    private readonly float startShootTime;

    /// <summary>
    /// The date when the last part of the projectile order is shot by the turret.
    /// Used for beam only. Equal to startShootTime for other weapons.
    /// </summary>
    private readonly float endShootTime;

    /// <summary>
    /// The date when the first part of the projectile hit the target
    /// </summary>
    private readonly float startImpactTime;

    /// <summary>
    /// The date when the last part of the projectile hit the target.
    /// Used for beam only
    /// </summary>
    private readonly float endImpactTime;

    /// <summary>
    /// The constructors always overwrite these initial values. Alignment orders carry 0 shots.
    /// </summary>
    private readonly int shootCount = 1;

    private readonly int salvoTotalShootCount = 1;

    private readonly int inSalvoTurretIndex = 0;

    private readonly float missProportion = 0f;

    private readonly Vector3 startRandomDispersion;

    /// <summary>
    /// Exclusif reuse because there's a need of both end random dispersion, and a alignement direction.
    /// </summary>
    private readonly Vector3 endRandomDispersionOrAlignementDirection;

    private readonly int flags = 0;

    private readonly int salvoId = 0;

    /// <summary>
    /// This is required to be computed by main thread because Unity API can't be used on other thread
    /// </summary>
    private IGalaxyModuleSection targetSection;

    #region Constructors
    /// <summary>
    /// Standard constructor
    /// </summary>
    public TurretShootOrder(IGalaxyTarget target, string sectionName, GalaxyWeaponDefinition galaxyWeaponDefinition, float startShootTime, Vector3 startRandomDispersion, float startImpactTime, float endShootTime, Vector3 endRandomDispersion, float endImpactTime, int shootCount, float missProportion, int flags = 0, int salvoId = 0, int salvoTotalShootCount = 0, int inSalvoFirstShootIndex = 0)
    {
        this.target = target;
        this.sectionName = sectionName;
        // The section lookup can run Unity component searches on the target. The second
        // constructor avoids it by taking the section directly.
        this.sectionId = (target != null) ? target.GetSectionId(sectionName) : -1;
        this.galaxyWeaponDefinition = galaxyWeaponDefinition;
        this.startShootTime = startShootTime;
        this.endShootTime = endShootTime;
        this.startImpactTime = startImpactTime;
        this.endImpactTime = endImpactTime;
        this.shootCount = shootCount;
        this.missProportion = missProportion;
        this.startRandomDispersion = startRandomDispersion;
        this.endRandomDispersionOrAlignementDirection = endRandomDispersion;
        this.flags = flags;
        this.salvoId = salvoId;
        // 0 means the order is its own salvo, so shootCount 3 with salvoTotalShootCount 0 gives a
        // total of 3.
        this.salvoTotalShootCount = (salvoTotalShootCount == 0) ? shootCount : salvoTotalShootCount;
        this.inSalvoTurretIndex = inSalvoFirstShootIndex;
        // Left null so that TargetSection resolves it later on the main thread.
        this.targetSection = null;

        // Runs last because its warnings print every field through ToString.
        CheckConsistency();
    }
    
    /// <summary>
    /// Provide some TargetSection computing directly, for perf usage.
    /// <para>Useful in AI case to avoid recomputing it in addition of GetPositions</para>
    /// </summary>
    public TurretShootOrder(IGalaxyTarget target, IGalaxyModuleSection targetSection, GalaxyWeaponDefinition galaxyWeaponDefinition, float startShootTime, Vector3 startRandomDispersion, float startImpactTime, float endShootTime, Vector3 endRandomDispersion, float endImpactTime, int shootCount, float missProportion, int flags = 0, int salvoId = 0, int salvoTotalShootCount = 0, int inSalvoFirstShootIndex = 0)
    {
        this.target = target;
        this.sectionName = string.Empty;
        // With -1, a null targetSection passed here resolves through GetSection(-1), which
        // GalaxyTarget answers with null.
        this.sectionId = -1;
        this.galaxyWeaponDefinition = galaxyWeaponDefinition;
        this.startShootTime = startShootTime;
        this.endShootTime = endShootTime;
        this.startImpactTime = startImpactTime;
        this.endImpactTime = endImpactTime;
        this.shootCount = shootCount;
        this.missProportion = missProportion;
        this.startRandomDispersion = startRandomDispersion;
        this.endRandomDispersionOrAlignementDirection = endRandomDispersion;
        this.flags = flags;
        this.salvoId = salvoId;
        this.salvoTotalShootCount = (salvoTotalShootCount == 0) ? shootCount : salvoTotalShootCount;
        this.inSalvoTurretIndex = inSalvoFirstShootIndex;
        this.targetSection = targetSection;

        CheckConsistency();
    }
    #endregion

    #region Properties
    public IGalaxyTarget Target
    {
        get
        {
            return target;
        }
    }

    /// <summary>
    /// Should be called in main thread only
    /// </summary>
    public IGalaxyModuleSection TargetSection
    {
        get
        {
            // target is dereferenced here, so alignment orders, which have none, must not read
            // this. A null result is not cached, and the lookup repeats on every read.
            if (targetSection == null)
            {
                targetSection = target.GetSection(sectionId);
            }

            return targetSection;
        }
    }

    public int SectionId
    {
        get
        {
            return sectionId;
        }
    }

    public GalaxyWeaponDefinition GalaxyWeaponDefinition
    {
        get
        {
            return this.galaxyWeaponDefinition;
        }
    }

    public float StartShootTime
    {
        get { return this.startShootTime; }
    }

    public float EndShootTime
    {
        get { return this.endShootTime; }
    }

    public float StartImpactTime
    {
        get { return this.startImpactTime; }
    }

    public float EndImpactTime
    {
        get { return this.endImpactTime; }
    }

    /// <summary>
    /// The start position of the weapon vector.
    /// <para>Can be considered as a Vector3.zero while empty</para>
    /// </summary>
    public Vector3 StartRandomDispersion
    {
        get { return this.startRandomDispersion; }
    }

    /// <summary>
    /// The end position of the weapon vector.
    /// <para>Should be considered as a Vector3.zero (not vector3.zero+1.0f) while empty</para>
    /// </summary>
    public Vector3 EndRandomDispersion
    {
        get { return this.endRandomDispersionOrAlignementDirection; }
    }

    /// <summary>
    /// Same field as EndRandomDispersion; IsAlignementOrder tells which meaning applies.
    /// </summary>
    public Vector3 AlignementDirection
    {
        get
        {
            return endRandomDispersionOrAlignementDirection;
        }
    }

    public int ShootCount
    {
        get { return this.shootCount; }
    }

    public int SalvoTotalShootCount
    {
        get { return this.salvoTotalShootCount; }
    }

    public int InSalvoTurretIndex
    {
        get { return this.inSalvoTurretIndex; }
    }

    public float MissProportion
    {
        get { return this.missProportion; }
    }

    public int SalvoId
    {
        get { return salvoId; }
    }

    public int Flags
    {
        get { return this.flags; }
    }

    public bool IgnoreShield
    {
        get { return (this.flags & FlagIgnoreShield) != 0; }
    }

    public bool StoppedByShield
    {
        get { return (this.flags & FlagStoppedByShield) != 0; }
    }

    public bool AlignAtEnd
    {
        get { return (this.flags & FlagAlignAtEnd) != 0; }
    }

    public bool PlayAlignmentSound
    {
        get { return (this.flags & FlagPlayAlignmentSound) != 0; }
    }
   
    public bool IsAlignementOrder
    {
        get { return (this.flags & FlagAlignementOrder) != 0; }
    }

    public bool AlignementDirectionIsLocal
    {
        get { return (this.flags & FlagAlignementDirectionIsLocal) != 0; }
    }
    #endregion

    /// <summary>
    /// Builds a shot-less order with no target or weapon. Impact times equal shoot times, so both
    /// fly durations are 0, and direction fills both vector slots. Example: local with sound gives
    /// flags 1|16|32|8 = 57.
    /// </summary>
    public static TurretShootOrder CreateAlignementOrder(float startAlignmentDate, float endAlignmentDate, Vector3 direction, bool directionIsLocal, bool playAlignementSound)
    {
        int alignementOrderflag = FlagAlignAtEnd | FlagAlignementOrder | ((directionIsLocal) ? FlagAlignementDirectionIsLocal : 0 ) | ((playAlignementSound) ? FlagPlayAlignmentSound : 0);
        // shootCount 0 keeps the AlignAtEnd warning in CheckConsistency quiet.
        return new TurretShootOrder(null, string.Empty, null, startAlignmentDate, direction, startAlignmentDate, endAlignmentDate, direction, endAlignmentDate, 0, 0f, alignementOrderflag);
    }

    #region ToString
    public override string ToString()
    {
        string x = string.Empty;
        x = x + "Target=[" + ((target != null) ? target.ToString() : "null");
        x = x + "]; ShotCount=[" + shootCount;
        x = x + "]; SectionName=[" + sectionName;
        // A weapon that is set must have a ProjectileMaterial, since its name is read here.
        x = x + "]; Weapon=[" + ((this.galaxyWeaponDefinition != null) ? this.galaxyWeaponDefinition.ProjectileMaterial.name : "null");

        string s = x;
        // "00.00" pads to two integer digits and uses the current culture's separator, so 3.5
        // prints as 03.50.
        x = s + "]; Start/EndShootTime=[" + this.startShootTime.ToString("00.00") + "/" + this.endShootTime.ToString("00.00");

        s = x;
        x = s + "]; Start/EndImpactTime=[" + this.startImpactTime.ToString("00.00") + "/" + this.endImpactTime.ToString("00.00");

        // Example: shot at 2.00 and impact at 3.50 gives a fly duration of 1.50.
        float startFlyDuration = this.startImpactTime - this.startShootTime;
        float endFlyDuration = this.endImpactTime - this.endShootTime;

        s = x;
        x = s + "]; Start/End flyDuration=[" + startFlyDuration.ToString("00.00") + "/" + endFlyDuration.ToString("00.00");

        x = x + "]";
        // Only three flags are listed, each followed by a space after the closing bracket.
        x += IgnoreShield ? ("IgnoreShield ") : (string.Empty);
        x += StoppedByShield ? ("StoppedByShield ") : (string.Empty);
        x += AlignAtEnd ? ("AlignAtEnd ") : (string.Empty);

        return x;
    }
    #endregion ToString

    /// <summary>
    /// Only logs warnings; it never throws and never changes the order.
    /// </summary>
    private void CheckConsistency()
    {
        if (this.galaxyWeaponDefinition != null)
        {
            if (this.galaxyWeaponDefinition.WeaponType == GalaxyWeaponDefinition.WeaponTypeEnum.Beam)
            {
                float beamDuration = endShootTime - startShootTime;
                // Example: a shoot window from 4.00 to 4.05 lasts 0.05 and warns. Beams with zero
                // shots are exempt.
                if (shootCount > 0 && beamDuration < MinimalBeamShotDuration)
                {
                    Diagnostics.LogWarning("A shoot order of beam weapon has a too short shot duration {0}. {1}", beamDuration, ToString());
                }
            }
        }

        if (AlignAtEnd && shootCount > 0)
        {
            Diagnostics.LogWarning("A shoot order of kind AlignAtEnd should have shootCount == 0 {0}. {1}", shootCount, ToString());
        }
    }
}
