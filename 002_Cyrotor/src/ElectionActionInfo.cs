/// <summary>
/// Holds one chosen election action and the politics it targets, both fixed at construction, plus
/// an outcome result that can be set later.
/// </summary>
public class ElectionActionInfo
{
    public ElectionActionInfo(ElectionActionDefinition selectedAction, PoliticsDefinition selectedPolitics)
    {
        this.SelectedAction = selectedAction;
        this.SelectedPolitics = selectedPolitics;
    }

    public ElectionActionDefinition SelectedAction { get; private set; }

    public PoliticsDefinition SelectedPolitics { get; private set; }

    public ElectionActionOutcome.OutcomeResult OutcomeResult { get; set; }
}
