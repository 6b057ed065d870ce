/*
 * Describes one victory condition loaded from XML data: whether it is active or hidden, which
 * setting it is tied to, how empires are ranked against it, and the evaluators that judge it for a
 * single empire or for an alliance. After deserialization, PostDeserialization checks that a solo
 * evaluator exists. It then lets each evaluator finish its own setup with a reference back to this
 * definition, and caches the performance trackers that are not hidden for display.
 */
using Cyrotor;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Serialization;
using Cyrotor.Unity.Localization;

public class VictoryConditionDefinition : DatatableElement
{

    /// <summary>
    /// Chooses whether ranking uses an evaluator's progress or its score; the constructor and the
    /// XML default both pick Progress.
    /// </summary>
    public enum RankIndicator
    {
        Progress = 0,
        Score,
    }

    public static readonly StaticString ReadOnlyVictory = "Victory";

    private static readonly StaticString[] NotImplementedVictories = new StaticString[0];

    private EmpirePerformanceTracker[] visibleEmpirePerformanceTrackers;

    public VictoryConditionDefinition()
    {
        this.Active = true;

        this.Indicator = RankIndicator.Progress;
    }

    [XmlAttribute]
    [DefaultValue(true)]
    public bool Active { get; set; }

    [XmlAttribute("SettingName")]
    [DefaultValue(true)]
    public string XmlSerializableSettingName { get; set; }

    [XmlAttribute("RankIndicator")]
    [DefaultValue(RankIndicator.Progress)]
    public VictoryConditionDefinition.RankIndicator Indicator { get; set; }

    [XmlAttribute("Hidden")]
    [DefaultValue(false)]
    public bool Hidden { get; set; }

    [XmlElement("PerformanceTracker")]
    public EmpirePerformanceTracker[] EmpirePerformanceTrackers { get; set; }

    [XmlElement(ElementName = "SoloEvaluator", Type = typeof(InterpreterBasedVictoryConditionEvaluatorDefinition))]
    public VictoryConditionEvaluatorDefinition SoloEvaluator { get; set; }

    [XmlElement(ElementName = "AllianceEvaluator", Type = typeof(InterpreterBasedVictoryConditionEvaluatorDefinition))]
    [DefaultValue(null)]
    public VictoryConditionEvaluatorDefinition AllianceEvaluator { get; set; }

    [XmlIgnore]
    public bool AllowAllianceVictory
    {
        get
        {
            return this.AllianceEvaluator != null;
        }
    }

    [XmlIgnore]
    public bool IsImplemented
    {
        get
        {
            // Returns false only when Name matches an entry of NotImplementedVictories; with that
            // array created empty, every name counts as implemented.
            for (int i = 0; i < VictoryConditionDefinition.NotImplementedVictories.Length; i++)
            {
                if (base.Name == VictoryConditionDefinition.NotImplementedVictories[i])
                {
                    return false;
                }
            }
            return true;
        }
    }

    [XmlIgnore]
    public StaticString SettingName
    {
        get
        {
            return this.XmlSerializableSettingName;
        }
        set
        {
            this.XmlSerializableSettingName = value;
        }
    }

    [XmlIgnore]
    public EmpirePerformanceTracker[] VisibleEmpirePerformanceTrackers
    {
        get
        {
            return this.visibleEmpirePerformanceTrackers;
        }
    }

    public override void PostDeserialization()
    {
        base.PostDeserialization();

        // The solo evaluator is required, while the alliance evaluator below is optional and
        // skipped when absent.
        Data.AssertNotNull(this.SoloEvaluator);
        this.SoloEvaluator.PostDeserialization(this);

        if (this.AllianceEvaluator != null)
        {
            this.AllianceEvaluator.PostDeserialization(this);
        }

        // Reset first so a repeated call rebuilds the cache instead of keeping an old result.
        // Example: three trackers with one hidden yield an array of two; if all are hidden or none
        // are given, the property stays null rather than becoming an empty array.
        this.visibleEmpirePerformanceTrackers = null;
        if (this.EmpirePerformanceTrackers != null && this.EmpirePerformanceTrackers.Length > 0)
        {
            List<EmpirePerformanceTracker> list = new List<EmpirePerformanceTracker>();
            for (int i = 0; i < this.EmpirePerformanceTrackers.Length; i++)
            {
                if (!this.EmpirePerformanceTrackers[i].Hidden)
                {
                    list.Add(this.EmpirePerformanceTrackers[i]);
                }
            }
            if (list.Count > 0)
            {
                this.visibleEmpirePerformanceTrackers = list.ToArray();
            }
        }
    }
}
