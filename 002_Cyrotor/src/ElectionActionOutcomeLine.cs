/*
 * Builds one line of text for an election action outcome and dims it when the outcome failed.
 */
using SimulationEffect = Cyrotor.Unity.Gui.SimulationEffect;
using System;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Gui;

public class ElectionActionOutcomeLine : GuiBehaviour
{
    #region Fields
    private GuiElectionActionOutcome guiElectionActionOutcome;
    #endregion 

    #region Members
    public AgePrimitiveLabel OutcomeTitleLabel;
    #endregion

    #region Methods
    public void Bind(GuiElectionActionOutcome guiElectionActionOutcome)
    {
        this.guiElectionActionOutcome = guiElectionActionOutcome;
        string text = string.Empty;
        // Parts are appended in order, each only when present: the action title with a colon, the
        // override string, the outcome's own title, then its effect descriptions; with none of
        // them the label is empty.
        if (guiElectionActionOutcome.Action != null)
        {
            text += string.Format("{0}: ", Gui.Localize(Gui.GetTitle(guiElectionActionOutcome.Action.Name)));
        }

        if (!string.IsNullOrEmpty(guiElectionActionOutcome.OverrideString))
        {
            text += guiElectionActionOutcome.OverrideString;
        }

        ITitleProvider titleProvider = guiElectionActionOutcome.ElectionActionOutcome as ITitleProvider;
        if (titleProvider != null)
        {
            text += Gui.Localize(titleProvider.Title);
        }

        IDescriptorEffectProvider descriptorEffectProvider = guiElectionActionOutcome.ElectionActionOutcome as IDescriptorEffectProvider;
        if (descriptorEffectProvider != null)
        {
            List<SimulationEffect.EffectDescription> effectDescriptions = new List<SimulationEffect.EffectDescription>();
            SimulationEffectParser simulationEffectParser = new SimulationEffectParser();
            // The parser fills effectDescriptions through the ref argument; each entry is then
            // appended by string.Concat, which uses its string form.
            simulationEffectParser.ParseDescriptorEffectProvider(descriptorEffectProvider, ref effectDescriptions, null, true, false);
            for (int i = 0; i < effectDescriptions.Count; i++)
            {
                SimulationEffect.EffectDescription effectDescription = effectDescriptions[i];
                // The first effect is preceded by a space and later ones by a comma, so effects A
                // and B give " A, B".
                text = string.Concat(text, i > 0 ? ", " : " ", effectDescription);
            }
        }

        this.OutcomeTitleLabel.Text = text;
        // Full opacity for a succeeded outcome, half opacity for a failed one.
        this.OutcomeTitleLabel.AgeTransform.Alpha = this.guiElectionActionOutcome.Succeed ? 1.0f : 0.5f;
    }
    #endregion
}
