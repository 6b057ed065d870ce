/*
 * Law effect that, when applied, asks the empire's treasury to transfer each listed resource
 * amount for the senate. Cancelling does nothing, so the transfers happen once and are not undone.
 */
using System;
using System.Xml.Serialization;

using Cyrotor;
using Cyrotor.Xml;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Localization;
using Cyrotor.Unity.Serialization;
using Cyrotor.Xml.Serialization;
using Cyrotor.Unity.Simulation;


using Cyrotor.Unity.Framework;


using Diagnostics = Cyrotor.Diagnostics;

public class LawEffectTransferResources : LawEffect
{
    public LawEffectTransferResources()
    {
    }


    [XmlElement(Type = typeof(TransferResource), ElementName = "TransferResource")]
    public TransferResource[] TransferResources { get; set; }

    protected override void OnApply(Senate senate, ActiveLaw activeLaw)
    {
        // Entries are processed in array order with one treasury call each, fetching the treasury
        // agency again every time; the result of TryTransferResources is ignored.
        foreach (TransferResource transferResource in this.TransferResources)
        {
            DepartmentOfTheTreasury departmentOfTheTreasury = senate.Empire.GetAgency<DepartmentOfTheTreasury>();

            departmentOfTheTreasury.TryTransferResources(senate, transferResource.ResoureName, transferResource.Amount);
        }

    }

    protected override void OnCancel(Senate senate, ActiveLaw activeLaw)
    {
        //	not a constant law, so nothing.
    }


    /// <summary>
    /// Law Effect Transfer Resource.
    /// </summary>
    public struct TransferResource
    {
        /// <summary>
        /// Gets the name of the resource to transfer.
        /// </summary>
        [XmlIgnore]
        public StaticString ResoureName { get; private set; }

        /// <summary>
        /// Name attribute from XML, kept as the StaticString ResoureName through a conversion on
        /// each get and set.
        /// </summary>
        [XmlAttribute(AttributeName = "Name")]
        public string XmlSerializableResourceName
        {
            get
            {
                return this.ResoureName;
            }

            set
            {
                this.ResoureName = value;
            }
        }

        /// <summary>
        /// Gets the amount to transfer.
        /// </summary>
        [XmlAttribute(AttributeName = "Amount")]
        public float Amount { get; set; }
    }
}
