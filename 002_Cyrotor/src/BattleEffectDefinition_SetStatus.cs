/*
 * Forces a fixed encounter status onto the target of a battle effect. The status comes from XML,
 * and PostDeserialization rejects Inactive as soon as the definition is loaded.
 */
using System;
using System.Xml.Serialization;

[XmlRoot("BattleEffect_SetStatus")]
[XmlType("BattleEffect_SetStatus")]
public class BattleEffectDefinition_SetStatus : BattleEffectDefinition
{
    #region Properties
    [XmlAttribute("Status")]
    public EncounterEntityStatus Status { get; set; }
    #endregion

    #region Methods
    public override void ApplyEffect(BattleEffectApplicationContext applicationContext, IEncounterReportInstructionsContainer instructionsContainer)
    {
        if (applicationContext == null)
        {
            throw new ArgumentNullException("applicationContext");
        }

        if (applicationContext.Target == null)
        {
            throw new global::Cyrotor.Diagnostics.Exception("The given context does not provide a target.");
        }

        // The target receives the status along with the instructions container for the encounter
        // report.
        applicationContext.Target.SetStatus(this.Status, instructionsContainer, true);
    }

    public override void PostDeserialization()
    {
        base.PostDeserialization();

        // Rejecting Inactive here makes a bad definition fail at load time rather than during a
        // battle.
        if (this.Status == EncounterEntityStatus.Inactive)
        {
            throw new global::Cyrotor.Diagnostics.Exception("The status {0} is not valid for this battle effect.", this.Status);
        }
    }
    #endregion
}
