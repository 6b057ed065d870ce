/*
 * Holds a saved ship design, mapped from XML: the hull and ship role it uses, the module bound to
 * each section slot, tags, and unlock prerequisites. GetHullDefinition and GetShipRoleDefinition
 * resolve the named references directly. GetShipDesignLayoutDefinition resolves the hull and then
 * asks it for the layout matching this design's role name. GetSlotBindedModuleDefinition looks for
 * an explicit binding before falling back to the slot's default module. HullReference must be set
 * before calling the hull or layout methods, and ShipRoleReference before the role or layout
 * methods, or ArgumentNullException is thrown.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Xml;

public class ShipDesignDefinition : DatatableElement
{
    private Tags tags;

    public ShipDesignDefinition()
    {
        // These match the DefaultValue attributes below, so a design whose XML omits Editable
        // reads as editable and one omitting MustBePreloaded reads as false. XmlSerializer also
        // skips writing values equal to the declared default.
        this.Editable = true;
        this.MustBePreloaded = false;
    }

    #region XML serialization

    [XmlAttribute("MustBePreloaded")]
    [DefaultValue(false)]
    public bool MustBePreloaded { get; set; }

    [XmlElement("Tags")]
    public Tags Tags
    {
        get
        {
            // Created on first read, so the getter never returns null, even after null was
            // assigned through the setter.
            if (this.tags == null)
            {
                this.tags = new Tags();
            }

            return this.tags;
        } // get
        set
        {
            this.tags = value;
        } // set
    }

    [XmlElement(Type = typeof(XmlNamedReference), ElementName = "HullReference")]
    public XmlNamedReference HullReference { get; set; }

    [XmlElement(Type = typeof(XmlNamedReference), ElementName = "ShipRoleReference")]
    public XmlNamedReference ShipRoleReference { get; set; }

    [XmlElement(Type = typeof(SlotBindingDefinition), ElementName = "SlotBinding")]
    public SlotBindingDefinition[] SlotBindings { get; set; }

    [XmlAttribute(AttributeName = "Hidden")]
    [DefaultValue(false)]
    public bool Hidden { get; set; }

    [XmlAttribute(AttributeName = "Editable")]
    [DefaultValue(true)]
    public bool Editable { get; set; }

    [XmlAttribute(AttributeName = "InspectionBypass")]
    [DefaultValue(false)]
    public bool InspectionBypass { get; set; }

    [XmlElement(Type = typeof(PathPrerequisite), ElementName = "PathPrerequisite")]
    [XmlElement(Type = typeof(InterpreterPrerequisite), ElementName = "InterpreterPrerequisite")]
    [XmlElement(Type = typeof(TechnologyPrerequisite), ElementName = "TechnologyPrerequisite")]
    public Prerequisite[] UnlockPrerequisites { get; set; }

    #endregion

    public HullDefinition GetHullDefinition()
    {
        if (this.HullReference == null)
        {
            throw new ArgumentNullException("HullReference");
        } // if

        HullDefinition hullDefinition = null;
        XmlNamedReference.GetInstanceFromXmlReference(this.HullReference, ref hullDefinition);
        // Checks that the hull name actually resolved to a definition before handing it back.
        Data.AssertNotNull(hullDefinition);

        return hullDefinition;
    } // GetHullDefinition

    public ShipRoleDefinition GetShipRoleDefinition()
    {
        if (this.ShipRoleReference == null)
        {
            throw new System.ArgumentNullException("ShipRoleReference");
        } // if

        ShipRoleDefinition shipRole = null;
        XmlNamedReference.GetInstanceFromXmlReference(this.ShipRoleReference, ref shipRole);

        return shipRole;
    } // GetShipRoleDefinition

    public ModuleDefinition GetSlotBindedModuleDefinition(SectionDefinition sectionDefinition, SlotDefinition slotDefinition)
    {
        if (this.SlotBindings != null)
        {
            // The first binding whose section and slot names both match wins, and later duplicates
            // for the same slot are never read. If that binding's module reference does not
            // resolve, its null is returned without trying the slot default.
            for (int index = 0; index < this.SlotBindings.Length; index++)
            {
                if (this.SlotBindings[index].SectionName == sectionDefinition.Name && this.SlotBindings[index].SlotName == slotDefinition.Name)
                {
                    ModuleDefinition moduleDefinition = null;
                    XmlNamedReference.GetInstanceFromXmlReference(this.SlotBindings[index].ModuleReference, ref moduleDefinition);
                    return moduleDefinition;
                } // if
            } // for
        } // if

        // Reached when there are no bindings or none names this slot. For example, a design
        // binding only 'Front.Gun1' gets the default module for 'Front.Gun2'.
        return slotDefinition.GetDefaultModuleDefinition();
    }

    public ShipDesignLayoutDefinition GetShipDesignLayoutDefinition()
    {
        if (HullReference == null)
        {
            throw new System.ArgumentNullException("HullReference");
        }

        if (ShipRoleReference == null)
        {
            throw new System.ArgumentNullException("ShipRoleReference");
        }

        HullDefinition hullDefinition = null;
        XmlNamedReference.GetInstanceFromXmlReference(this.HullReference, ref hullDefinition);

        // The layout lookup below needs a hull instance, so an unresolved hull name is raised
        // here.
        if (hullDefinition == null)
        {
            throw new System.ArgumentNullException("hullDefinition");
        }

        // The layout is chosen by the role reference's name alone, and the role definition itself
        // is not resolved.
        ShipDesignLayoutDefinition shipDesignLayout = hullDefinition.GetShipDesignLayoutDefinitionByShipRole(this.ShipRoleReference.Name);

        return shipDesignLayout;
    } // GetShipDesignLayoutDefinition
}
