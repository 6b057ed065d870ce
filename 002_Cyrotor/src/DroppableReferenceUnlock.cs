/*
 * Describes a droppable reward that grants simulation changes to an empire. It can swap in a named
 * simulation descriptor, add a simulation tag and notify the empire of a GuiUnlock built from the
 * referenced UnlockDatatableElement. The target is either the empire itself or, when ApplyOnEmpire
 * is false, the DepartmentOfInternalAffairs quest-unlocks wrapper. CanBePicked resolves the same
 * target, evaluates optional prerequisites and rejects the drop once the descriptor name or the
 * tag is already among the target's tags. State travels through versioned attribute and element
 * serialization, XML string proxies and a binary writer and reader whose field order must match.
 */
#region Usings

using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Simulation;


#endregion

[SerializationVersion(1)]
public class DroppableReferenceUnlock : DroppableReference<UnlockDatatableElement>, ICuriosityDroppable, IDroppableWithConstraint, IPrerequisiteProvider, IDroppableWithRewardAllocation
{
    #region Static members
    
    /// <summary>
    /// One context is shared by every instance. CanBePicked locks on it so that concurrent
    /// prerequisite checks do not use it at the same time.
    /// </summary>
    private static PrerequisiteContext prerequisiteContext = new PrerequisiteContext();

    #endregion

    #region Member fields

    /// <summary>
    /// Lazily built GUI wrapper; see Unlock.
    /// </summary>
    private GuiUnlock guiUnlock;

    #endregion // Member fields

    #region Constructor

    public DroppableReferenceUnlock()
    {
        this.Constrained = true;
        // Starts with empty names so that the IsNullOrEmpty checks in the reward and constraint
        // paths behave before any deserialization.
        this.DescriptorName = StaticString.Empty;
        this.TagName = StaticString.Empty;
    }

    #endregion // Constructor

    #region ISerializable Members

    public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeAttributes(serializer, versionProvider);
        // ApplyOnEmpire is the only attribute added here; the rest comes from the base class.
        this.ApplyOnEmpire = serializer.SerializeAttribute<bool>("ApplyOnEmpire", this.ApplyOnEmpire);
    }

    public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        base.SerializeElements(serializer, versionProvider);
        this.DescriptorName = serializer.SerializeElement<StaticString>("DescriptorName", this.DescriptorName);
        // TagName exists only from serialization version 1 on. Data written at version 0 skips
        // this element, so TagName keeps the empty value set in the constructor.
        uint version = versionProvider.GetVersionNumber();
        if (version >= 1)
        {
            this.TagName = serializer.SerializeElement<StaticString>("TagName", this.TagName);
        }
    }

    #endregion

    #region Properties
    
    public GuiUnlock Unlock
    {
        get
        {
            // Builds the wrapper on first access. If that fails, a warning is logged and the build
            // is tried again on the next access, since the field stays null.
            if (this.guiUnlock == null)
            {
                var unlock = this.FindReference();
                this.guiUnlock = Gui.GuiWrapperProviderService.GetGuiUnlock(this.FindReference());
                if (this.guiUnlock == null)
                {
                    // The element's runtime type is logged to help explain why no wrapper could be
                    // produced for it.
                    Gui.LogWarning("[DroppableUnlock] Could not generate GuiUnlock for {0} ({1})", this.Name, unlock != null ? (object)unlock.GetType() : null);
                }
            }
            return this.guiUnlock;
        }
    }

    [XmlAttribute("SimulationDescriptorReference")]
    [DefaultValue(null)]
    public string XmlSerializableDescriptorReference
    {
        get
        {
            return (string)this.DescriptorName;
        }
        set
        {
            this.DescriptorName = (StaticString)value;
        }
    }

    [XmlIgnore]
    public StaticString DescriptorName { get; private set; }

    [XmlAttribute("SimulationTag")]
    [DefaultValue(null)]
    public string XmlSerializableTagName
    {
        get
        {
            return (string)this.TagName;
        }
        set
        {
            this.TagName = (StaticString)value;
        }
    }

    [XmlIgnore]
    public StaticString TagName { get; private set; }

    [XmlAttribute("Constrained")]
    [DefaultValue(true)]
    public bool Constrained { get; set; }

    [XmlAttribute("ApplyOnEmpire")]
    [DefaultValue(false)]
    public bool ApplyOnEmpire { get; set; }

    public override string Category
    {
        get
        {
            return this.Unlock != null ? this.Unlock.Category : null;
        }
    }

    public override UnityEngine.Texture2D CategoryIcon
    {
        get
        {
            return this.Unlock != null ? this.Unlock.CategoryIcon : null;
        }
    }

    public override UnityEngine.Color SubCategoryColor
    {
        get
        {
            return this.Unlock != null ? this.Unlock.SubCategoryColor : UnityEngine.Color.black;
        }
    }

    /// <summary>
    /// Each XmlElement maps one XML element name to a concrete Prerequisite subtype, so a mixed
    /// list deserializes into the matching classes.
    /// </summary>
    [XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
    [XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
    [XmlElement(Type = typeof(GameSettingPrerequisite), ElementName = "GameSettingPrerequisite")]
    [XmlElement(Type = typeof(DownloadableContentPrerequisite), ElementName = "DownloadableContentPrerequisite")]
    [XmlElement(Type = typeof(DatePrerequisite), ElementName = "DatePrerequisite")]
    [XmlElement(Type = typeof(StatisticPrerequisite), ElementName = "StatisticPrerequisite")]
    [DefaultValue(null)]
    public Prerequisite[] Prerequisites { get; set; }

    #endregion

    #region ICuriosityDroppable Members

    public CuriosityEffectInfo GetCuriosityEffectInfo(Empire empire, StarSystemNode starSystemNode)
    {
        // Reads Unlock.Name without a null check, so the GuiUnlock must be resolvable here.
        return new CuriosityEffectInfo_Unlock(Unlock.Name);
    }

    #endregion

    #region IDroppableWithRewardAllocation Members

    void IDroppableWithRewardAllocation.AllocateRewardTo(Empire empire, params object[] parameters)
    {
        // At least one of DescriptorName and TagName is required. With neither set, the reward
        // logs an error and does nothing.
        if (StaticString.IsNullOrEmpty(this.DescriptorName) && StaticString.IsNullOrEmpty(this.TagName))
        {
            Quest.LogError("[Quests] an unlock reward of name {0} has no descriptor reference and no tag name! At least one of them must be precised.", this.Name);
            return;
        }

        SimulationObjectWrapper targetSimulationObjectWrapper;
        // Picks where the descriptor and tag go: the empire itself, or the department's
        // quest-unlocks wrapper. CanBePicked resolves the same target.
        if (this.ApplyOnEmpire)
        {
            targetSimulationObjectWrapper = empire;
        }
        else
        {
            var departmentOfInternalAffairs = empire.GetAgency<DepartmentOfInternalAffairs>();

            if (departmentOfInternalAffairs == null)
            {
                Quest.LogError("[Quests] Trying to give an unlock reward to an empire with no DepartmentOfInternalAffairs! (has a quest been triggered on anything else than a major empire ?");
                return;
            }

            targetSimulationObjectWrapper = departmentOfInternalAffairs.QuestUnlocksSimulationObjectWrapper;
        }

        if (!StaticString.IsNullOrEmpty(this.DescriptorName))
        {
            IDatabase<SimulationDescriptor> simulationDescriptorDatabase = Databases.GetDatabase<SimulationDescriptor>(false);
            Game.AssertNotNull(simulationDescriptorDatabase);

            SimulationDescriptor descriptor = null;
            if (simulationDescriptorDatabase.TryGetValue(this.DescriptorName, out descriptor))
            {
                // SwapDescriptor is used rather than an add, so applying the reward again goes
                // through the wrapper's swap logic.
                targetSimulationObjectWrapper.SwapDescriptor(descriptor);
            }
            else
            {
                Quest.LogError("[Quests] an unlock reward is trying to apply the descriptor named {0}, but it does not exist in the database.", this.DescriptorName);
            }
        }

        // The tag is added only when it is missing, so repeated grants leave a single copy.
        if (!StaticString.IsNullOrEmpty(this.TagName) && !targetSimulationObjectWrapper.SimulationObject.Tags.Contains(this.TagName))
        {
            targetSimulationObjectWrapper.SimulationObject.Tags.AddTag(this.TagName);
        }

        if (this.Unlock != null)
        {
            // Runs whenever the GuiUnlock resolves, independent of whether the descriptor or tag
            // steps succeeded; a false return is only logged.
            if (!empire.NotifyUnlock(this.Unlock.Unlock, null))
            {
                Game.LogWarning("[EmpireImprovement] Failed to apply '{0}' on {1}", this.Unlock.Unlock.Name, empire);
            }
        }
    }

    #endregion

    #region IDroppableConstraint Members

    bool IDroppableWithConstraint.CanBePicked(Empire empire, params object[] parameters)
    {
        // An unconstrained unlock can always be picked, so no prerequisites or tag checks are run.
        if (!this.Constrained)
        {
            return true;
        }

        SimulationObjectWrapper targetSimulationObjectWrapper;
        if (this.ApplyOnEmpire)
        {
            targetSimulationObjectWrapper = empire;
        }
        else
        {
            var departmentOfInternalAffairs = empire.GetAgency<DepartmentOfInternalAffairs>();
            if (departmentOfInternalAffairs == null)
            {
                Quest.LogError("[Quests] Trying to give an unlock reward to an empire with no DepartmentOfInternalAffairs! (has a quest been triggered on anything else than a major empire ?");
                return false;
            }

            targetSimulationObjectWrapper = departmentOfInternalAffairs.QuestUnlocksSimulationObjectWrapper;
        }
        
        if (this.Prerequisites != null && this.Prerequisites.Length > 0)
        {
            // The static context is shared, so the check runs under a lock on it. A failing
            // prerequisite rejects the drop before any tag test.
            lock (prerequisiteContext)
            {
                bool result = Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(prerequisiteContext, this);
                if (result == false)
                {
                    return false;
                }
            }
        }
        
        // The descriptor name is tested against the target's tags, so a descriptor that adds a tag
        // with its own name blocks being granted again.
        if (!StaticString.IsNullOrEmpty(this.DescriptorName) && targetSimulationObjectWrapper.SimulationObject.Tags.Contains(DescriptorName))
        {
            return false;
        }

        if (!StaticString.IsNullOrEmpty(this.TagName) && targetSimulationObjectWrapper.SimulationObject.Tags.Contains(this.TagName))
        {
            return false;
        }

        return true;
    }
    
    #endregion

    #region Overrides

    public override void Deserialize(BinaryReader reader)
    {
        base.Deserialize(reader);

        // Reads in the same order Serialize writes: base fields, then DescriptorName, then
        // TagName.
        this.DescriptorName = reader.ReadString();
        this.TagName = reader.ReadString();
    }

    public override void Serialize(BinaryWriter writer)
    {
        base.Serialize(writer);

        writer.Write(this.DescriptorName);
        writer.Write(this.TagName);
    }
    
    public override bool Equals(IDroppable other)
    {
        if (!(other is DroppableReferenceUnlock))
        {
            return false;
        }

        var otherDroppable = other as DroppableReferenceUnlock;

        // Besides base equality only DescriptorName is compared. For example, two unlocks with the
        // same base state and descriptor but different TagName values count as equal.
        return base.Equals(other) && DescriptorName == otherDroppable.DescriptorName;
    }
    
    public override string ToGuiString()
    {
        // Returns an empty string instead of null when no GUI wrapper exists.
        return this.Unlock != null ? this.Unlock.Title : string.Empty;
    }

    public override void ComputeToolTipContent(AgeTooltip tooltip, Empire empire)
    {
        if (this.Unlock != null)
        {
            tooltip.Class = this.Unlock.TooltipClass;
            tooltip.Content = this.Unlock.Title;
            tooltip.Target = this.Unlock;
            tooltip.Context = empire;
        }
        else
        {
            // Resets every tooltip field so a missing wrapper leaves no data from an earlier
            // target.
            tooltip.Class = string.Empty;
            tooltip.Content = string.Empty;
            tooltip.Target = null;
            tooltip.Context = null;
        }
    }

    public override string ToString()
    {
        return string.Format("Droppable Unlock (Name: {0})", this.Name);
    }

    #endregion
}
